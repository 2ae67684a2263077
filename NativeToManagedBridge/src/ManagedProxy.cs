using System;
using System.Runtime.InteropServices;

// An object created from an assembly file. A GCHandle keeps it alive; the handle's value is the
// pointer that stands for the object in native code.
internal class ManagedProxy : ManagedProxyBase
{
	private GCHandle handle;

	/// <summary>
	/// Wraps a handle that already exists and allocates nothing, so any number of these may share
	/// one object.
	/// </summary>
	internal unsafe ManagedProxy(void* pointerToManagedObject)
	{
		handle = GCHandle.FromIntPtr((IntPtr)pointerToManagedObject);
		target = handle.Target;
		type = target.GetType();
	}

	internal unsafe static ManagedProxy create(std.wstring* dllFileName, std.wstring* className, std.any_vector* ctorParams)
	{
		object created = Activator.CreateInstance(loadType(dllFileName, className), toObjects(ctorParams));
		return new ManagedProxy((void*)GCHandle.ToIntPtr(GCHandle.Alloc(created)));
	}

	internal unsafe void* nativePointer()
	{
		return (void*)GCHandle.ToIntPtr(handle);
	}

	/// <summary>
	/// After Free, the native pointer is dead for every proxy that wraps it.
	/// </summary>
	internal void release()
	{
		handle.Free();
	}
}

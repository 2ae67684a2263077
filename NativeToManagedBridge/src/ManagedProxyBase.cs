/*
 * Lets native code call public .NET members by name and carries values between boost::any and .NET
 * objects. call, getProperty and setProperty all go through invoke, which uses reflection on type
 * and binds to static members when target is null, and to instance members otherwise. Arguments
 * come in from a native vector through toObjects and toObject, and results go back through toAny,
 * which writes into caller-owned boost::any slots. Strings cross the boundary through the Module1
 * wstring helpers. A subclass has to set type, and target for an instance, before any member is
 * reached.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

// What ManagedProxy and ManagedStaticProxy share: reaching a public member of a .NET type by name,
// and carrying values between boost::any and .NET as the value map in README.md says.
internal abstract class ManagedProxyBase
{
	// the types a boost::any may hold, in the order of ValueKinds in NativeToManagedBridge.cpp
	private enum kind { empty = -1, boolean, uint8, uint16, uint32, uint64, int8, int16, int32, int64, single, @double, dateTime, character, tstring, @string, bytes, tstrings, strings }

	// the kind of the value, and a pointer to it
	[DllImport("NativeToManagedBridge")]
	private unsafe static extern kind anyGet(boost.any* value, void** data);

	// copies the value of that kind into the boost::any; an empty one for kind.empty
	[DllImport("NativeToManagedBridge")]
	private unsafe static extern void anyPut(boost.any* target, kind kind, void* value);

	/// <summary>
	/// invoke dereferences this, so it must be set in every subclass constructor.
	/// </summary>
	protected Type type;

	// null for static members
	protected object target;

	internal unsafe void call(std.wstring* functionName, std.any_vector* inputParameters, boost.any* result)
	{
		object[] parameters = toObjects(inputParameters);
		// A shallow copy of the argument references. InvokeMember puts ref and out results into
		// parameters, so comparing the two arrays afterwards shows which slots were replaced.
		object[] passed = (object[])parameters.Clone();
		object value = invoke(functionName, BindingFlags.InvokeMethod, parameters);
		// ref and out parameters come back as other objects
		boost.any* first = *(boost.any**)inputParameters;
		for (int i = 0; i < parameters.Length; i++)
		{
			// Only a slot that now holds a different object is written back, so untouched by-value
			// arguments stay as the caller passed them.
			if (!ReferenceEquals(parameters[i], passed[i]))
			{
				toAny(parameters[i], first + i);
			}
		}
		toAny(value, result);
	}

	internal unsafe void getProperty(std.wstring* propertyName, boost.any* result)
	{
		// Property getters take no arguments, hence the null parameter array.
		toAny(invoke(propertyName, BindingFlags.GetProperty, null), result);
	}

	internal unsafe void setProperty(std.wstring* propertyName, boost.any* value)
	{
		invoke(propertyName, BindingFlags.SetProperty, new object[] { toObject(value) });
	}

	internal unsafe static void systemStringToTString(string value, std.wstring* target)
	{
		std.wstring text;
		// The temporary owns its own buffer. Assign copies it into target, and the destruct on the
		// next lines frees the temporary.
		constructTString(&text, value);
		Module1.wstringAssign(target, &text);
		Module1.wstringDestruct(&text);
	}

	protected unsafe static Type loadType(std.wstring* dllFileName, std.wstring* className)
	{
		// Passing true makes GetType throw when the class name is not found, instead of returning
		// null.
		return Assembly.LoadFrom(tStringToSystemString(dllFileName)).GetType(tStringToSystemString(className), true);
	}

	protected unsafe static object[] toObjects(std.any_vector* values)
	{
		boost.any* first = *(boost.any**)values;
		// The vector's end pointer minus its begin pointer is the element count. For example, with
		// boost.any being 8 bytes, begin 0x1000 and end 0x1018 give 3.
		object[] objects = new object[((boost.any**)values)[1] - first];
		for (int i = 0; i < objects.Length; i++)
		{
			objects[i] = toObject(first + i);
		}
		return objects;
	}

	private unsafe object invoke(std.wstring* name, BindingFlags access, object[] parameters)
	{
		// A null target means this proxy stands for a class's static members.
		BindingFlags binding = target == null ? BindingFlags.Static : BindingFlags.Instance;
		return type.InvokeMember(tStringToSystemString(name), access | binding | BindingFlags.Public, null, target, parameters);
	}

	private unsafe static string tStringToSystemString(std.wstring* value)
	{
		// Reads up to the first NUL, so the text ends at the first embedded NUL character.
		return new string((char*)Module1.wstringData(value));
	}

	private unsafe static void constructTString(std.wstring* target, string value)
	{
		// Pins the string so the collector cannot move the characters while they are being copied.
		fixed (char* chars = value)
		{
			Module1.wstringConstruct(target, (ushort*)chars);
		}
	}

	private unsafe static object toObject(boost.any* value)
	{
		void* data;
		switch (anyGet(value, &data))
		{
			case kind.empty: return null;
			case kind.boolean: return *(bool*)data;
			case kind.uint8: return *(byte*)data;
			case kind.uint16: return *(ushort*)data;
			case kind.uint32: return *(uint*)data;
			case kind.uint64: return *(ulong*)data;
			case kind.int8: return *(sbyte*)data;
			case kind.int16: return *(short*)data;
			case kind.int32: return *(int*)data;
			case kind.int64: return *(long*)data;
			case kind.single: return *(float*)data;
			case kind.@double: return *(double*)data;
			case kind.dateTime:
				// std::tm: tm_sec, tm_min, tm_hour, tm_mday, tm_mon, tm_year …
				int* tm = (int*)data;
				// tm_year counts from 1900 and tm_mon from 0, so tm_mon 11 becomes month 12.
				return new DateTime(tm[5] + 1900, tm[4] + 1, tm[3], tm[2], tm[1], tm[0]);
			case kind.character: return *(char*)data;
			case kind.tstring: return tStringToSystemString((std.wstring*)data);
			case kind.@string: return new string(Module1.stringData((std.@string*)data));
			case kind.bytes:
				byte* firstByte = *(byte**)data;
				// The count is found the same way as in toObjects: end pointer minus begin
				// pointer.
				byte[] bytes = new byte[((byte**)data)[1] - firstByte];
				Marshal.Copy((IntPtr)firstByte, bytes, 0, bytes.Length);
				return bytes;
			case kind.tstrings:
				std.wstring* firstTString = *(std.wstring**)data;
				string[] tstrings = new string[((std.wstring**)data)[1] - firstTString];
				for (int i = 0; i < tstrings.Length; i++)
				{
					tstrings[i] = tStringToSystemString(firstTString + i);
				}
				return tstrings;
			case kind.strings:
				std.@string* firstString = *(std.@string**)data;
				string[] strings = new string[((std.@string**)data)[1] - firstString];
				for (int i = 0; i < strings.Length; i++)
				{
					strings[i] = new string(Module1.stringData(firstString + i));
				}
				return strings;
			default: throw new InvalidCastException("The boost::any holds a type outside the value map.");
		}
	}

	private unsafe static void toAny(object value, boost.any* target)
	{
		switch (value)
		{
			case null: anyPut(target, kind.empty, null); break;
			case bool v: anyPut(target, kind.boolean, &v); break;
			case byte v: anyPut(target, kind.uint8, &v); break;
			case ushort v: anyPut(target, kind.uint16, &v); break;
			case uint v: anyPut(target, kind.uint32, &v); break;
			case ulong v: anyPut(target, kind.uint64, &v); break;
			case sbyte v: anyPut(target, kind.int8, &v); break;
			case short v: anyPut(target, kind.int16, &v); break;
			case int v: anyPut(target, kind.int32, &v); break;
			case long v: anyPut(target, kind.int64, &v); break;
			case float v: anyPut(target, kind.single, &v); break;
			case double v: anyPut(target, kind.@double, &v); break;
			case DateTime v:
				// std::tm: nine ints, tm_gmtoff and tm_zone
				int* tm = stackalloc int[14];
				tm[0] = v.Second;
				tm[1] = v.Minute;
				tm[2] = v.Hour;
				tm[3] = v.Day;
				// These two lines undo the offsets that toObject adds.
				tm[4] = v.Month - 1;
				tm[5] = v.Year - 1900;
				anyPut(target, kind.dateTime, tm);
				break;
			case char v: anyPut(target, kind.character, &v); break;
			case string v:
				std.wstring text;
				constructTString(&text, v);
				anyPut(target, kind.tstring, &text);
				// anyPut has copied the string by now, so the temporary can be destroyed.
				Module1.wstringDestruct(&text);
				break;
			case byte[] v:
				// a std::vector<uint8_t> over the array, for anyPut to copy
				std.bd bytes;
				// Pins the array during anyPut. For an empty array, fixed yields null, so all
				// three pointers are null and the vector is empty.
				fixed (byte* first = v)
				{
					byte** storage = (byte**)&bytes;
					storage[0] = first;
					// End and end of storage are equal, so the vector's capacity is exactly its
					// length.
					storage[1] = storage[2] = first + v.Length;
					anyPut(target, kind.bytes, &bytes);
				}
				break;
			case string[] v:
				// a std::vector<stdtstring> of strings made for anyPut to copy
				std.ba tstrings;
				std.wstring** elements = (std.wstring**)&tstrings;
				// Raw memory: each element is constructed in place, then destructed and the block
				// freed once anyPut has copied them.
				elements[0] = (std.wstring*)Marshal.AllocHGlobal(v.Length * sizeof(std.wstring));
				elements[1] = elements[2] = elements[0] + v.Length;
				for (int i = 0; i < v.Length; i++)
				{
					constructTString(elements[0] + i, v[i]);
				}
				anyPut(target, kind.tstrings, &tstrings);
				for (int i = 0; i < v.Length; i++)
				{
					Module1.wstringDestruct(elements[0] + i);
				}
				Marshal.FreeHGlobal((IntPtr)elements[0]);
				break;
			// Any type without a case above, such as decimal, cannot cross the boundary.
			default: throw new InvalidCastException(value.GetType() + " is outside the value map.");
		}
	}
}

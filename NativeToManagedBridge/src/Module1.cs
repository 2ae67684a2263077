/*
 * Bridges native callers into managed code and keeps the module's load and unload bookkeeping.
 * Native code reaches .NET objects through the NetObject and NetClass entry points, which wrap
 * ManagedProxy or ManagedStaticProxy and turn any exception into text in a caller-supplied
 * wstring, plus a false or null return. Each startup stage shown first stores a failure message in
 * the GCHandle held by the language-support slot, and initialize's failure path reads that message
 * back into the module load exception. Shutdown runs through domainUnload, processExit and
 * cleanupAfterFailure, guarded by shared static counters and flags, while both atexit tables share
 * one reference-counted lock object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using System.Security;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualC;
using Microsoft;
using Microsoft.Win32;

internal partial class Module1
{
	/// <summary>
	/// FixedAddressValueType keeps each of these statics at one memory location for the life of the
	/// process, so a native pointer taken to the field stays valid.
	/// </summary>
	[FixedAddressValueType]
	internal static b.Progress.State vtablesState;

	[FixedAddressValueType]
	internal static bool defaultDomainFlag;

	[FixedAddressValueType]
	internal static b.Progress.State nativeState;

	[FixedAddressValueType]
	internal static b.Progress.State perProcessState;

	/// <summary>
	/// Set to 1 by domainUnload through Interlocked.Exchange, so the unload body runs at most once
	/// until resetUninitialized clears it.
	/// </summary>
	[FixedAddressValueType]
	internal static int uninitialized;

	/// <summary>
	/// Nonzero is required before domainUnload does any work; resetInitialized sets it back to
	/// zero.
	/// </summary>
	[FixedAddressValueType]
	internal static int initialized;

	[FixedAddressValueType]
	internal static b.Progress.State perAppDomainState;

	/// <summary>
	/// Capacity of the app-domain exit table in entries; _initatexit_app_domain sets it to 32.
	/// </summary>
	[FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;

	/// <summary>
	/// Start and end of the app-domain exit table, stored as returned by _encode_pointer rather
	/// than as the raw allocation address.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Number of outstanding addLockReference calls; the lock object is released when
	/// removeLockReference brings it back to zero.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockRefCount;

	/// <summary>
	/// Raw GCHandle value for the lock object; null means no handle, and getLockObjectHandle then
	/// returns null.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* lockHandle;

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void* _getFiberPtrId();

	[DllImport("NativeToManagedBridge", EntryPoint = "_amsg_exit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void _amsg_exit(int p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public extern static void __security_init_cookie();

	#pragma warning disable 1591

	[DllImport("NativeToManagedBridge", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void Sleep(uint p0);

	/// <summary>
	/// This two-argument overload binds to the native entry point throwModuleLoadExceptionInner,
	/// not throwModuleLoadException, so the inner exception travels with the message.
	/// </summary>
	[DllImport("NativeToManagedBridge", EntryPoint = "throwModuleLoadExceptionInner", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void throwModuleLoadException(string p0, Exception p1);

	[DllImport("NativeToManagedBridge", EntryPoint = "throwModuleLoadException", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void throwModuleLoadException(string p0);

	[DllImport("NativeToManagedBridge", EntryPoint = "reportModuleFailure", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void reportModuleFailure();

	[DllImport("NativeToManagedBridge", EntryPoint = "throwNestedModuleLoadException", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void throwNestedModuleLoadException(Exception p0, Exception p1);

	[DllImport("NativeToManagedBridge", EntryPoint = "registerModuleUninitializer", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void registerModuleUninitializer(EventHandler p0);

	[DllImport("NativeToManagedBridge", EntryPoint = "_cexit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void _cexit();

	[DllImport("NativeToManagedBridge", EntryPoint = "terminate", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void terminate();

	/// <summary>
	/// Two stringConstruct overloads exist: this one copies from another std.string through
	/// stringConstructCopy, while the sbyte* one builds from a character pointer.
	/// </summary>
	[DllImport("NativeToManagedBridge", EntryPoint = "stringConstructCopy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.@string* stringConstruct(std.@string* p0, std.@string* p1);

	[DllImport("NativeToManagedBridge", EntryPoint = "stringDestruct", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void stringDestruct(std.@string* p0);

	[DllImport("NativeToManagedBridge", EntryPoint = "stringData", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern sbyte* stringData(std.@string* p0);

	[DllImport("NativeToManagedBridge", EntryPoint = "new", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* @new(ulong p0);

	[DllImport("NativeToManagedBridge", EntryPoint = "delete", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void delete(void* p0);

	[DllImport("NativeToManagedBridge", EntryPoint = "freeMemory", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void freeMemory(void* p0);

	/// <summary>
	/// Binds to exceptionConstructCopy; the default and sbyte** overloads below bind to
	/// exceptionConstructDefault and exceptionConstruct.
	/// </summary>
	[DllImport("NativeToManagedBridge", EntryPoint = "exceptionConstructCopy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.exception* exceptionConstruct(std.exception* p0, std.exception* p1);

	[DllImport("NativeToManagedBridge", EntryPoint = "exceptionDestruct", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void exceptionDestruct(std.exception* p0);

	[DllImport("NativeToManagedBridge", EntryPoint = "_encode_pointer", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _encode_pointer(void* p0);

	[DllImport("NativeToManagedBridge", EntryPoint = "_decode_pointer", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _decode_pointer(void* p0);

	[DllImport("NativeToManagedBridge", EntryPoint = "_encoded_null", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _encoded_null();

	[DllImport("NativeToManagedBridge", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe extern static int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("NativeToManagedBridge", EntryPoint = "stringConstruct", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.@string* stringConstruct(std.@string* p0, sbyte* p1);

	[DllImport("NativeToManagedBridge", EntryPoint = "wstringConstruct", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.wstring* wstringConstruct(std.wstring* p0, ushort* p1);

	[DllImport("NativeToManagedBridge", EntryPoint = "wstringDestruct", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void wstringDestruct(std.wstring* p0);

	[DllImport("NativeToManagedBridge", EntryPoint = "wstringAssign", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.wstring* wstringAssign(std.wstring* p0, std.wstring* p1);

	[DllImport("NativeToManagedBridge", EntryPoint = "wstringData", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern ushort* wstringData(std.wstring* p0);

	/// <summary>
	/// Three wstringConstruct overloads map to three entry points: wstringConstruct takes a ushort*
	/// buffer, wstringConstructDefault none, and wstringConstructCopy another wstring.
	/// </summary>
	[DllImport("NativeToManagedBridge", EntryPoint = "wstringConstructDefault", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.wstring* wstringConstruct(std.wstring* p0);

	[DllImport("NativeToManagedBridge", EntryPoint = "wstringConstructCopy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.wstring* wstringConstruct(std.wstring* p0, std.wstring* p1);

	[DllImport("NativeToManagedBridge", EntryPoint = "_purecall", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static int _purecall();

	[DllImport("NativeToManagedBridge", EntryPoint = "exceptionWhat", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern sbyte* exceptionWhat(std.exception* p0);

	[DllImport("NativeToManagedBridge", EntryPoint = "badCastDestruct", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void badCastDestruct(std.bad_cast* p0);

	[DllImport("NativeToManagedBridge", EntryPoint = "badCastConstructCopy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.bad_cast* badCastConstruct(std.bad_cast* p0, std.bad_cast* p1);

	[DllImport("NativeToManagedBridge", EntryPoint = "badCastConstruct", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.bad_cast* badCastConstruct(std.bad_cast* p0, sbyte* p1);

	/// <summary>
	/// The native result is marshaled as a single byte, so any nonzero byte reads as true.
	/// </summary>
	[DllImport("NativeToManagedBridge", EntryPoint = "typeInfoEquals", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool typeInfoEquals(type_info* p0, type_info* p1);

	[DllImport("NativeToManagedBridge", EntryPoint = "_invalid_parameter_noinfo", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void _invalid_parameter_noinfo();

	[DllImport("NativeToManagedBridge", EntryPoint = "__CxxUnregisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

	[DllImport("NativeToManagedBridge", EntryPoint = "__CxxQueryExceptionSize", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static int __CxxQueryExceptionSize();

	[DllImport("NativeToManagedBridge", EntryPoint = "__CxxDetectRethrow", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __CxxDetectRethrow(void* p0);

	[DllImport("NativeToManagedBridge", EntryPoint = "__CxxRegisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

	[DllImport("NativeToManagedBridge", EntryPoint = "__CxxExceptionFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[DllImport("NativeToManagedBridge", EntryPoint = "_CxxThrowException", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	[DllImport("NativeToManagedBridge", EntryPoint = "exceptionConstructDefault", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.exception* exceptionConstruct(std.exception* p0);

	[DllImport("NativeToManagedBridge", EntryPoint = "exceptionConstruct", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern std.exception* exceptionConstruct(std.exception* p0, sbyte** p1);

	/// <summary>
	/// Follows the CRT memmove_s order: destination, destination size in bytes, source, byte count;
	/// a nonzero int result reports failure.
	/// </summary>
	[DllImport("NativeToManagedBridge", EntryPoint = "memmove_s", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int memmove_s(void* p0, ulong p1, void* p2, ulong p3);

	#pragma warning restore 1591

	/// <summary>
	/// Trace: with __native_dllmain_reason equal to uint.MaxValue the answer is true at once;
	/// otherwise a __native_vcclrit_reason other than uint.MaxValue also gives true; failing both,
	/// the answer is true only when the reason is neither 1 nor 0, so a reason of 1 returns false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool isSafeToInitialize()
	{
		if (__native_dllmain_reason == uint.MaxValue)
		{
			return true;
		}
		if (__native_vcclrit_reason != uint.MaxValue)
		{
			return true;
		}
		return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
	}

	internal unsafe static int keepAliveCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// The condition groups as (ov() &amp;&amp; !ct) || (ow() &amp;&amp; !cw &amp;&amp; startup
	/// state is __uninitialized), because &amp;&amp; binds tighter than ||, so the startup-state
	/// test only guards the second pair.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool isInitializationPending()
	{
		if (ov() && !ct || ow() && !cw && __native_startup_state == __enative_startup_state.__uninitialized)
		{
			return true;
		}
		return false;
	}

	internal static void resetInitialized()
	{
		// With initialized at zero, domainUnload skips its whole body.
		initialized = 0;
	}

	internal static void resetUninitialized()
	{
		// Clearing this lets the next domainUnload win its Interlocked.Exchange and run the unload
		// steps again.
		uninitialized = 0;
	}

	internal static void resetDefaultDomainFlag()
	{
		defaultDomainFlag = false;
	}

	internal static void resetVtablesState()
	{
		vtablesState = b.Progress.State.NotStarted;
	}

	internal static void resetPerProcessState()
	{
		perProcessState = b.Progress.State.NotStarted;
	}

	internal static void resetPerAppDomainState()
	{
		perAppDomainState = b.Progress.State.NotStarted;
	}

	internal static void resetNativeState()
	{
		nativeState = b.Progress.State.NotStarted;
	}

	/// <summary>
	/// Stores the failure message before oy runs, so a failure in it reports this stage.
	/// </summary>
	internal unsafe static void initializeDefaultAppDomain(b.LanguageSupport* languageSupport)
	{
		setHandleTarget((HandleSlot*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		oy();
	}

	[DebuggerStepThrough]
	internal unsafe static void registerUnloadHandler(b.LanguageSupport* languageSupport)
	{
		setHandleTarget((HandleSlot*)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
		registerModuleUninitializer(new EventHandler(domainUnload));
	}

	internal static void runAppExitCallback()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Clears ct and cw, the flags that isInitializationPending tests, so afterwards that check
	/// depends only on ov(), ow() and the startup state; _cexit and the reset to __uninitialized
	/// happen only when da was set, and da is cleared after.
	/// </summary>
	internal unsafe static int processExit(void* cookie)
	{
		_exit_callback();
		ct = false;
		if (da)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			da = false;
		}
		cw = false;
		return 0;
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	internal static void domainUnload(object source, EventArgs arguments)
	{
		// Both tests are needed: initialized must be nonzero, and only the caller that swaps
		// uninitialized from 0 to 1 proceeds, so two unload notifications run the callbacks once.
		if (initialized != 0 && Interlocked.Exchange(ref uninitialized, 1) == 0)
		{
			// The decrement result is captured before the callback runs, so pp is called only by
			// the caller that brought cx to zero, for example from 1 to 0.
			bool flag = Interlocked.Decrement(ref cx) == 0;
			_app_exit_callback();
			if (flag)
			{
				pp();
			}
		}
	}

	/// <summary>
	/// Undoes the increment made by initialize; any exception raised while cleaning up is rethrown
	/// as a nested module load exception carrying both the original and the new one.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void cleanupAfterFailure(b.LanguageSupport* languageSupport, Exception innerException)
	{
		try
		{
			bool flag = Interlocked.Decrement(ref cx) == 0;
			runAppExitCallback();
			if (flag)
			{
				pp();
			}
		}
		catch (Exception ex)
		{
			throwNestedModuleLoadException(innerException, ex);
		}
		catch
		{
			throwNestedModuleLoadException(innerException, null);
		}
	}

	/// <summary>
	/// Runs the module initializer and converts any failure into a module load exception carrying
	/// the message most recently stored in the language-support handle.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void initialize(b.LanguageSupport* languageSupport)
	{
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			setHandleTarget((HandleSlot*)languageSupport, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			// The increment sits in a finally block of a constrained region, so it can't be cut
			// off between the increment and setting the flag; the flag then tells the catch blocks
			// whether cleanupAfterFailure has an increment to undo.
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref cx);
				flag = true;
			}
			pm(languageSupport);
		}
		catch (Exception innerException)
		{
			// If the failure came before the increment, cleanup is skipped so the counter isn't
			// decremented below what was added.
			if (flag)
			{
				cleanupAfterFailure(languageSupport, innerException);
			}
			throwModuleLoadException(getHandleTarget((HandleSlot*)languageSupport), innerException);
		}
		catch
		{
			if (flag)
			{
				cleanupAfterFailure(languageSupport, null);
			}
			throwModuleLoadException(getHandleTarget((HandleSlot*)languageSupport), null);
		}
	}

	/// <summary>
	/// Must run before any setHandleTarget or getHandleTarget on the same slot, because those read
	/// the handle it writes.
	/// </summary>
	internal unsafe static b.LanguageSupport* createLanguageSupport(b.LanguageSupport* languageSupport)
	{
		allocateHandle((HandleSlot*)languageSupport);
		return languageSupport;
	}

	/// <summary>
	/// Frees the handle and zeroes the slot, so no handle call may use this slot afterwards.
	/// </summary>
	internal unsafe static void destroyLanguageSupport(b.LanguageSupport* languageSupport)
	{
		freeHandle((HandleSlot*)languageSupport);
	}

	[DebuggerStepThrough]
	internal unsafe static HandleSlot* allocateHandle(HandleSlot* handleSlot)
	{
		// The handle starts with a null target; its 64-bit value is written into the first eight
		// bytes of the slot, which is all that the other handle methods read back.
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(long*)handleSlot = (long)intPtr;
		return handleSlot;
	}

	[DebuggerStepThrough]
	internal unsafe static void freeHandle(HandleSlot* handleSlot)
	{
		IntPtr intPtr = new IntPtr(*(long*)handleSlot);
		GCHandle handle = (GCHandle)intPtr;
		handle.Free();
		*(long*)handleSlot = default(long);
	}

	[DebuggerStepThrough]
	internal unsafe static HandleSlot* setHandleTarget(HandleSlot* handleSlot, string value)
	{
		IntPtr intPtr = new IntPtr(*(long*)handleSlot);
		GCHandle handle = (GCHandle)intPtr;
		handle.Target = value;
		return handleSlot;
	}

	/// <summary>
	/// The cast requires that the target is a string or null, which holds as long as only
	/// setHandleTarget writes it.
	/// </summary>
	internal unsafe static string getHandleTarget(HandleSlot* handleSlot)
	{
		IntPtr intPtr = new IntPtr(*(long*)handleSlot);
		GCHandle handle = (GCHandle)intPtr;
		return (string)handle.Target;
	}

	[DebuggerStepThrough]
	internal unsafe static ValueType getLockObjectHandle()
	{
		if (lockHandle != null)
		{
			IntPtr intPtr = new IntPtr(lockHandle);
			return (ValueType)GCHandle.FromIntPtr(intPtr);
		}
		return null;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool isLockInitialized()
	{
		return getLockObject() != null;
	}

	[DebuggerStepThrough]
	internal unsafe static void addLockReference()
	{
		// On first use a new object is created and the count restarts at zero, so the increment
		// below leaves it at 1.
		if (!isLockInitialized())
		{
			object o = new object();
			lockHandle = null;
			setLockObject(o);
			lockRefCount = 0;
		}
		lockRefCount = lockRefCount + 1;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool initializeLockReference()
	{
		// The result reports whether a lock object exists after the reference was added; both
		// atexit initializers build their tables only when it is true.
		addLockReference();
		return isLockInitialized();
	}

	[DebuggerStepThrough]
	internal static void removeLockReference()
	{
		// Calls must pair with addLockReference: after two adds and one remove the count is 1 and
		// the object is kept; the next remove reaches zero and releases it.
		lockRefCount = lockRefCount - 1;
		if (lockRefCount == 0)
		{
			releaseLockObject();
		}
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (initializeLockReference())
		{
			// 256 bytes hold 32 function pointers of 8 bytes each, which is why the size is set to
			// 32 below.
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			__onexitbegin_m = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
			// End equals start, marking the table as holding no entries yet.
			__onexitend_m = __onexitbegin_m;
			__exit_list_size_m = 32uL;
			result = 1;
		}
		return result;
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		// Unlike _initatexit_m, this returns 1 even when the lock reference fails and no table is
		// allocated.
		if (initializeLockReference())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			__onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32uL;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle getThisModuleHandle()
	{
		return typeof(b.ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// The incoming pointer value is treated as a metadata token: its low 32 bits are resolved
	/// against the module defining b.ThisModule, and the method's native entry address is returned
	/// as a callable function pointer.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> resolveMethodToken(delegate*<void*> methodToken)
	{
		ModuleHandle moduleHandle = getThisModuleHandle();
		RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int)(nint)methodToken);
		IntPtr functionPointer = methodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}

	internal unsafe static void delete(void* memory, void* place)
	{
	}

	/// <summary>
	/// Reads the first eight bytes of the storage object as a pointer and passes it to the native
	/// one-argument delete.
	/// </summary>
	internal unsafe static void freeStorage(std.ba* storage)
	{
		delete((void*)*(long*)storage);
	}

	internal unsafe static void freeStorage(std.bb* storage)
	{
		delete((void*)*(long*)storage);
	}

	internal unsafe static void freeStorage(std.bd* storage)
	{
		delete((void*)*(long*)storage);
	}

	/// <summary>
	/// Passes the same address on as a std.bad_cast, which relies on that base part starting at
	/// offset zero of the object.
	/// </summary>
	internal unsafe static void destroyBadAnyCast(boost.bad_any_cast* exception)
	{
		badCastDestruct((std.bad_cast*)exception);
	}

	internal unsafe static void constructWStringAt(std.wstring_allocator* allocator, std.wstring* target, std.wstring* value)
	{
		std.wstring* ptr = target;
		void* ptr2 = (void*)ptr;
		std.wstring* ptr3 = ptr;
		// The flag is set on every normal path, including a null target, so the finally block's
		// delete runs only when wstringConstruct threw.
		bool flag = false;
		try
		{
			// A null target means nothing is constructed and the call returns without touching
			// value.
			if (ptr == null)
			{
				flag = true;
				return;
			}
			wstringConstruct(ptr, value);
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr3, ptr2);
			}
		}
	}

	internal unsafe static void constructStringAt(std.string_allocator* allocator, std.@string* target, std.@string* value)
	{
		std.@string* ptr = target;
		void* ptr2 = (void*)ptr;
		std.@string* ptr3 = ptr;
		// Same flow as constructWStringAt: a null target is skipped, and the delete in finally
		// runs only if stringConstruct threw.
		bool flag = false;
		try
		{
			if (ptr == null)
			{
				flag = true;
				return;
			}
			stringConstruct(ptr, value);
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr3, ptr2);
			}
		}
	}

	internal unsafe static void freeStorage(std.cb* storage)
	{
		delete((void*)*(long*)storage);
	}

	/// <summary>
	/// Creates the managed object named by class and file, returning its native pointer; on any
	/// exception the text of ex.ToString() goes into exceptionText and the result is null, so
	/// callers must test for null before using it.
	/// </summary>
	internal unsafe static void* CreateNetObjectW(std.wstring* dllFileName, std.wstring* className, std.any_vector* ctorParams, std.wstring* exceptionText)
	{
		try
		{
			return ManagedProxy.create(dllFileName, className, ctorParams).nativePointer();
		}
		catch (Exception ex)
		{
			ManagedProxyBase.systemStringToTString(ex.ToString(), exceptionText);
			return null;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ReleaseNetObjectW(void* pointerToManagedObject, std.wstring* exceptionText)
	{
		try
		{
			new ManagedProxy(pointerToManagedObject).release();
			return true;
		}
		catch (Exception ex)
		{
			ManagedProxyBase.systemStringToTString(ex.ToString(), exceptionText);
			return false;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CallNetObjectW(void* pointerToManagedObject, std.wstring* functionName, std.any_vector* inputParameters, boost.any* result, std.wstring* exceptionText)
	{
		try
		{
			new ManagedProxy(pointerToManagedObject).call(functionName, inputParameters, result);
			return true;
		}
		catch (Exception ex)
		{
			ManagedProxyBase.systemStringToTString(ex.ToString(), exceptionText);
			return false;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetNetObjectPropertyW(void* pointerToManagedObject, std.wstring* propertyName, boost.any* result, std.wstring* exceptionText)
	{
		try
		{
			new ManagedProxy(pointerToManagedObject).getProperty(propertyName, result);
			return true;
		}
		catch (Exception ex)
		{
			ManagedProxyBase.systemStringToTString(ex.ToString(), exceptionText);
			return false;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SetNetObjectPropertyW(void* pointerToManagedObject, std.wstring* propertyName, boost.any* value, std.wstring* exceptionText)
	{
		try
		{
			new ManagedProxy(pointerToManagedObject).setProperty(propertyName, value);
			return true;
		}
		catch (Exception ex)
		{
			ManagedProxyBase.systemStringToTString(ex.ToString(), exceptionText);
			return false;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CallNetClassW(std.wstring* dllFileName, std.wstring* className, std.wstring* functionName, std.any_vector* inputParameters, boost.any* result, std.wstring* exceptionText)
	{
		try
		{
			new ManagedStaticProxy(dllFileName, className).call(functionName, inputParameters, result);
			return true;
		}
		catch (Exception ex)
		{
			ManagedProxyBase.systemStringToTString(ex.ToString(), exceptionText);
			return false;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetNetClassPropertyW(std.wstring* dllFileName, std.wstring* className, std.wstring* propertyName, boost.any* result, std.wstring* exceptionText)
	{
		try
		{
			new ManagedStaticProxy(dllFileName, className).getProperty(propertyName, result);
			return true;
		}
		catch (Exception ex)
		{
			ManagedProxyBase.systemStringToTString(ex.ToString(), exceptionText);
			return false;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SetNetClassPropertyW(std.wstring* dllFileName, std.wstring* className, std.wstring* propertyName, boost.any* value, std.wstring* exceptionText)
	{
		try
		{
			new ManagedStaticProxy(dllFileName, className).setProperty(propertyName, value);
			return true;
		}
		catch (Exception ex)
		{
			ManagedProxyBase.systemStringToTString(ex.ToString(), exceptionText);
			return false;
		}
	}
}

// Stand-in for the C++/CLI start-up library (msvcm), which is Microsoft's and is not to be had here.
// It holds only the state and calls that Module1's start-up code names. Here the loader starts the
// native half and Mono the managed half, so nothing calls that start-up code: it has to compile.
namespace b
{
	internal class Progress
	{
		internal enum State { NotStarted, Started, Completed }
	}

	internal struct LanguageSupport { }

	internal class ThisModule { }
}

// the handle slot of a LanguageSupport
internal struct HandleSlot { }

internal enum __enative_startup_state { __uninitialized, __initializing, __initialized }

internal partial class Module1
{
	internal static uint __native_dllmain_reason = uint.MaxValue;
	internal static uint __native_vcclrit_reason = uint.MaxValue;
	internal static __enative_startup_state __native_startup_state;
	internal static bool ct;
	internal static bool cw;
	internal static bool da;
	internal static int cx;
	internal unsafe static delegate*<void>* __onexitbegin_m;
	internal unsafe static delegate*<void>* __onexitend_m;
	internal static ulong __exit_list_size_m;

	internal static bool ov() { return false; }
	internal static bool ow() { return false; }
	internal static void oy() { }
	internal unsafe static void pm(b.LanguageSupport* languageSupport) { }
	internal static void pp() { }
	internal static void setLockObject(object lockObject) { }
	internal static object getLockObject() { return null; }
	internal static void releaseLockObject() { }
	internal static void _app_exit_callback() { }
	internal static void _exit_callback() { }
}

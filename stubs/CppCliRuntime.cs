// Replaces the C++/CLI module runtime: the startup state, exit-callback lists, the stored lock
// object, pointer encoding, vector destructors and the module-load exception types.
using System;
using System.Runtime.InteropServices;

namespace CrtImplementationDetails
{
	[StructLayout(LayoutKind.Sequential)]
	internal struct LanguageSupport { public IntPtr errorHandle; }

	internal class ThisModule { }

	internal enum Progress { NotStarted, Started, Finished }

	internal class ModuleLoadException : Exception
	{
		public ModuleLoadException(string message) : base(message) { }
		public ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
	}

	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
		{
			NestedException = nestedException;
		}

		public Exception NestedException { get; }
	}

	internal class ModuleUninitializer
	{
		internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

		internal void AddHandler(EventHandler handler)
		{
			AppDomain.CurrentDomain.DomainUnload += handler;
			AppDomain.CurrentDomain.ProcessExit += handler;
		}
	}
}

[StructLayout(LayoutKind.Sequential)]
internal struct gcroot { public IntPtr errorHandle; }

internal struct _EXCEPTION_POINTERS { }
internal struct EHExceptionRecord { }

internal enum __scrt_native_startup_state { uninitialized, initializing, initialized }

namespace aj { internal struct __clr_placement_new_t { } }
namespace ab { internal struct __clr_placement_new_t { } }
namespace ac { internal struct __clr_placement_new_t { } }
namespace ai { internal struct __clr_placement_new_t { } }
namespace g { internal struct __clr_placement_new_t { } }
namespace k { internal struct __clr_placement_new_t { } }
namespace w { internal struct __clr_placement_new_t { } }

internal partial class Module1
{
	internal static uint __scrt_native_dllmain_reason = uint.MaxValue;
	internal static __scrt_native_startup_state __scrt_current_native_startup_state;
	internal static bool defaultDomainInitialized, nativeStartupInitialized, nativeInitialized, unloadHandlerRegistered, nativeExitPending;
	internal static int unloadHandlerActive, unloadStarted, loadCount, lockDepth;
	internal static CrtImplementationDetails.Progress loadProgress, initProgress, registerProgress, exitProgress;
	internal static unsafe void* lockObjectHandle;
	internal static unsafe delegate*<void>* __onexitbegin_m, __onexitend_m, __onexitbegin_app_domain, __onexitend_app_domain;
	internal static uint __exit_list_size, __exit_list_size_app_domain;

	// In the default application domain.
	internal static bool IsDefaultDomain()
	{
		return AppDomain.CurrentDomain.IsDefaultAppDomain();
	}

	// Whether the module has a native part to start: this one has none.
	internal static bool HasNative()
	{
		return false;
	}

	internal static void InitializeDefaultDomain()
	{
		defaultDomainInitialized = true;
	}

	// Module start: the exit lists, then the unload handler.
	internal static unsafe void InitializeModule(CrtImplementationDetails.LanguageSupport* support)
	{
		_initatexit_m();
		_initatexit_app_domain();
		InitializeDefaultDomain();
		nativeInitialized = true;
		unloadHandlerActive = 1;
		FailUnloadRegistration(support);
	}

	internal static unsafe void UninitializeModule()
	{
		RunExitCallbacks(null);
	}

	internal static unsafe void _app_exit_callback()
	{
		RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
	}

	internal static unsafe void _exit_callback()
	{
		RunExitList(ref __onexitbegin_m, ref __onexitend_m);
	}

	private static unsafe void RunExitList(ref delegate*<void>* encodedBegin, ref delegate*<void>* encodedEnd)
	{
		if (encodedBegin == null || !TryEnterLock())
		{
			return;
		}
		try
		{
			delegate*<void>* begin = (delegate*<void>*)DecodePointer(encodedBegin);
			delegate*<void>* end = (delegate*<void>*)DecodePointer(encodedEnd);
			while (--end >= begin)
			{
				(*end)();
			}
			Marshal.FreeHGlobal((IntPtr)begin);
			encodedBegin = encodedEnd = null;
		}
		finally
		{
			TryExitLock();
		}
	}

	/// <summary>
	/// The CRT's _cexit runs the registered atexit and onexit handlers and flushes every open
	/// stream without ending the process, while this stub only flushes Console.Out and runs no exit
	/// list.
	/// </summary>
	internal static void _cexit()
	{
		Console.Out.Flush();
	}

	internal static unsafe int _atexit_m(delegate*<void> func)
	{
		fixed (delegate*<void>** end = &__onexitend_m, begin = &__onexitbegin_m)
		fixed (uint* size = &__exit_list_size)
		{
			return _atexit_helper(func, size, end, begin);
		}
	}

	// Exit handlers of the static audio-endpoint callbacks, which own nothing here.
	internal static void AudioEndpointVolumeCallbackExitHandler()
	{
	}

	internal static void AudioEndpointVolumeCallbackExitHandler2()
	{
	}

	// The stored lock object.
	internal static unsafe void SetLockObject(object value)
	{
		lockObjectHandle = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(value));
	}

	internal static unsafe object GetLockObject()
	{
		return lockObjectHandle == null ? null : GCHandle.FromIntPtr((IntPtr)lockObjectHandle).Target;
	}

	internal static unsafe void FreeLockObject()
	{
		if (lockObjectHandle != null)
		{
			GCHandle.FromIntPtr((IntPtr)lockObjectHandle).Free();
			lockObjectHandle = null;
		}
	}

	private static readonly uint pointerCookie = (uint)Environment.TickCount | 1u;

	/// <summary>
	/// The Windows EncodePointer mixes the pointer with a secret that the system keeps per process,
	/// while this stub XORs it with a cookie made from the tick count with its low bit set, and
	/// DecodePointer undoes the same XOR.
	/// </summary>
	internal static unsafe void* EncodePointer(void* pointer)
	{
		return (void*)((uint)pointer ^ pointerCookie);
	}

	internal static unsafe void* DecodePointer(void* pointer)
	{
		return (void*)((uint)pointer ^ pointerCookie);
	}

	internal static unsafe void __ehvec_dtor(void* ptr, uint size, uint count, delegate*<void*, void> destructor)
	{
		while (count-- > 0)
		{
			destructor((byte*)ptr + count * size);
		}
	}
}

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
	internal static bool com, cot, cok, cor, coq;
	internal static int coo, coi, con, cpg;
	internal static CrtImplementationDetails.Progress cos, cop, cog, coj;
	internal static unsafe void* cpf;
	internal static unsafe delegate*<void>* cpd, cph, __onexitbegin_app_domain, __onexitend_app_domain;
	internal static uint cpe, __exit_list_size_app_domain;

	// In the default application domain.
	internal static bool ddr()
	{
		return AppDomain.CurrentDomain.IsDefaultAppDomain();
	}

	// Whether the module has a native part to start: this one has none.
	internal static bool dds()
	{
		return false;
	}

	internal static void ddv()
	{
		com = true;
	}

	// Module start: the exit lists, then the unload handler.
	internal static unsafe void dej(CrtImplementationDetails.LanguageSupport* support)
	{
		_initatexit_m();
		_initatexit_app_domain();
		ddv();
		cok = true;
		coo = 1;
		FailUnloadRegistration(support);
	}

	internal static unsafe void dem()
	{
		RunExitCallbacks(null);
	}

	internal static unsafe void _app_exit_callback()
	{
		RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
	}

	internal static unsafe void _exit_callback()
	{
		RunExitList(ref cpd, ref cph);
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

	internal static void _cexit()
	{
		Console.Out.Flush();
	}

	internal static unsafe int _atexit_m(delegate*<void> func)
	{
		fixed (delegate*<void>** end = &cph, begin = &cpd)
		fixed (uint* size = &cpe)
		{
			return _atexit_helper(func, size, end, begin);
		}
	}

	// Exit handlers of the static audio-endpoint callbacks, which own nothing here.
	internal static void cql()
	{
	}

	internal static void cqn()
	{
	}

	// The stored lock object.
	internal static unsafe void dez(object value)
	{
		cpf = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(value));
	}

	internal static unsafe object dfa()
	{
		return cpf == null ? null : GCHandle.FromIntPtr((IntPtr)cpf).Target;
	}

	internal static unsafe void dfb()
	{
		if (cpf != null)
		{
			GCHandle.FromIntPtr((IntPtr)cpf).Free();
			cpf = null;
		}
	}

	private static readonly uint pointerCookie = (uint)Environment.TickCount | 1u;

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

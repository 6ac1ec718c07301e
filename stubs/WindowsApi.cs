// Replaces the Windows API calls of the module: critical sections, waits on event handles,
// icons and the version check. Monitors and windows are in WindowsDisplays.cs.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct sockaddr { }

[StructLayout(LayoutKind.Sequential)]
internal struct timeval { public int tv_sec, tv_usec; }

internal partial class Module1
{
	private static readonly Dictionary<IntPtr, object> criticalSections = new Dictionary<IntPtr, object>();

	private static unsafe object CriticalSectionMonitor(_RTL_CRITICAL_SECTION* section)
	{
		lock (criticalSections)
		{
			if (!criticalSections.TryGetValue((IntPtr)section, out object monitor))
			{
				criticalSections[(IntPtr)section] = monitor = new object();
			}
			return monitor;
		}
	}

	internal static unsafe void InitializeCriticalSection(_RTL_CRITICAL_SECTION* section)
	{
		CriticalSectionMonitor(section);
	}

	internal static unsafe void EnterCriticalSection(_RTL_CRITICAL_SECTION* section)
	{
		Monitor.Enter(CriticalSectionMonitor(section));
	}

	internal static unsafe void LeaveCriticalSection(_RTL_CRITICAL_SECTION* section)
	{
		Monitor.Exit(CriticalSectionMonitor(section));
	}

	internal static unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* section)
	{
		lock (criticalSections)
		{
			criticalSections.Remove((IntPtr)section);
		}
	}

	// An event handle is a GCHandle of a wait handle; 0 is WAIT_OBJECT_0, 258 WAIT_TIMEOUT.
	internal static unsafe uint WaitForSingleObject(void* handle, uint milliseconds)
	{
		if (handle == null)
		{
			return uint.MaxValue;
		}
		WaitHandle waitHandle = (WaitHandle)GCHandle.FromIntPtr((IntPtr)handle).Target;
		return waitHandle.WaitOne(milliseconds == uint.MaxValue ? Timeout.Infinite : (int)milliseconds) ? 0u : 258u;
	}

	internal static unsafe int DestroyIcon(HICON__* icon)
	{
		free(icon);
		return 1;
	}

	// The stand-in host reports Windows 10.
	internal static bool IsWindowsVersionOrGreater(ushort major, ushort minor, ushort servicePack)
	{
		return new Version(10, 0) >= new Version(major, minor);
	}
}

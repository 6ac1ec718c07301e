// Stand-in for the Windows API's monitors and windows (EnumDisplayMonitors, GetMonitorInfo,
// EnumWindows, GetWindowRect, GetWindowThreadProcessId, GetWindowText, the window's module and
// class icon, CopyIcon). Monitors come from the ZALTEFEN_MONITORS setting
// ("left,top,right,bottom;..."), one 1920x1080 monitor where it is not set; a monitor's handle is
// its index plus one. Windows are the ones added through StandInWindows.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct tagMONITORINFOEXA
{
	public uint cbSize;
	public tagRECT rcMonitor;
	public tagRECT rcWork;
	public uint dwFlags;
	public fixed sbyte szDevice[32];
}

namespace Zaltefen.Stubs
{
	public static unsafe class StandInWindows
	{
		internal sealed class Window
		{
			public tagRECT Rect;
			public uint ProcessId;
			public string ProcessName, Title;
			public HICON__* Icon;
		}

		internal static readonly Dictionary<IntPtr, Window> Windows = new Dictionary<IntPtr, Window>();
		private static int nextHandle = 0x10000;

		public static IntPtr Add(tagRECT rect, int processId, string processName, string title)
		{
			lock (Windows)
			{
				IntPtr handle = (IntPtr)(nextHandle += 4);
				HICON__* icon = (HICON__*)Module1.malloc(4);
				*(int*)icon = (int)handle;
				Windows[handle] = new Window { Rect = rect, ProcessId = (uint)processId, ProcessName = processName, Title = title, Icon = icon };
				return handle;
			}
		}

		public static void Remove(IntPtr handle)
		{
			lock (Windows)
			{
				if (Windows.TryGetValue(handle, out Window window))
				{
					Module1.DestroyIcon(window.Icon);
					Windows.Remove(handle);
				}
			}
		}

		internal static Window Find(HWND__* hwnd)
		{
			lock (Windows)
			{
				Windows.TryGetValue((IntPtr)hwnd, out Window window);
				return window;
			}
		}
	}
}

internal partial class Module1
{
	private static List<tagRECT> StandInMonitorRects()
	{
		List<tagRECT> rects = new List<tagRECT>();
		string setting = Environment.GetEnvironmentVariable("ZALTEFEN_MONITORS");
		foreach (string monitor in (string.IsNullOrEmpty(setting) ? "0,0,1920,1080" : setting).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] v = monitor.Split(',');
			rects.Add(new tagRECT { left = int.Parse(v[0]), top = int.Parse(v[1]), right = int.Parse(v[2]), bottom = int.Parse(v[3]) });
		}
		return rects;
	}

	/// <summary>
	/// Unlike Windows, which limits the calls to monitors that meet the clip rectangle and device
	/// context and passes that intersection, this stub ignores hdc and clip and passes every
	/// configured monitor's full rectangle.
	/// </summary>
	internal static unsafe int EnumDisplayMonitors(HDC__* hdc, tagRECT* clip, delegate*<HMONITOR__*, HDC__*, tagRECT*, int, int> callback, int data)
	{
		List<tagRECT> rects = StandInMonitorRects();
		for (int i = 0; i < rects.Count; i++)
		{
			tagRECT rect = rects[i];
			if (callback((HMONITOR__*)(i + 1), hdc, &rect, data) == 0)
			{
				break;
			}
		}
		return 1;
	}

	internal static unsafe int GetMonitorInfoA(HMONITOR__* monitor, tagMONITORINFOEXA* info)
	{
		List<tagRECT> rects = StandInMonitorRects();
		int index = (int)monitor - 1;
		if (index < 0 || index >= rects.Count)
		{
			return 0;
		}
		info->rcMonitor = rects[index];
		// Windows gives a work area without the taskbar, but here it equals the monitor rectangle.
		info->rcWork = rects[index];
		info->dwFlags = index == 0 ? 1u : 0u;
		byte[] name = Encoding.ASCII.GetBytes("\\\\.\\DISPLAY" + (index + 1));
		for (int i = 0; i < name.Length; i++)
		{
			info->szDevice[i] = (sbyte)name[i];
		}
		info->szDevice[name.Length] = 0;
		return 1;
	}

	internal static unsafe int EnumWindows(delegate*<HWND__*, int, int> callback, int data)
	{
		List<IntPtr> handles;
		lock (Zaltefen.Stubs.StandInWindows.Windows)
		{
			handles = new List<IntPtr>(Zaltefen.Stubs.StandInWindows.Windows.Keys);
		}
		foreach (IntPtr handle in handles)
		{
			if (callback((HWND__*)handle, data) == 0)
			{
				break;
			}
		}
		return 1;
	}

	internal static unsafe int GetWindowRect(HWND__* hwnd, tagRECT* rect)
	{
		Zaltefen.Stubs.StandInWindows.Window window = Zaltefen.Stubs.StandInWindows.Find(hwnd);
		if (window == null)
		{
			return 0;
		}
		*rect = window.Rect;
		return 1;
	}

	internal static unsafe uint GetWindowThreadProcessId(HWND__* hwnd, uint* processId)
	{
		Zaltefen.Stubs.StandInWindows.Window window = Zaltefen.Stubs.StandInWindows.Find(hwnd);
		*processId = window == null ? 0u : window.ProcessId;
		// Windows returns the id of the thread that created the window, but this stub returns 1
		// for any known window.
		return window == null ? 0u : 1u;
	}

	private static unsafe int StandInCopyText(string text, sbyte* buffer, int max)
	{
		byte[] bytes = Encoding.Default.GetBytes(text ?? "");
		int count = Math.Min(bytes.Length, max - 1);
		Marshal.Copy(bytes, 0, (IntPtr)buffer, count);
		buffer[count] = 0;
		return count;
	}

	internal static unsafe int GetWindowTextA(HWND__* hwnd, sbyte* buffer, int max)
	{
		Zaltefen.Stubs.StandInWindows.Window window = Zaltefen.Stubs.StandInWindows.Find(hwnd);
		return StandInCopyText(window == null ? "" : window.Title, buffer, max);
	}

	internal static unsafe uint GetWindowModuleFileNameA(HWND__* hwnd, sbyte* buffer, uint max)
	{
		Zaltefen.Stubs.StandInWindows.Window window = Zaltefen.Stubs.StandInWindows.Find(hwnd);
		return (uint)StandInCopyText(window == null ? "" : window.ProcessName, buffer, (int)max);
	}

	// GCL_HICON (-14) gives the window's class icon.
	internal static unsafe uint GetClassLongA(HWND__* hwnd, int index)
	{
		Zaltefen.Stubs.StandInWindows.Window window = Zaltefen.Stubs.StandInWindows.Find(hwnd);
		// Any other index gives 0 here, where Windows returns that class value.
		return window == null || index != -14 ? 0u : (uint)window.Icon;
	}

	// A stand-in icon is a 4-byte block.
	internal static unsafe HICON__* CopyIcon(HICON__* icon)
	{
		if (icon == null)
		{
			return null;
		}
		HICON__* copy = (HICON__*)malloc(4);
		*(int*)copy = *(int*)icon;
		return copy;
	}

	internal static uint GetCurrentProcessId()
	{
		return (uint)System.Diagnostics.Process.GetCurrentProcess().Id;
	}
}

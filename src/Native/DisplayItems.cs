// Display items: the monitors, the display list built from them (a vector of shared pointers to
// APDisplay records), where rects and windows lie on them, and the extended display.
using System;
using System.Collections.Generic;

internal partial class Module1
{
	/// <summary>
	/// A single vector header, made once and reused. Its begin, end and capacity pointers sit at
	/// offsets 0, 4 and 8, as written at the end of APDisplayItemsUpdateDisplays.
	/// </summary>
	private static readonly unsafe std.DisplayVector* displayItems = APDisplayItemsVectorCreate();
	private static bool displayItemsBuilt;
	private static bool extendedDisplayRunning;
	/// <summary>
	/// A scratch list filled by the enumeration callback. Locking it also guards the display
	/// vector.
	/// </summary>
	private static readonly List<IntPtr> displayItemsMonitors = new List<IntPtr>();

	private static unsafe std.DisplayVector* APDisplayItemsVectorCreate()
	{
		std.DisplayVector* vector = (std.DisplayVector*)malloc((uint)sizeof(std.DisplayVector));
		*(long*)vector = 0;
		*(int*)((byte*)vector + 8) = 0;
		return vector;
	}

	/// <summary>
	/// Returning 1 tells EnumDisplayMonitors to continue with the next monitor.
	/// </summary>
	private static unsafe int APDisplayItemsAddMonitor(HMONITOR__* monitor, HDC__* hdc, tagRECT* rect, int data)
	{
		displayItemsMonitors.Add((IntPtr)monitor);
		return 1;
	}

	/// <summary>
	/// The monitors are enumerated afresh on each call, so counts and indexes follow the current
	/// setup. A copy is returned so the next enumeration cannot change it.
	/// </summary>
	private static unsafe List<IntPtr> APDisplayItemsMonitors()
	{
		lock (displayItemsMonitors)
		{
			displayItemsMonitors.Clear();
			EnumDisplayMonitors(null, null, &APDisplayItemsAddMonitor, 0);
			return new List<IntPtr>(displayItemsMonitors);
		}
	}

	internal static void APDisplayItemsSetExtendedDisplayRunning(bool running)
	{
		extendedDisplayRunning = running;
		// The display list is rebuilt so the last record's isExtendedDisplay follows the new flag.
		APDisplayItemsUpdateDisplays();
	}

	internal static bool APDisplayItemsIsExtendedDisplayRunning()
	{
		return extendedDisplayRunning;
	}

	/// <summary>
	/// Destroy function passed to SharedControlBlockCreate: it frees the record's name, then the
	/// record itself.
	/// </summary>
	private static unsafe void APDisplayDestroy(void* o)
	{
		Zaltefen.Native.APDisplay* display = (Zaltefen.Native.APDisplay*)o;
		StringTidyDeallocate(&display->name);
		free(display);
	}

	// One record a monitor; while the extended display runs, the last monitor is the one it added.
	internal static unsafe void APDisplayItemsUpdateDisplays()
	{
		// The lock is reentrant, so taking it again below is fine on the same thread.
		List<IntPtr> monitors = APDisplayItemsMonitors();
		lock (displayItemsMonitors)
		{
			DisplayVectorTidy(displayItems);
			// Each monitor takes two ints: the record pointer, then its shared control block.
			int* items = (int*)malloc((uint)(monitors.Count * 8));
			for (int i = 0; i < monitors.Count; i++)
			{
				tagMONITORINFOEXA info;
				// cbSize must be set before GetMonitorInfoA fills the extended structure,
				// including the device name.
				info.cbSize = (uint)sizeof(tagMONITORINFOEXA);
				GetMonitorInfoA((HMONITOR__*)monitors[i], &info);
				Zaltefen.Native.APDisplay* display = (Zaltefen.Native.APDisplay*)malloc((uint)sizeof(Zaltefen.Native.APDisplay));
				StringTidyInit(&display->name);
				StringAssign(&display->name, info.szDevice);
				display->monitor = (HMONITOR__*)monitors[i];
				display->hdc = null;
				display->displayIndex = i;
				// The size comes from rcMonitor. For example, left 1920 and right 3840 give a
				// width of 1920.
				display->resolutionHeight = info.rcMonitor.bottom - info.rcMonitor.top;
				display->resolutionWidth = info.rcMonitor.right - info.rcMonitor.left;
				// For example, with three monitors and the extended display running, only index 2
				// is flagged.
				display->isExtendedDisplay = (byte)(extendedDisplayRunning && i == monitors.Count - 1 ? 1 : 0);
				display->rect = info.rcMonitor;
				items[i * 2] = (int)display;
				items[i * 2 + 1] = (int)SharedControlBlockCreate(display, &APDisplayDestroy);
			}
			*(int**)displayItems = items;
			*(int**)((byte*)displayItems + 4) = items + monitors.Count * 2;
			*(int**)((byte*)displayItems + 8) = items + monitors.Count * 2;
			displayItemsBuilt = true;
		}
	}

	internal static unsafe std.DisplayVector* APDisplayItemsGetDisplays()
	{
		// The list is built on the first request only; after that the same vector comes back until
		// APDisplayItemsUpdateDisplays rebuilds it.
		if (!displayItemsBuilt)
		{
			APDisplayItemsUpdateDisplays();
		}
		return displayItems;
	}

	internal static int APDisplayItemsGlobalMonitorCount()
	{
		return APDisplayItemsMonitors().Count;
	}

	internal static unsafe HMONITOR__* APDisplayItemsHandleForMonitorAtIndex(int index)
	{
		List<IntPtr> monitors = APDisplayItemsMonitors();
		// An index outside the current monitors gives null.
		return index >= 0 && index < monitors.Count ? (HMONITOR__*)monitors[index] : null;
	}

	internal static unsafe tagRECT APDisplayItemsRectForMonitorAtIndex(int index)
	{
		tagMONITORINFOEXA info = default;
		info.cbSize = (uint)sizeof(tagMONITORINFOEXA);
		HMONITOR__* monitor = APDisplayItemsHandleForMonitorAtIndex(index);
		if (monitor != null)
		{
			GetMonitorInfoA(monitor, &info);
		}
		// For a bad index, info stays zeroed and the rect is all zeros.
		return info.rcMonitor;
	}

	internal static unsafe void APDisplayItemsResolutionForMonitorAtIndex(int index, int* width, int* height)
	{
		tagRECT rect = APDisplayItemsRectForMonitorAtIndex(index);
		*width = rect.right - rect.left;
		*height = rect.bottom - rect.top;
	}

	private static long APDisplayItemsOverlap(tagRECT a, tagRECT b)
	{
		long width = Math.Min(a.right, b.right) - Math.Max(a.left, b.left);
		long height = Math.Min(a.bottom, b.bottom) - Math.Max(a.top, b.top);
		// The area where the rects meet. For example, (0,0,100,100) and (50,50,200,200) give 50 by
		// 50, which is 2500. Rects that only touch or lie apart give 0. The product is a long, so
		// large sides do not overflow.
		return width > 0 && height > 0 ? width * height : 0;
	}

	// The index of the monitor the rect overlaps most; the first monitor when it overlaps none.
	internal static int APDisplayItemsMonitorForRect(tagRECT rect)
	{
		int count = APDisplayItemsGlobalMonitorCount();
		int best = 0;
		long bestOverlap = 0;
		for (int i = 0; i < count; i++)
		{
			long overlap = APDisplayItemsOverlap(rect, APDisplayItemsRectForMonitorAtIndex(i));
			// Strictly greater, so ties keep the lower index and a rect with no overlap gives 0.
			if (overlap > bestOverlap)
			{
				best = i;
				bestOverlap = overlap;
			}
		}
		return best;
	}

	internal static unsafe int APDisplayItemsMonitorForHWND(HWND__* hwnd)
	{
		tagRECT rect;
		if (GetWindowRect(hwnd, &rect) == 0)
		{
			// If the window rect cannot be read, monitor 0 is used.
			return 0;
		}
		return APDisplayItemsMonitorForRect(rect);
	}

	// Monitors do not overlap, so the window is clipped when they cover less than its area.
	internal static unsafe bool APDisplayItemsHasClippedContentForWindow(HWND__* window)
	{
		tagRECT rect;
		if (GetWindowRect(window, &rect) == 0)
		{
			return false;
		}
		long covered = 0;
		int count = APDisplayItemsGlobalMonitorCount();
		for (int i = 0; i < count; i++)
		{
			covered += APDisplayItemsOverlap(rect, APDisplayItemsRectForMonitorAtIndex(i));
		}
		// The window's own area is its overlap with itself. For example, a 200 by 100 window half
		// off screen has 10000 covered, less than 20000, so it is clipped. An empty window is
		// never clipped.
		return covered < APDisplayItemsOverlap(rect, rect);
	}

	/// <summary>
	/// State read by the enumeration callback. It is set and read only under the lock on
	/// excludeWindows.
	/// </summary>
	private static readonly List<IntPtr> excludeWindows = new List<IntPtr>();
	private static uint excludeProcess, excludeSelectedProcess;
	private static bool excludeHostProcess;

	private static unsafe int APDisplayItemsAddExcludedWindow(HWND__* hwnd, int selectedApp)
	{
		uint processId;
		GetWindowThreadProcessId(hwnd, &processId);
		bool isHost = excludeHostProcess && processId == excludeProcess;
		// Any non-zero selectedApp means an application was chosen, so every window of another
		// process is excluded.
		bool isOther = selectedApp != 0 && processId != excludeSelectedProcess;
		if (isHost || isOther)
		{
			excludeWindows.Add((IntPtr)hwnd);
		}
		return 1;
	}

	// The windows capture leaves out: the host's own when asked, and with an application
	// selected, every window of another process. The list is malloc'd; the caller frees it.
	internal static unsafe void APDisplayItemsGetExcludeList(int* winCount, void** winList, HWND__* selectedApp, bool hideHostProcess)
	{
		lock (excludeWindows)
		{
			excludeWindows.Clear();
			excludeProcess = GetCurrentProcessId();
			excludeHostProcess = hideHostProcess;
			uint selectedProcess = 0;
			if (selectedApp != null)
			{
				GetWindowThreadProcessId(selectedApp, &selectedProcess);
			}
			excludeSelectedProcess = selectedProcess;
			// The selected window's handle goes to the callback as an int, where non-zero means an
			// application was selected.
			EnumWindows(&APDisplayItemsAddExcludedWindow, (int)selectedApp);
			HWND__** list = (HWND__**)malloc((uint)(excludeWindows.Count * sizeof(HWND__*)));
			for (int i = 0; i < excludeWindows.Count; i++)
			{
				list[i] = (HWND__*)excludeWindows[i];
			}
			*winCount = excludeWindows.Count;
			*winList = list;
		}
	}
}

// What the connection controller mirrors and how: the capture type and info chosen, the mirroring
// options, and the session that captures the source for a connected device, reporting its stats
// every second and the loss of a selected application's window.
using System;
using Zaltefen;

internal sealed partial class ConnectionControllerState
{
	public SQCaptureType CaptureType;
	/// <summary>
	/// A malloc'd _APVideoWindowsCaptureInfo owned by this state; it is freed when
	/// APConnectionControllerSetMirrorCaptureInfo replaces it.
	/// </summary>
	public IntPtr CaptureInfo;
	public bool ShowMouse;
	/// <summary>
	/// Handed to each new capture and forwarded to a running one.
	/// </summary>
	public float DesiredFPS = 30f;
	public bool Force720p;
	public int PRD;
	public bool DeferStatsPersistance;
	public string ResourcePath;
	public bool IsNetworkReachable = true;
	public bool AudioOnly;
	public bool StretchAppsToFillScreen;
	/// <summary>
	/// The retained device while mirroring, zero otherwise; together with AudioOnly it decides
	/// whether a capture exists.
	/// </summary>
	public IntPtr MirroringDevice;
	public IntPtr Capture;
	public IntPtr StatsTimer;
	/// <summary>
	/// Set once a lost window has been reported, so lostContent fires at most once per mirroring
	/// start or source change.
	/// </summary>
	public bool LostContentReported;
}

internal partial class Module1
{
	internal static unsafe SQCaptureType APConnectionControllerGetCaptureType(__APConnectionController* controller)
	{
		return APConnectionControllerGetState(controller).CaptureType;
	}

	internal static unsafe void APConnectionControllerSetCaptureType(__APConnectionController* controller, SQCaptureType type)
	{
		APConnectionControllerGetState(controller).CaptureType = type;
	}

	// Takes the info over, freeing the one before; the info carries the cursor flag.
	internal static unsafe void APConnectionControllerSetMirrorCaptureInfo(__APConnectionController* controller, _APVideoWindowsCaptureInfo* info)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		lock (state)
		{
			// The previous info is freed before the new pointer is stored; passing null clears
			// ShowMouse.
			free((void*)state.CaptureInfo);
			state.CaptureInfo = (IntPtr)info;
			state.ShowMouse = info != null && info->showCursor != 0;
		}
	}

	internal static unsafe bool APConnectionControllerGetShowMouse(__APConnectionController* controller)
	{
		return APConnectionControllerGetState(controller).ShowMouse;
	}

	internal static unsafe void APConnectionControllerSetShowMouse(__APConnectionController* controller, bool showMouse)
	{
		APConnectionControllerGetState(controller).ShowMouse = showMouse;
	}

	internal static unsafe int APConnectionControllerGetIsAudioOnly(__APConnectionController* controller)
	{
		return APConnectionControllerGetState(controller).AudioOnly ? 1 : 0;
	}

	internal static unsafe void APConnectionControllerSetAudioOnly(__APConnectionController* controller, byte isAudioOnly)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		// Under the lock, toggling audio-only creates or destroys the capture right away while
		// mirroring.
		lock (state)
		{
			state.AudioOnly = isAudioOnly != 0;
			APConnectionControllerUpdateVideoCapture(controller, state);
		}
	}

	internal static unsafe bool APConnectionControllerGetStretchAppsToFillScreen(__APConnectionController* controller)
	{
		return APConnectionControllerGetState(controller).StretchAppsToFillScreen;
	}

	internal static unsafe void APConnectionControllerSetDeferStatsPersistance(__APConnectionController* controller, bool defer)
	{
		APConnectionControllerGetState(controller).DeferStatsPersistance = defer;
	}

	internal static unsafe void APConnectionControllerSetDesiredFPS(__APConnectionController* controller, float fps)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		lock (state)
		{
			state.DesiredFPS = fps;
			// Without a running capture, only the stored value changes, and the next capture
			// created picks it up.
			if (state.Capture != IntPtr.Zero)
			{
				APVideoWindowsCaptureSetFPS((_APVideoWindowsCapture*)state.Capture, fps);
			}
		}
	}

	internal static unsafe void APConnectionControllerSetForce720p(__APConnectionController* controller, byte force)
	{
		APConnectionControllerGetState(controller).Force720p = force != 0;
	}

	internal static unsafe void APConnectionControllerSetPRD(__APConnectionController* controller, int prd)
	{
		APConnectionControllerGetState(controller).PRD = prd;
	}

	internal static unsafe void APConnectionControllerSetResourcePath(__APConnectionController* controller, sbyte* path)
	{
		APConnectionControllerGetState(controller).ResourcePath = new string(path);
	}

	// The network back after it was lost: the receivers are browsed anew.
	internal static unsafe void APConnectionControllerSetIsNetworkReachable(__APConnectionController* controller, bool reachable)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		// Only a change from unreachable to reachable restarts the service. It does so without
		// restartBrowse, so the browse keeps running while the list is refreshed and the remote
		// listener is advertised again.
		bool wasReachable = state.IsNetworkReachable;
		state.IsNetworkReachable = reachable;
		if (reachable && !wasReachable)
		{
			APConnectionControllerRestartMDNSService(controller, false);
		}
	}

	// Mirroring to a connected device: video capture of the chosen source unless audio-only,
	// and the stats every second until it stops.
	internal static unsafe void APConnectionControllerStartMirroring(__APConnectionController* controller, __APDevice* device)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		lock (state)
		{
			// Starting again with a device already held swaps the retained device: the old one is
			// released and the new one retained.
			if (state.MirroringDevice != IntPtr.Zero)
			{
				APDeviceRelease((__APDevice*)state.MirroringDevice);
			}
			state.MirroringDevice = (IntPtr)APDeviceRetain(device);
			state.LostContentReported = false;
			APConnectionControllerUpdateVideoCapture(controller, state);
			// The timer is created once; repeated starts keep the existing one ticking every
			// second.
			if (state.StatsTimer == IntPtr.Zero)
			{
				state.StatsTimer = (IntPtr)SQTimerCreate(1.0, &APConnectionControllerStatsTimerFired, controller);
			}
		}
		// The first stats report goes out at once rather than a second later; ReportMirroring
		// takes the lock itself.
		APConnectionControllerReportMirroring(controller);
	}

	internal static unsafe void APConnectionControllerStopMirroring(__APConnectionController* controller)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		lock (state)
		{
			if (state.StatsTimer != IntPtr.Zero)
			{
				// The one-second reports stop before the device reference is dropped.
				SQTimerDestroy((_SQTimer*)state.StatsTimer);
				state.StatsTimer = IntPtr.Zero;
			}
			APDeviceRelease((__APDevice*)state.MirroringDevice);
			state.MirroringDevice = IntPtr.Zero;
			// With the device cleared, the capture is destroyed.
			APConnectionControllerUpdateVideoCapture(controller, state);
		}
	}

	// Hands a newly chosen source to a running session.
	internal static unsafe void APConnectionControllerUpdateSelectedSource(__APConnectionController* controller, _APVideoWindowsCaptureInfo* info)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		lock (state)
		{
			// When not mirroring, the call does nothing.
			if (state.MirroringDevice == IntPtr.Zero)
			{
				return;
			}
			// Cleared so that loss of the new source's window is reported anew.
			state.LostContentReported = false;
			if (state.Capture != IntPtr.Zero)
			{
				// The new info goes only to a running capture; CaptureInfo in the state is not
				// replaced.
				APVideoWindowsCaptureSetCaptureInfo((_APVideoWindowsCapture*)state.Capture, info);
			}
		}
		APConnectionControllerReportMirroring(controller);
	}

	// A capture exists while mirroring video; with no source chosen it is the first display.
	private static unsafe void APConnectionControllerUpdateVideoCapture(__APConnectionController* controller, ConnectionControllerState state)
	{
		// A capture is wanted only with a device and without audio-only. For example, a device
		// with AudioOnly set means no capture, and any existing capture is destroyed.
		bool wanted = state.MirroringDevice != IntPtr.Zero && !state.AudioOnly;
		if (wanted && state.Capture == IntPtr.Zero)
		{
			if (state.CaptureInfo == IntPtr.Zero)
			{
				// The zeroed info is kept in the state, so its displayIndex is 0 and later
				// captures reuse it.
				_APVideoWindowsCaptureInfo* info = (_APVideoWindowsCaptureInfo*)malloc((uint)sizeof(_APVideoWindowsCaptureInfo));
				*info = default;
				state.CaptureInfo = (IntPtr)info;
			}
			state.Capture = (IntPtr)APVideoWindowsCaptureCreate((_APVideoWindowsCaptureInfo*)state.CaptureInfo, state.DesiredFPS);
		}
		else if (!wanted && state.Capture != IntPtr.Zero)
		{
			APVideoWindowsCaptureDestroy((_APVideoWindowsCapture*)state.Capture);
			state.Capture = IntPtr.Zero;
		}
	}

	private static unsafe void APConnectionControllerStatsTimerFired(_SQTimer* timer, void* context)
	{
		// The timer's context is the controller, set when APConnectionControllerStartMirroring
		// created the timer.
		APConnectionControllerReportMirroring((__APConnectionController*)context);
	}

	// The source's name and size (capped at 1280x720 when forced) as the capture sees it.
	private static unsafe string APConnectionControllerDescribeSource(_APVideoWindowsCaptureInfo* info, bool force720p, out bool lost)
	{
		lost = false;
		string source;
		tagRECT rect = default;
		switch (info->captureType)
		{
			case SQCaptureType.SQCaptureRect:
				source = "rect";
				rect = info->rect;
				break;
			case SQCaptureType.SQCaptureWindow:
			case SQCaptureType.SQCaptureApp:
				sbyte* title = stackalloc sbyte[260];
				GetWindowTextA(info->hwnd, title, 260);
				source = "application " + new string(title);
				// GetWindowRect fails once the window is gone, and that failure is what marks the
				// content as lost.
				lost = GetWindowRect(info->hwnd, &rect) == 0;
				break;
			default:
				// displayIndex is zero-based but shown one-based, so index 0 reads "display 1".
				source = (info->captureType == SQCaptureType.SQCaptureExtendedDisplay ? "extended display " : "display ") + (info->displayIndex + 1);
				rect = APDisplayItemsRectForMonitorAtIndex(info->displayIndex);
				break;
		}
		double width = rect.right - rect.left, height = rect.bottom - rect.top;
		// Scales down to fit inside 1280x720 and keeps the aspect ratio. For 1920x1080 the scale
		// is min(0.667, 0.667), giving 1280x720. For 2560x1080 it is min(0.5, 0.667) = 0.5, giving
		// 1280x540. Smaller sources keep their size.
		if (force720p && (width > 1280 || height > 720))
		{
			double scale = Math.Min(1280 / width, 720 / height);
			width = Math.Round(width * scale);
			height = Math.Round(height * scale);
		}
		return "source: " + source + ", size: " + width + "x" + height;
	}

	private static unsafe void APConnectionControllerReportMirroring(__APConnectionController* controller)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		string stats;
		bool lost = false;
		lock (state)
		{
			// A tick arriving after mirroring stopped reports nothing.
			if (state.MirroringDevice == IntPtr.Zero)
			{
				return;
			}
			__APDevice* device = (__APDevice*)state.MirroringDevice;
			string video = "source: audio only";
			if (state.Capture != IntPtr.Zero)
			{
				// The capture handle is read as its state struct to get the info it is actually
				// using and its fps.
				APVideoWindowsCaptureState* capture = (APVideoWindowsCaptureState*)state.Capture;
				video = APConnectionControllerDescribeSource(&capture->info, state.Force720p, out lost) + ", fps: " + capture->fps;
				// Loss counts only the first time; the flag then stays set until the next start or
				// source change.
				lost = lost && !state.LostContentReported;
				state.LostContentReported |= lost;
			}
			stats = video + ", device: " + (device->name == null ? "" : CLRConverters.SQStringToCLRString(device->name));
		}
		// Both callbacks run after the lock is released, using values gathered under it.
		if (lost && controller->callbacks.lostContent != null)
		{
			// The message lives in unmanaged memory that is freed as soon as the callback returns.
			IntPtr message = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi("The selected application's window is gone.");
			((delegate*<__APConnectionController*, sbyte*, void*, void>)controller->callbacks.lostContent)(controller, (sbyte*)message, controller->context);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(message);
		}
		if (controller->callbacks.hasStats != null)
		{
			_SQString* text = CLRConverters.CLRStringToSQString(stats);
			((delegate*<__APConnectionController*, _SQString*, void*, void>)controller->callbacks.hasStats)(controller, text, controller->context);
			// The stats string is released after the callback, so the callback must retain or copy
			// it to keep it.
			SQObjectRelease(text);
		}
	}
}

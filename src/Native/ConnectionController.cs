// The connection controller: the callbacks it reports through, the receivers its enumerate
// finds, and the managed state of its other components (ConnectionControllerState).
using System;
using System.Runtime.InteropServices;

// The callbacks, as function pointers of the signatures noted (held untyped: a function-pointer
// field whose signature names its own struct is more than the 32-bit Mono's type loader takes).
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct APConnectionControllerCallbacks
{
	public void* didUpdateDeviceList; // delegate*<__APConnectionController*, void*, void>
	public void* displayError; // delegate*<__APConnectionController*, _SQString*, APConnectionControllerErrorType, __APDevice*, void*, void>
	public void* didConnect; // delegate*<__APConnectionController*, __APDevice*, void*, void>
	public void* didDisconnect; // delegate*<__APConnectionController*, __APDevice*, APConnectionControllerErrorType, void*, void>
	public void* saveRecentDevices; // delegate*<__APConnectionController*, _SQList*, void*, void>
	public void* wantsPassword; // delegate*<__APConnectionController*, __APDevice*, void*, void>
	public void* statusUpdate; // delegate*<__APConnectionController*, byte, byte, byte, double, double, _SQPixelBuffer*, _APOMediaPlayState, void*, void>
	public void* hasStats; // delegate*<__APConnectionController*, _SQString*, void*, void>
	public void* lostContent; // delegate*<__APConnectionController*, sbyte*, void*, void>
	public void* remoteAuthorization; // delegate*<__APConnectionController*, _SQString*, int, void*, void>
	public void* remoteDidConnect; // delegate*<__APConnectionController*, _SQString*, int, void*, void>
	public void* remoteDidDisconnect; // delegate*<__APConnectionController*, int, void*, void>
}


[StructLayout(LayoutKind.Sequential)]
internal unsafe struct __APConnectionController
{
	public APConnectionControllerCallbacks callbacks;
	public void* context;
	public _SQMDNSEnumerate* enumerate;
	public IntPtr state;
}

internal sealed partial class ConnectionControllerState
{
}

internal partial class Module1
{
	internal static unsafe __APConnectionController* APConnectionControllerCreate(APConnectionControllerCallbacks* callbacks, void* context)
	{
		__APConnectionController* controller = (__APConnectionController*)malloc((uint)sizeof(__APConnectionController));
		controller->callbacks = *callbacks;
		controller->context = context;
		controller->state = GCHandle.ToIntPtr(GCHandle.Alloc(new ConnectionControllerState()));
		controller->enumerate = SQMDNSEnumerateCreate(&APConnectionControllerDeviceListChanged, controller);
		SQMDNSEnumerateStart(controller->enumerate);
		return controller;
	}

	internal static unsafe ConnectionControllerState APConnectionControllerGetState(__APConnectionController* controller)
	{
		return (ConnectionControllerState)GCHandle.FromIntPtr(controller->state).Target;
	}

	private static unsafe void APConnectionControllerDeviceListChanged(_SQMDNSEnumerate* enumerate, void* context)
	{
		__APConnectionController* controller = (__APConnectionController*)context;
		if (controller->callbacks.didUpdateDeviceList != null)
		{
			((delegate*<__APConnectionController*, void*, void>)controller->callbacks.didUpdateDeviceList)(controller, controller->context);
		}
	}

	internal static unsafe _SQList* APConnectionControllerGetDevices(__APConnectionController* controller)
	{
		return controller->enumerate->devices;
	}

	internal static unsafe void APConnectionControllerRefreshMDNS(__APConnectionController* controller)
	{
		SQMDNSEnumerateResetListFlag(controller->enumerate);
		SQMDNSEnumerateBrowse(controller->enumerate);
	}

	// Reports the list anew (from an empty one when restartBrowse asks to browse anew), and
	// advertises the remote listener again.
	internal static unsafe void APConnectionControllerRestartMDNSService(__APConnectionController* controller, bool restartBrowse)
	{
		if (restartBrowse)
		{
			SQMDNSEnumerateStop(controller->enumerate);
			SQMDNSEnumerateStart(controller->enumerate);
		}
		APConnectionControllerRefreshMDNS(controller);
		APConnectionControllerAdvertiseRemote(controller);
	}

	internal static unsafe void APConnectionControllerSetIsDeviceListVisible(__APConnectionController* controller, bool isVisible)
	{
		SQMDNSEnumerateSetIsListVisible(controller->enumerate, isVisible);
		if (isVisible)
		{
			SQMDNSEnumerateBrowse(controller->enumerate);
		}
	}
}

// Members whose issues have not landed yet: each names its group.
using System;

internal partial class Module1
{
	private static Exception Pending(string group) => new NotImplementedException(group);

	// discovery

	// capture
	internal static unsafe SQCaptureType APConnectionControllerGetCaptureType(__APConnectionController* controller) => throw Pending("capture");
	internal static unsafe int APConnectionControllerGetIsAudioOnly(__APConnectionController* controller) => throw Pending("capture");
	internal static unsafe bool APConnectionControllerGetShowMouse(__APConnectionController* controller) => throw Pending("capture");
	internal static unsafe bool APConnectionControllerGetStretchAppsToFillScreen(__APConnectionController* controller) => throw Pending("capture");
	internal static unsafe void APConnectionControllerSetCaptureType(__APConnectionController* controller, SQCaptureType type) => throw Pending("capture");
	internal static unsafe void APConnectionControllerSetMirrorCaptureInfo(__APConnectionController* controller, _APVideoWindowsCaptureInfo* info) => throw Pending("capture");
	internal static unsafe void APConnectionControllerSetAudioOnly(__APConnectionController* controller, byte isAudioOnly) => throw Pending("capture");
	internal static unsafe void APConnectionControllerSetDeferStatsPersistance(__APConnectionController* controller, bool defer) => throw Pending("capture");
	internal static unsafe void APConnectionControllerSetDesiredFPS(__APConnectionController* controller, float fps) => throw Pending("capture");
	internal static unsafe void APConnectionControllerSetForce720p(__APConnectionController* controller, byte force) => throw Pending("capture");
	internal static unsafe void APConnectionControllerSetPRD(__APConnectionController* controller, int prd) => throw Pending("capture");
	internal static unsafe void APConnectionControllerSetResourcePath(__APConnectionController* controller, sbyte* path) => throw Pending("capture");
	internal static unsafe void APConnectionControllerSetShowMouse(__APConnectionController* controller, bool showMouse) => throw Pending("capture");
	internal static unsafe void APConnectionControllerSetIsNetworkReachable(__APConnectionController* controller, bool reachable) => throw Pending("capture");
	internal static void APDisplayItemsSetExtendedDisplayRunning(bool running) => throw Pending("capture");
	internal static bool APDisplayItemsIsExtendedDisplayRunning() => throw Pending("capture");
	internal static void APDisplayItemsUpdateDisplays() => throw Pending("capture");
	internal static int APDisplayItemsGlobalMonitorCount() => throw Pending("capture");
	internal static unsafe int APDisplayItemsMonitorForHWND(HWND__* hwnd) => throw Pending("capture");
	internal static int APDisplayItemsMonitorForRect(tagRECT rect) => throw Pending("capture");
	internal static unsafe HMONITOR__* APDisplayItemsHandleForMonitorAtIndex(int index) => throw Pending("capture");
	internal static unsafe bool APDisplayItemsHasClippedContentForWindow(HWND__* window) => throw Pending("capture");
	internal static tagRECT APDisplayItemsRectForMonitorAtIndex(int index) => throw Pending("capture");
	internal static unsafe void APDisplayItemsResolutionForMonitorAtIndex(int index, int* width, int* height) => throw Pending("capture");
	internal static unsafe void APDisplayItemsGetExcludeList(int* winCount, void** winList, HWND__* selectedApp, bool hideHostProcess) => throw Pending("capture");

	// services
}

namespace AirParrotNative
{
	public partial class AirParrotNative
	{
		private unsafe void UpdateControllerWithSelectedSource(_APVideoWindowsCaptureInfo* info) => throw new NotImplementedException("capture");
		private bool UpdateNetworkData() => throw new NotImplementedException("capture");
	}
}

namespace Zaltefen
{
	public sealed partial class APApplication
	{
		public unsafe APApplication(Zaltefen.Native.APApplication* application, APApplication parent) => throw new NotImplementedException("capture");
	}

}

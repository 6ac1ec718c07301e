/*
 * Tests for monitor enumeration and for choosing what gets mirrored. Monitor layouts come from the
 * ZALTEFEN_MONITORS environment variable and windows are registered with StandInWindows. The
 * display tests read APDisplayItems directly. The mirroring tests start a controller through
 * RecordingCallback, connect it to a StandInReceiver and wait for "stats" events that describe the
 * active capture source.
 */
using System;
using System.Linq;
using Xunit;
using Zaltefen;
using Zaltefen.Stubs;

public class CaptureTests : IsolatedTest
{
	private static tagRECT Rect(int left, int top, int right, int bottom) => new tagRECT { left = left, top = top, right = right, bottom = bottom };

	/// <summary>
	/// Sets two side-by-side monitors, each given as left,top,right,bottom and separated by a
	/// semicolon. The second spans 1920..3200 by 0..1024, so it is 1280x1024. The extended display
	/// is switched off so neither monitor is flagged as one.
	/// </summary>
	private static void TwoMonitors()
	{
		Environment.SetEnvironmentVariable("ZALTEFEN_MONITORS", "0,0,1920,1080;1920,0,3200,1024");
		APDisplayItems.SetExtendedDisplayRunning(false);
	}

	[Fact]
	public void DisplaysListTheMonitorsFromTheSetting()
	{
		TwoMonitors();
		var displays = APDisplayItems.GetDisplays();
		Assert.Equal(new[] { "\\\\.\\DISPLAY1", "\\\\.\\DISPLAY2" }, displays.Select(d => d.Name));
		Assert.Equal(new[] { 1920, 1280 }, displays.Select(d => d.ResolutionWidth));
		Assert.Equal(1024, displays[1].ResolutionHeight);
		Assert.Equal(2, APDisplayItems.GlobalMonitorCount());
		Assert.Equal(1920, APDisplayItems.RectForMonitorAtIndex(1).left);
		// Clearing the variable and calling UpdateDisplays makes the list fall back to a single
		// monitor, whose height the test expects to be 1080.
		Environment.SetEnvironmentVariable("ZALTEFEN_MONITORS", null);
		APDisplayItems.UpdateDisplays();
		Assert.Equal(1080, Assert.Single(APDisplayItems.GetDisplays()).ResolutionHeight);
	}

	/// <summary>
	/// Connects the controller to a new StandInReceiver of this name and waits for the connect
	/// event; the caller disposes the returned receiver. Single throws if discovery lists no device
	/// or several devices with that name.
	/// </summary>
	private static StandInReceiver Mirror(AirParrotNative.AirParrotNative native, RecordingCallback callback, string deviceName)
	{
		StandInReceiver receiver = new StandInReceiver(deviceName, 0, "CC:00:00:00:00:01");
		native.RefreshMDNS();
		native.ConnectToDevice(native.GetAirPlayDeviceList().Single(d => d.Name == deviceName));
		Assert.True(callback.WaitFor("connect " + deviceName));
		return receiver;
	}

	[Fact]
	public unsafe void ChosenSourceIsReadBackAndMirroredUntilItsWindowIsGone()
	{
		TwoMonitors();
		AirParrotNative.AirParrotNative native = RecordingCallback.Start(out RecordingCallback callback);
		native.SetSelectedDisplay(1, true);
		Assert.Equal((AirParrotNative.SQWCaptureType.SQWCaptureDisplay, 1, true), (native.GetCaptureType(), native.GetSelectedDisplay(), native.GetShowMouseCursor()));
		native.SetMirroringRect(10, 10, 650, 490);
		native.SetShowMouseCursor(false);
		native.SetMirroringRect(10, 10, 650, 490);
		Assert.True(native.IsUsingMirroringRect());
		Assert.False(native.GetShowMouseCursor());
		using StandInReceiver receiver = Mirror(native, callback, "Den");
		// The 640x480 size comes from the rect 10,10 to 650,490 (650 − 10 by 490 − 10).
		Assert.True(callback.WaitFor("stats source: rect, size: 640x480, fps: 30, device: Den"));
		IntPtr window = StandInWindows.Add(Rect(0, 0, 800, 600), 42, "editor.exe", "Notes");
		// Selecting a window switches the capture type to application with the cursor flag given
		// here. The stats size is the window's 800x600.
		native.SetSelectedApplication((int)window, false);
		Assert.Equal((AirParrotNative.SQWCaptureType.SQWCaptureApp, (int)window, false), (native.GetCaptureType(), native.GetSelectedApplication(), native.GetShowMouseCursor()));
		Assert.True(callback.WaitFor("stats source: application Notes, size: 800x600, fps: 30, device: Den"));
		StandInWindows.Remove(window);
		Assert.True(callback.WaitFor("lost The selected application's window is gone."));
		native.DisconnectFromAllDevices();
	}

	[Fact]
	public unsafe void OptionsShapeTheMirroringSession()
	{
		TwoMonitors();
		AirParrotNative.AirParrotNative native = RecordingCallback.Start(out RecordingCallback callback);
		native.SetForce720p(true);
		native.SetDesiredFPS(24);
		native.SetSelectedDisplay(0, false);
		using StandInReceiver receiver = Mirror(native, callback, "Den");
		// Force720p fixes the size at 1280x720 and the requested 24 fps appears in the stats;
		// display index 0 is reported as "display 1".
		Assert.True(callback.WaitFor("stats source: display 1, size: 1280x720, fps: 24, device: Den"));
		native.SetAudioOnly(true);
		Assert.True(native.GetIsAudioOnly());
		Assert.True(callback.WaitFor("stats source: audio only, device: Den"));
		Assert.False(native.GetStretchAppsToFillScreen());
		native.DisconnectFromAllDevices();
	}

	[Fact]
	public void RemoteBroadcastRestartsOnlyWhenTheAddressChanged()
	{
		AirParrotNative.AirParrotNative native = RecordingCallback.Start(out RecordingCallback callback);
		// A "list" event marks a broadcast restart, which should happen only when
		// ZALTEFEN_IP_ADDRESS differs from the last address. The repeat call with the same address
		// must report none.
		Environment.SetEnvironmentVariable("ZALTEFEN_IP_ADDRESS", "127.0.0.2");
		native.RefreshRemoteBroadcast();
		Assert.True(callback.WaitFor("list"));
		callback.Clear();
		native.RefreshRemoteBroadcast();
		Assert.DoesNotContain("list", callback.Events);
		Environment.SetEnvironmentVariable("ZALTEFEN_IP_ADDRESS", "127.0.0.3");
		native.RefreshRemoteBroadcast();
		Assert.True(callback.WaitFor("list"));
		Environment.SetEnvironmentVariable("ZALTEFEN_IP_ADDRESS", null);
	}

	[Fact]
	public unsafe void ApplicationWrapsItsWindowsAsChildren()
	{
		IntPtr main = StandInWindows.Add(Rect(0, 0, 800, 600), 42, "editor.exe", "Notes - Editor");
		IntPtr tool = StandInWindows.Add(Rect(0, 0, 200, 600), 42, "editor.exe", "Tools");
		Zaltefen.Native.APApplication* native = Module1.APApplicationCreate((HWND__*)main);
		Module1.APApplicationAddChild(native, Module1.APApplicationCreate((HWND__*)tool));
		using (APApplication application = new APApplication(native))
		{
			// The reference returned by APApplicationCreate is released right after wrapping, and
			// the assertions below still read the application through the wrapper.
			Module1.APApplicationRelease(native);
			Assert.Equal((42, "editor.exe", "Notes - Editor", main), (application.ProcessID, application.Name, application.WindowName, (IntPtr)application.HwndPointer));
			APApplication child = Assert.Single(application.Children);
			Assert.Equal("Tools", child.WindowName);
			Assert.Same(application, child.Parent);
		}
		StandInWindows.Remove(main);
		StandInWindows.Remove(tool);
	}

	[Fact]
	public void RectAcrossTwoMonitorsBelongsToTheOneItOverlapsMost()
	{
		TwoMonitors();
		// The larger overlap decides. For 1800..2400, monitor 0 covers 120 pixels and monitor 1
		// covers 480, so the answer is 1. For 1500..2000 the split is 420 against 80, so the
		// answer is 0.
		Assert.Equal(1, APDisplayItems.MonitorForRect(Rect(1800, 100, 2400, 600)));
		Assert.Equal(0, APDisplayItems.MonitorForRect(Rect(1500, 100, 2000, 600)));
	}

	[Fact]
	public unsafe void WindowPartlyOffEveryMonitorHasClippedContent()
	{
		TwoMonitors();
		IntPtr below = StandInWindows.Add(Rect(2000, 900, 2600, 1200), 77, "viewer.exe", "Viewer");
		IntPtr across = StandInWindows.Add(Rect(1000, 100, 2400, 600), 77, "viewer.exe", "Viewer");
		// "below" reaches down to 1200 while monitor 1 ends at 1024, so part of it lies on no
		// monitor. "across" stays within both monitors' heights and is fully covered.
		Assert.True(APDisplayItems.HasClippedContentForWindow((HWND__*)below));
		Assert.False(APDisplayItems.HasClippedContentForWindow((HWND__*)across));
		Assert.Equal(1, APDisplayItems.MonitorForHWND((HWND__*)below));
		StandInWindows.Remove(below);
		StandInWindows.Remove(across);
	}

	[Fact]
	public unsafe void DisplayIndexPastTheEndHasNoMonitor()
	{
		TwoMonitors();
		// Both outputs start at -1, so a sum of 0 shows the out-of-range index overwrote them;
		// untouched values would sum to -2.
		int width = -1, height = -1;
		APDisplayItems.ResolutionForMonitorAtIndex(2, &width, &height);
		Assert.Equal(0, width + height);
		Assert.True(APDisplayItems.HandleForMonitorAtIndex(2) == null);
	}

	[Fact]
	public void ExtendedDisplayIsTheLastMonitorWhileItRuns()
	{
		TwoMonitors();
		// While the extended display runs, the last monitor is flagged as it, and selecting that
		// index gives SQWCaptureExtDisplay. Turning it off clears the flag.
		APDisplayItems.SetExtendedDisplayRunning(true);
		Assert.True(APDisplayItems.IsExtendedDisplayRunning());
		Assert.Equal(new[] { false, true }, APDisplayItems.GetDisplays().Select(d => d.IsExtendedDisplay));
		AirParrotNative.AirParrotNative native = RecordingCallback.Start(out RecordingCallback callback);
		native.SetSelectedDisplay(1, false);
		Assert.Equal(AirParrotNative.SQWCaptureType.SQWCaptureExtDisplay, native.GetCaptureType());
		APDisplayItems.SetExtendedDisplayRunning(false);
		Assert.False(APDisplayItems.GetDisplays()[1].IsExtendedDisplay);
	}
}

// The caller's side: print every callback, find the receivers, connect to the first, show this
// machine's quick-connect code, mirror the first display and disconnect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using AirParrotNative;
using Zaltefen;
using Zaltefen.Stubs;

/// <summary>
/// Logs every interface event to the console. Only the connect event also changes state, by
/// signalling Connected.
/// </summary>
class PrintingCallback : IAirParrotNativeCallback
{
    /// <summary>
    /// This is a manual-reset event, so once APNativeDidConnectCallback sets it, it stays signalled
    /// and a wait that starts afterwards still returns at once.
    /// </summary>
    public readonly ManualResetEvent Connected = new ManualResetEvent(false);

    public void APNativeDidUpdateAvailableDeviceListCallback() => Console.WriteLine("callback: device list updated");
    public void APNativeDidConnectCallback(SQMDNSService device) { Console.WriteLine("callback: connected to " + device.Name); Connected.Set(); }
    public void APNativeDidDisconnectCallback(SQMDNSService device) => Console.WriteLine("callback: disconnected from " + device.Name);
    public void APNativeWantsPasswordCallback(SQMDNSService device) => Console.WriteLine("callback: " + device.Name + " wants a password");
    public void APNativeDisplayErrorCallback(string message, APNativeControllerErrorType type, SQMDNSService device) => Console.WriteLine("callback: error " + type + ": " + message);
    public void APNativeSaveRecentDevicesCallback(List<SQMDNSService> recentDevices) => Console.WriteLine("callback: " + recentDevices.Count + " recent devices to save");
    public void APNativeDidUpdateStatusCallback(bool hasPlayPauseStatus, bool playing, bool hasMediaDurationAndPosition, double mediaDuration, double mediaPosition, APMediaPlayState mediaState) => Console.WriteLine("callback: media " + mediaState + " at " + mediaPosition + "/" + mediaDuration);
    public void APNativeHasStatsCallback(string stats) => Console.WriteLine("callback: stats " + stats);
    public void APNativeLostContentCallback(string message) => Console.WriteLine("callback: lost content: " + message);
    public void APNativeRemoteAuthorization(string remoteName, int remoteId) => Console.WriteLine("callback: remote " + remoteName + " asks to pair");
    public void APNativeRemoteDidConnect(string remoteName, int remoteId) => Console.WriteLine("callback: remote " + remoteName + " connected");
    public void APNativeRemoteDidDisconnect(int remoteId) => Console.WriteLine("callback: remote " + remoteId + " disconnected");
    public void APNativeDisplayAd(string imageURL, int imageHeight, int imageWidth, string actionURL, string title) => Console.WriteLine("callback: ad " + title);
    public void APNativeAudioZaltefenVADDeviceAddedCallback() => Console.WriteLine("callback: virtual audio device added");
    public void APNativeAudioZaltefenVADDeviceRemovedCallback() => Console.WriteLine("callback: virtual audio device removed");
    public void APNativeInvalidateTrial() => Console.WriteLine("callback: trial over");
    public void APNativeLicenseClearErrorMessage() => Console.WriteLine("callback: licence message cleared");
    public void APNativeLicenseForWrongOS() => Console.WriteLine("callback: licence for another OS");
    public void APNativeLicenseForWrongProduct() => Console.WriteLine("callback: licence for another product");
    public void APNativeLicenseForWrongVersion() => Console.WriteLine("callback: licence for another version");
}

static class Program
{
    /// <summary>
    /// Exit code 0 means the whole run finished, and 1 means no connect callback arrived in time.
    /// </summary>
    static int Main()
    {
        // A folder of its own for the receivers advertised on this machine, so the example sees
        // just the one it starts.
        Environment.SetEnvironmentVariable("ZALTEFEN_DNSSD_DIR", Path.Combine(Path.GetTempPath(), "zaltefen-example-" + Guid.NewGuid().ToString("N")));
        // The using block disposes the receiver on every exit, including the early return when the
        // connection times out.
        using (StandInReceiver receiver = new StandInReceiver("Example Receiver", 0, "EE:00:00:00:00:01"))
        {
            PrintingCallback callback = new PrintingCallback();
            AirParrotNative.AirParrotNative native = new AirParrotNative.AirParrotNative();
            // The callback is set before discovery and connecting, so it is already in place when
            // those calls raise events.
            native.SetNativeCallback(callback);
            // Discovery runs before the list is read, so the list reflects the receiver started
            // above.
            native.RefreshMDNS();
            List<SQMDNSService> devices = native.GetAirPlayDeviceList();
            foreach (SQMDNSService device in devices)
            {
                Console.WriteLine("receiver: " + device.Name + " at " + device.IPAddress + ":" + device.MirroringPort);
            }
            // Indexing assumes at least one receiver was found. The outcome of the connect is
            // awaited through the callback below.
            native.ConnectToDevice(devices[0]);
            // Waits at most 5000 ms for Connected. On a timeout the program prints a message and
            // returns exit code 1; on success it continues and ends with 0.
            if (!callback.Connected.WaitOne(5000))
            {
                Console.WriteLine("could not connect");
                return 1;
            }
            // When GetQuickConnectCode returns null, the placeholder text is printed instead.
            Console.WriteLine("quick-connect code: " + (native.GetQuickConnectCode() ?? "(no address)"));
            // Selects display 0 before GetSelectedDisplay reads the selection back for the
            // printout.
            native.SetSelectedDisplay(0, true);
            Console.WriteLine("mirroring display " + native.GetSelectedDisplay() + ": " + APDisplayItems.GetDisplays()[0].Name);
            // Disconnects from the same device before the using block disposes the receiver.
            native.DisconnectFromDevice(devices[0]);
        }
        return 0;
    }
}

/*
 * Shared test plumbing: a static constructor points every test class at one fresh DNS-SD folder
 * per run, and a callback sink turns each native callback into a short text line. Tests build the
 * controller through Start, act on it, then block in WaitFor until the expected line arrives or
 * the timeout throws. Events gives a snapshot for exact sequence checks, and Clear resets the
 * lines between phases. All access to the recorded lines goes through one lock, which Add pulses
 * so that waiters wake.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using AirParrotNative;
using Zaltefen;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Every test class advertises and browses in a DNS-SD folder of this test run's own.
public abstract class IsolatedTest
{
    /// <summary>
    /// Runs once per test process, before the first test instance is built, so every test class
    /// shares the same new folder. Parallel runs are turned off because this constructor and the
    /// tests change process-wide environment variables.
    /// </summary>
    static IsolatedTest()
    {
        Environment.SetEnvironmentVariable("ZALTEFEN_DNSSD_DIR", Path.Combine(Path.GetTempPath(), "zaltefen-tests-" + Guid.NewGuid().ToString("N")));
    }
}

// Records every callback as a line, for the tests to wait on.
public sealed class RecordingCallback : IAirParrotNativeCallback
{
    private readonly List<string> events = new List<string>();

    public static AirParrotNative.AirParrotNative Start(out RecordingCallback callback)
    {
        callback = new RecordingCallback();
        AirParrotNative.AirParrotNative native = new AirParrotNative.AirParrotNative();
        native.SetNativeCallback(callback);
        return native;
    }

    /// <summary>
    /// Returns a copy taken under the lock, so callers can compare or enumerate it while callbacks
    /// keep arriving.
    /// </summary>
    public List<string> Events { get { lock (events) { return new List<string>(events); } } }

    public bool WaitFor(string line, int milliseconds = 5000)
    {
        lock (events)
        {
            // The deadline is fixed once and the remaining time is recomputed on each pass, so
            // wakeups for unrelated lines never stretch the total wait. Monitor.Wait releases the
            // lock while sleeping. The line may match an event recorded before the call, so tests
            // call Clear before waiting for a repeat. On timeout this throws rather than returning
            // false.
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!events.Contains(line))
            {
                TimeSpan left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                {
                    throw new Xunit.Sdk.XunitException("No \"" + line + "\" among: " + string.Join(" | ", events));
                }
                Monitor.Wait(events, left);
            }
            return true;
        }
    }

    public void Clear() { lock (events) { events.Clear(); } }

    private void Add(string line) { lock (events) { events.Add(line); Monitor.PulseAll(events); } }

    public void APNativeDidUpdateAvailableDeviceListCallback() => Add("list");
    public void APNativeDidConnectCallback(SQMDNSService device) => Add("connect " + device.Name);
    public void APNativeDidDisconnectCallback(SQMDNSService device) => Add("disconnect " + device.Name);
    public void APNativeWantsPasswordCallback(SQMDNSService device) => Add("password " + device.Name);
    /// <summary>
    /// Only the error type and the device name are recorded; the message text is dropped.
    /// </summary>
    public void APNativeDisplayErrorCallback(string message, APNativeControllerErrorType type, SQMDNSService device) => Add("error " + type + " " + device.Name);
    public void APNativeSaveRecentDevicesCallback(List<SQMDNSService> recentDevices) => Add("recents " + string.Join(",", recentDevices.ConvertAll(d => d.Name)));
    public double MediaPosition;
    public void APNativeDidUpdateStatusCallback(bool hasPlayPauseStatus, bool playing, bool hasMediaDurationAndPosition, double mediaDuration, double mediaPosition, APMediaPlayState mediaState) { MediaPosition = mediaPosition; Add("status " + playing + " " + mediaState); }
    public void APNativeHasStatsCallback(string stats) => Add("stats " + stats);
    public void APNativeLostContentCallback(string message) => Add("lost " + message);
    public void APNativeRemoteAuthorization(string remoteName, int remoteId) => Add("remote authorization " + remoteName + " " + remoteId);
    public void APNativeRemoteDidConnect(string remoteName, int remoteId) => Add("remote connect " + remoteName + " " + remoteId);
    public void APNativeRemoteDidDisconnect(int remoteId) => Add("remote disconnect " + remoteId);
    public void APNativeDisplayAd(string imageURL, int imageHeight, int imageWidth, string actionURL, string title) => Add("ad " + imageURL + " " + imageHeight + "x" + imageWidth + " " + actionURL + " " + title);
    public void APNativeAudioZaltefenVADDeviceAddedCallback() => Add("vad added");
    public void APNativeAudioZaltefenVADDeviceRemovedCallback() => Add("vad removed");
    public void APNativeInvalidateTrial() => Add("licence trial");
    public void APNativeLicenseClearErrorMessage() => Add("licence clear");
    public void APNativeLicenseForWrongOS() => Add("licence os");
    public void APNativeLicenseForWrongProduct() => Add("licence product");
    public void APNativeLicenseForWrongVersion() => Add("licence version");
}

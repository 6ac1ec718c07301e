/*
 * Tests of connecting to AirPlay receivers. Each test creates StandInReceiver instances, starts a
 * controller through RecordingCallback and finds receivers by name after an mDNS refresh. It then
 * waits for callback events such as "connect Name", "password Name" or "error Type Name".
 * Connection flags are read back from the SQMDNSService objects, and the receivers report what
 * they see, such as sender count, port and volume. Some tests start a second controller to act as
 * a later session or a competing sender.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using Zaltefen;
using Zaltefen.Stubs;
using AirParrotNative;

public class ConnectTests : IsolatedTest
{
    /// <summary>
    /// Refreshes discovery and returns the one device with this name; Single throws if it is
    /// missing or listed twice.
    /// </summary>
    private static SQMDNSService Discover(AirParrotNative.AirParrotNative native, string name)
    {
        native.RefreshMDNS();
        return native.GetAirPlayDeviceList().Single(d => d.Name == name);
    }

    [Fact]
    public void ConnectsWithAudioAndDisconnects()
    {
        using (StandInReceiver receiver = new StandInReceiver("Kitchen", 0, "AA:00:00:00:00:01"))
        {
            AirParrotNative.AirParrotNative native = RecordingCallback.Start(out RecordingCallback callback);
            SQMDNSService kitchen = Discover(native, "Kitchen");
            native.ConnectToDeviceWithAudio(kitchen);
            Assert.True(callback.WaitFor("connect Kitchen"));
            Assert.True(kitchen.isConnected && kitchen.isMirroringConnected && kitchen.isAudioConnected && kitchen.isActive && kitchen.previouslyConnected);
            Assert.True(native.IsAnyDeviceConnected());
            // A connection made with audio shows up as two senders at the receiver.
            Assert.Equal(2, receiver.Senders);
            native.DisconnectAudioFromDevice(kitchen);
            Assert.False(kitchen.isAudioConnected);
            native.DisconnectFromAllDevices();
            Assert.True(callback.WaitFor("disconnect Kitchen"));
            Assert.False(kitchen.isConnected || native.IsAnyDeviceConnected());
        }
    }

    [Fact]
    public void AsksForAPasswordThenUsesTheOneSavedForLaterSessions()
    {
        // A fresh data directory per run keeps passwords saved by earlier runs out of this test.
        Environment.SetEnvironmentVariable("ZALTEFEN_DATA_DIR", Path.Combine(Path.GetTempPath(), "zaltefen-kv-" + Guid.NewGuid().ToString("N")));
        using (StandInReceiver receiver = new StandInReceiver("Study", 0, "AA:00:00:00:00:02", "open sesame"))
        {
            AirParrotNative.AirParrotNative native = RecordingCallback.Start(out RecordingCallback callback);
            SQMDNSService study = Discover(native, "Study");
            native.ConnectToDeviceWithAudio(study);
            Assert.True(callback.WaitFor("password Study"));
            // Passing true saves the password, which the later session below depends on.
            native.SetPasswordForDevice("open sesame", study, true);
            Assert.True(callback.WaitFor("connect Study"));
            Assert.Equal(("open sesame", true, 2), (study.SavedPassword, study.isAudioConnected, receiver.Senders));
            native.DisconnectFromDevice(study);
            // Polls for up to about 2 seconds (100 × 20 ms) until the receiver has dropped every
            // sender, before the second session connects.
            for (int i = 0; i < 100 && receiver.Senders != 0; i++) System.Threading.Thread.Sleep(20);

            AirParrotNative.AirParrotNative later = RecordingCallback.Start(out RecordingCallback laterCallback);
            // This session supplies no password, so the connection can succeed only with the one
            // saved above.
            later.ConnectToDevice(Discover(later, "Study"));
            Assert.True(laterCallback.WaitFor("connect Study"));
            later.DisconnectFromAllDevices();
        }
    }

    [Fact]
    public void ErrorsSetTheDeviceErrorAndAreReported()
    {
        AirParrotNative.AirParrotNative native = RecordingCallback.Start(out RecordingCallback callback);
        using (StandInReceiver hall = new StandInReceiver("Hall", 0, "AA:00:00:00:00:03", "right"))
        using (new StandInReceiver("Busy", 0, "AA:00:00:00:00:04"))
        {
            SQMDNSService wrong = Discover(native, "Hall");
            // Setting the wrong password starts a connection attempt that fails. The failure sets
            // hasError and an error message, and ClearDeviceErrorState removes both.
            native.SetPasswordForDevice("wrong", wrong, false);
            Assert.True(callback.WaitFor("error APNativeControllerErrorTypeFailedToConnect Hall"));
            Assert.True(wrong.hasError);
            Assert.Equal("Could not connect to Hall.", native.GetErrorMessageForDevice(wrong));
            native.ClearDeviceErrorState(wrong);
            Assert.False(wrong.hasError);
            Assert.Null(native.GetErrorMessageForDevice(wrong));

            SQMDNSService busy = Discover(native, "Busy");
            // The second controller takes the "Busy" receiver first, so the first controller's
            // attempt is reported as DeviceAlreadyInUse.
            AirParrotNative.AirParrotNative other = RecordingCallback.Start(out RecordingCallback otherCallback);
            other.ConnectToDevice(Discover(other, "Busy"));
            Assert.True(otherCallback.WaitFor("connect Busy"));
            native.ConnectToDevice(busy);
            Assert.True(callback.WaitFor("error APNativeControllerErrorTypeDeviceAlreadyInUse Busy"));
            Assert.Equal(2, busy.errorType);
            other.DisconnectFromAllDevices();
        }
        // An unparseable code returns null and reports the quick-connect error with an empty
        // device name, hence the trailing space in the event.
        Assert.Null(native.QuickConnectWithCode("not-a-code"));
        Assert.True(callback.WaitFor("error APNativeControllerErrorTypeFailedToQuickConnect "));
    }

    [Fact]
    public void NoReceiverAtTheAddressFailsToConnect()
    {
        // Port 1 on the loopback address is chosen so that no receiver answers the connection.
        Environment.SetEnvironmentVariable("ZALTEFEN_MIRRORING_PORT", "1");
        AirParrotNative.AirParrotNative native = RecordingCallback.Start(out RecordingCallback callback);
        SQMDNSService service = native.QuickConnectWithCode(native.GetQuickConnectCode("127.0.0.1"));
        // A service made from a code takes that code as its Id.
        Assert.Equal(native.GetQuickConnectCode("127.0.0.1"), service.Id);
        Assert.True(callback.WaitFor("error APNativeControllerErrorTypeFailedToConnect "));
        Environment.SetEnvironmentVariable("ZALTEFEN_MIRRORING_PORT", null);
    }

    [Fact]
    public void QuickConnectReachesTheReceiverAtTheDecodedAddress()
    {
        using (StandInReceiver receiver = new StandInReceiver("Attic", 0, "AA:00:00:00:00:05"))
        {
            AirParrotNative.AirParrotNative native = RecordingCallback.Start(out RecordingCallback callback);
            Discover(native, "Attic");
            SQMDNSService attic = native.QuickConnectWithCode(native.GetQuickConnectCode("127.0.0.1"));
            Assert.True(callback.WaitFor("connect Attic"));
            Assert.Equal(receiver.Port, attic.MirroringPort);
            native.DisconnectFromDevice(attic);
        }
    }

    [Fact]
    public void RecentsKeepTheLastConnectedFirstAndReportEachChange()
    {
        using (new StandInReceiver("One", 0, "AA:00:00:00:00:06"))
        using (new StandInReceiver("Two", 0, "AA:00:00:00:00:07"))
        {
            AirParrotNative.AirParrotNative native = RecordingCallback.Start(out RecordingCallback callback);
            SQMDNSService one = Discover(native, "One"), two = Discover(native, "Two");
            // SetRecentDevices replaces the whole list and reports it as "recents " followed by
            // comma-joined names. Devices left out lose isRecentDevice.
            native.SetRecentDevices(new System.Collections.Generic.List<SQMDNSService> { one, two });
            Assert.True(callback.WaitFor("recents One,Two") && one.isRecentDevice);
            native.SetRecentDevices(new System.Collections.Generic.List<SQMDNSService> { two });
            Assert.True(callback.WaitFor("recents Two") && !one.isRecentDevice);
            callback.Clear();
            // Connecting moves the device to the front, so the list "Two" becomes "One,Two".
            native.ConnectToDevice(one);
            Assert.True(callback.WaitFor("recents One,Two"));
            native.RemoveRecentDevice(two);
            Assert.True(callback.WaitFor("recents One") && !two.isRecentDevice);
            native.ClearRecentDestinations();
            // After clearing, the event carries an empty list.
            Assert.True(callback.WaitFor("recents ") && !one.isRecentDevice);
            native.DisconnectFromAllDevices();
        }
    }

    [Fact]
    public void VolumeGoesToConnectedDevicesAndUnderscanToTheDevice()
    {
        using (StandInReceiver receiver = new StandInReceiver("Porch", 0, "AA:00:00:00:00:08"))
        {
            AirParrotNative.AirParrotNative native = RecordingCallback.Start(out RecordingCallback callback);
            SQMDNSService porch = Discover(native, "Porch");
            native.ConnectToDevice(porch);
            Assert.True(callback.WaitFor("connect Porch"));
            // The overall level is stored on the controller and on the connected device. The
            // per-device level reaches the receiver asynchronously, so the loop below polls for up
            // to about 1 second.
            native.SetVolumeLevel(0.5f);
            Assert.Equal(0.5f, native.GetVolumeLevel());
            Assert.Equal(0.5f, porch.volumeLevel);
            native.SetVolumeLevelForDevice(0.25f, porch);
            for (int i = 0; i < 50 && receiver.Volume != 0.25f; i++) System.Threading.Thread.Sleep(20);
            Assert.Equal(0.25f, receiver.Volume);
            native.SetUnderscan(porch, 0.9);
            // Underscan is compared to three decimal places.
            Assert.Equal(0.9, native.GetUnderscan(porch), 3);
            native.DisconnectFromAllDevices();
        }
    }

    [Fact]
    public unsafe void DevicesAreEqualByIdentifierAndDescribeThemselves()
    {
        using (new StandInReceiver("Loft", 0, "AA:00:00:00:00:09"))
        {
            AirParrotNative.AirParrotNative native = RecordingCallback.Start(out _);
            SQMDNSService loft = Discover(native, "Loft");
            // Wraps the same native device in a second object. Disposing it and the blank one must
            // leave loft readable, as the last assertion checks.
            SQMDNSService again = new SQMDNSService(loft.nativeDevice);
            SQMDNSService blank = new SQMDNSService();
            blank.Id = "AA:00:00:00:00:09";
            // Equality goes by identifier alone: a blank service given the same Id equals loft,
            // and one without an Id does not.
            Assert.True(loft.SQMDNSServiceEqualsService(blank));
            Assert.Equal("AA:00:00:00:00:09", blank.Identifier);
            Assert.False(loft.SQMDNSServiceEqualsService(new SQMDNSService()));
            Assert.StartsWith("Loft 127.0.0.1 AirPlay Id: AA:00:00:00:00:09", loft.ToString());
            again.Dispose();
            blank.Dispose();
            Assert.Equal("Loft", loft.Name);
        }
    }
}

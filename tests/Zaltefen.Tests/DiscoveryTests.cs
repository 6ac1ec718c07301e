/*
 * Tests of receiver discovery and of parsing mDNS TXT records. The first three tests drive
 * discovery through a controller and RecordingCallback, waiting for "list" events. The last calls
 * the record parser directly on one native device, using records built by Parse.
 */
using System.Linq;
using System.Text;
using Xunit;
using Zaltefen;
using Zaltefen.Stubs;

public class DiscoveryTests : IsolatedTest
{
    [Fact]
    public void StartWiresTheControllerCallbacksToTheCaller()
    {
        AirParrotNative.AirParrotNative native = RecordingCallback.Start(out RecordingCallback callback);
        // Nothing is listed before the first refresh.
        Assert.Empty(native.GetAirPlayDeviceList());
        native.RefreshMDNS();
        Assert.True(callback.WaitFor("list"));
        Assert.Same(callback, native.GetNativeCallback());
    }

    [Fact]
    public void DiscoversReceiversWithWhatTheyAdvertiseAndDropsOnesThatLeave()
    {
        using (StandInReceiver open = new StandInReceiver("Living Room", 0, "AA:BB:CC:00:00:01"))
        {
            // Kept out of a using block so it can be disposed mid-test, checking that a refresh
            // drops a receiver that has left.
            StandInReceiver locked = new StandInReceiver("Office", 0, "AA:BB:CC:00:00:02", "secret");
            AirParrotNative.AirParrotNative native = RecordingCallback.Start(out RecordingCallback callback);
            native.RefreshMDNS();
            Assert.True(callback.WaitFor("list"));
            var devices = native.GetAirPlayDeviceList().ToDictionary(d => d.Name);
            Assert.Equal(new[] { "Living Room", "Office" }, devices.Keys.OrderBy(n => n));
            SQMDNSService office = devices["Office"];
            Assert.Equal("127.0.0.1", office.IPAddress);
            Assert.Equal(locked.Port, office.MirroringPort);
            Assert.Equal("AA:BB:CC:00:00:02", office.Id);
            Assert.Equal("Office", office.DisplayName);
            Assert.True(office.HasPassword);
            Assert.True(office.IsAirPlayMirroring);
            Assert.False(devices["Living Room"].HasPassword);
            Assert.Equal(open.Port, devices["Living Room"].MirroringPort);

            callback.Clear();
            locked.Dispose();
            native.RefreshMDNS();
            Assert.True(callback.WaitFor("list"));
            Assert.Equal("Living Room", Assert.Single(native.GetAirPlayDeviceList()).Name);
        }
    }

    [Fact]
    public void HiddenListReportsNothingUntilShownAndRestartBrowsesAnew()
    {
        AirParrotNative.AirParrotNative native = RecordingCallback.Start(out RecordingCallback callback);
        // While the list is hidden, refreshes report no "list" event; making it visible reports
        // one.
        native.SetIsMDNSListVisible(false);
        using (new StandInReceiver("Den", 0, "AA:BB:CC:00:00:03"))
        {
            native.RefreshMDNS();
            Assert.DoesNotContain("list", callback.Events);
            native.SetIsMDNSListVisible(true);
            Assert.True(callback.WaitFor("list"));
            native.ConnectToDevice(Assert.Single(native.GetAirPlayDeviceList()));
            Assert.True(callback.WaitFor("connect Den"));
            callback.Clear();
            // Restarting browsing lists the device again and keeps its connected state.
            native.RestartMDNS();
            Assert.True(callback.WaitFor("list"));
            SQMDNSService listed = Assert.Single(native.GetAirPlayDeviceList());
            Assert.True(listed.Name == "Den" && listed.isConnected);
            native.DisconnectFromDevice(listed);
            Assert.True(callback.WaitFor("disconnect Den") && !native.IsAnyDeviceConnected());
            native.SetNetworkReachable(false);
            using (new StandInReceiver("Hall", 0, "AA:BB:CC:00:00:04"))
            {
                // Making the network reachable again refreshes the list at once, so both receivers
                // are expected without waiting for an event.
                native.SetNetworkReachable(true);
                Assert.Equal(2, native.GetAirPlayDeviceList().Count);
            }
        }
    }

    /// <summary>
    /// Builds a TXT record as DNS lays it out: each entry is one byte holding its UTF-8 length,
    /// then its bytes, so "pw=1" becomes 4,'p','w','=','1'. Each entry must be under 256 bytes
    /// because the length is cast to a byte. Returns the parser's result.
    /// </summary>
    private static unsafe bool Parse(__APDevice* device, params string[] entries)
    {
        byte[] record = entries.SelectMany(e => new[] { (byte)Encoding.UTF8.GetByteCount(e) }.Concat(Encoding.UTF8.GetBytes(e))).ToArray();
        fixed (byte* bytes = record)
        {
            return Module1._SQMDNSParseMirroringMDNSRecord(device, bytes, (uint)record.Length);
        }
    }

    [Fact]
    public unsafe void TxtRecordsWithMissingOrMalformedKeys()
    {
        __APDevice* device = Module1.APDeviceCreate();
        // The same device is reused for every parse, so fields set by one record stay for the
        // next. "features=0x2" is read as hexadecimal 2, and with no deviceid entry the id stays
        // null.
        Assert.True(Parse(device, "features=0x2", "pw=1"));
        Assert.True(device->id == null && device->supportedProtocols == 2 && device->hasPassword == 1);
        // An entry without '=' makes the parse fail, yet the deviceid entry before it has already
        // been stored.
        Assert.False(Parse(device, "deviceid=AA", "novalue"));
        Assert.Equal("AA", CLRConverters.SQStringToCLRString(device->id));
        Assert.False(Parse(device, "=x"));
        Assert.False(Parse(device, "features=mirror"));
        // The length byte claims 9 bytes but only 4 follow, so the parser must reject the record.
        byte[] overrun = { 9, (byte)'p', (byte)'w', (byte)'=', (byte)'1' };
        fixed (byte* bytes = overrun)
        {
            Assert.False(Module1._SQMDNSParseMirroringMDNSRecord(device, bytes, (uint)overrun.Length));
        }
        Module1.APDeviceRelease(device);
    }
}

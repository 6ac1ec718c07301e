using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;
using Zaltefen.Stubs;

public class RemoteTests : IsolatedTest
{
    private static AirParrotNative.AirParrotNative StartWithRemotes(out RecordingCallback callback, out int port)
    {
        // Binding to port 0 lets the OS pick a free port, which is released again and handed to
        // the controller through the environment. A fresh data folder keeps paired remotes from
        // earlier runs out.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Environment.SetEnvironmentVariable("ZALTEFEN_REMOTE_PORT", port.ToString());
        Environment.SetEnvironmentVariable("ZALTEFEN_IP_ADDRESS", "127.0.0.1");
        Environment.SetEnvironmentVariable("ZALTEFEN_DATA_DIR", Path.Combine(Path.GetTempPath(), "zaltefen-kv-" + Guid.NewGuid().ToString("N")));
        AirParrotNative.AirParrotNative native = RecordingCallback.Start(out callback);
        native.SetRemoteEnabled(true);
        Assert.True(native.IsRemoteEnabled());
        return native;
    }

    [Fact]
    public void PairsARemoteByItsCodeAndUnpairsIt()
    {
        AirParrotNative.AirParrotNative native = StartWithRemotes(out RecordingCallback callback, out int port);
        StandInRemote remote = new StandInRemote("Phone", "4821", "127.0.0.1", port);
        Assert.True(callback.WaitFor("remote authorization Phone 1"));
        native.SendRemotePairCode("4821", 1);
        Assert.True(callback.WaitFor("remote connect Phone 1"));
        Assert.True(remote.Paired && native.IsRemoteConnected());
        AirParrotNative.APRemoteDevice paired = Assert.Single(native.GetPairedRemotes());
        Assert.Equal("Phone", paired.Name);
        Assert.Equal(1, paired.Id);
        native.UnPairRemote(1);
        Assert.True(callback.WaitFor("remote disconnect 1"));
        Assert.Empty(native.GetPairedRemotes());
        Assert.False(native.IsRemoteConnected());
        // Once the first remote has been unpaired, the new remote is again given id 1.
        StandInRemote late = new StandInRemote("Watch", "7777", "127.0.0.1", port);
        Assert.True(callback.WaitFor("remote authorization Watch 1"));
        // With remotes disabled, even the correct code must not pair the waiting remote.
        native.SetRemoteEnabled(false);
        native.SendRemotePairCode("7777", 1);
        Assert.False(late.Paired);
    }

    [Fact]
    public void AWrongCodeDoesNotPairAndADeniedRequestIsRefused()
    {
        AirParrotNative.AirParrotNative native = StartWithRemotes(out RecordingCallback callback, out int port);
        StandInRemote remote = new StandInRemote("Tablet", "1111", "127.0.0.1", port);
        Assert.True(callback.WaitFor("remote authorization Tablet 1"));
        native.SendRemotePairCode("2222", 1);
        Assert.False(remote.Paired || native.IsRemoteConnected());
        Assert.Empty(native.GetPairedRemotes());
        native.DenyRemotePairing(1);
        // Denial closes the connection asynchronously, so this polls up to 50 times at 20 ms,
        // about one second in all.
        for (int i = 0; i < 50 && !remote.Closed; i++) System.Threading.Thread.Sleep(20);
        Assert.True(remote.Denied && remote.Closed);
        native.SetRemoteEnabled(false);
        Assert.False(native.IsRemoteEnabled());
    }
}

/*
 * Checks the key-value store's split between plain and secure values and its deferred writes, then
 * the round trip between IP addresses and quick connect codes.
 */
using System;
using System.IO;
using Xunit;

public class StoreAndCodeTests : IsolatedTest
{
    [Fact]
    public void KeyValueStoreKeepsPlainAndSecureValuesApartAndDefersWrites()
    {
        string folder = Path.Combine(Path.GetTempPath(), "zaltefen-kv-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("ZALTEFEN_DATA_DIR", folder);
        AirParrotNative.AirParrotNative native = RecordingCallback.Start(out _);
        native.SetValueInKVStore("theme", "dark", false, false);
        native.SetValueInKVStore("token", "s3cr3t-value", true, false);
        native.SetValueInKVStore("later", "deferred", false, true);
        Assert.Equal("dark", native.GetValueFromSQKVStore("theme", false));
        Assert.Equal("s3cr3t-value", native.GetValueFromSQKVStore("token", true));
        Assert.Null(native.GetValueFromSQKVStore("token", false));
        // A deferred value can be read at once but is not yet in the plain file, where values
        // appear Base64-encoded. The secure file never holds the secret in plain text.
        Assert.Equal("deferred", native.GetValueFromSQKVStore("later", false));
        Assert.DoesNotContain(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("deferred")), File.ReadAllText(Path.Combine(folder, "kvstore.txt")));
        Assert.DoesNotContain("s3cr3t", File.ReadAllText(Path.Combine(folder, "kvstore.secure")));
        // A later non-deferred write also flushes the pending deferred value to disk.
        native.SetValueInKVStore("theme", "light", false, false);
        Assert.Contains(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("deferred")), File.ReadAllText(Path.Combine(folder, "kvstore.txt")));
    }

    [Fact]
    public void QuickConnectCodesRoundTripAndRejectNonCodes()
    {
        AirParrotNative.AirParrotNative native = RecordingCallback.Start(out _);
        string code = native.GetQuickConnectCode("192.168.1.23");
        Assert.Equal("192.168.1.23", native.ConvertQuickConnectCodeToIpAddress(code));
        // Decoding ignores case. Input that is not a valid code yields an empty string, not null.
        Assert.Equal("192.168.1.23", native.ConvertQuickConnectCodeToIpAddress(code.ToLowerInvariant()));
        Assert.Equal("", native.ConvertQuickConnectCodeToIpAddress("IO-U"));
        Assert.Equal("", native.ConvertQuickConnectCodeToIpAddress("XXXXXXXX"));
        Environment.SetEnvironmentVariable("ZALTEFEN_IP_ADDRESS", "127.0.0.1");
        Assert.Equal("127.0.0.1", AirParrotNative.AirParrotNative.GetNativeIPAddress());
        // Without an argument, the code is built from the address the controller reports, which
        // here comes from the environment.
        Assert.Equal("127.0.0.1", native.ConvertQuickConnectCodeToIpAddress(native.GetQuickConnectCode()));
    }
}

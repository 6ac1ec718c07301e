/*
 * Checks smaller controller services: licence keys, ad display with an ignore list, and detection
 * of the virtual audio device from endpoint lists supplied through environment variables.
 */
using System;
using System.IO;
using Xunit;

public class ServicesTests : IsolatedTest
{
    [Fact]
    public void LicenceKeysAreRefusedWithTheErrorMessageCleared()
    {
        AirParrotNative.AirParrotNative native = RecordingCallback.Start(out RecordingCallback callback);
        Assert.False(native.ValidateLicenseKey("ABCD-EFGH-IJKL-MNOP"));
        // The exact comparison shows that the refusal raises only the clear-message callback and
        // no licence error.
        Assert.Equal(new[] { "licence clear" }, callback.Events);
        new Zaltefen.SQLicenseValidation(null).SetUseQAEndpoints(true);
        Assert.True(Module1._useQAEndpoints);
    }

    [Fact]
    public void IgnoredAdStaysHiddenUntilTheIgnoredAdsAreCleared()
    {
        Environment.SetEnvironmentVariable("ZALTEFEN_DATA_DIR", Path.Combine(Path.GetTempPath(), "zaltefen-ads-" + Guid.NewGuid().ToString("N")));
        // Entries are separated by ';' and fields by '|', in the order image URL, height, width,
        // action URL, title, which matches the ad line format.
        Environment.SetEnvironmentVariable("ZALTEFEN_ADS", "http://127.0.0.1/a.png|90|728|http://127.0.0.1/a|Sale;http://127.0.0.1/b.png|60|468|http://127.0.0.1/b|New");
        AirParrotNative.AirParrotNative native = RecordingCallback.Start(out RecordingCallback callback);
        native.IgnoreAd("http://127.0.0.1/a.png");
        native.CheckForAds();
        // The ignore list is keyed by image URL, so only the second ad is reported.
        Assert.Equal(new[] { "ad http://127.0.0.1/b.png 60x468 http://127.0.0.1/b New" }, callback.Events);
        callback.Clear();
        native.ClearIgnoredAds();
        native.CheckForAds();
        Assert.Equal(new[] { "ad http://127.0.0.1/a.png 90x728 http://127.0.0.1/a Sale", "ad http://127.0.0.1/b.png 60x468 http://127.0.0.1/b New" }, callback.Events);
    }

    [Fact]
    public void NoVirtualAudioDeviceUntilItsEndpointIsAddedAndNoneOnceRemoved()
    {
        const string speakers = "{spk}|Speakers|render|1;{mic}|Microphone|capture|1";
        Environment.SetEnvironmentVariable("ZALTEFEN_AUDIO_ENDPOINTS", speakers);
        AirParrotNative.AirParrotNative native = RecordingCallback.Start(out RecordingCallback callback);
        Assert.Equal("{spk}", native.GetDefaultAudioDeviceId());
        Assert.Null(native.GetZaltefenVADDeviceId());
        // The endpoint whose name marks it as the virtual audio device is appended. The refresh
        // re-reads the variable and reports the addition.
        Environment.SetEnvironmentVariable("ZALTEFEN_AUDIO_ENDPOINTS", speakers + ";{vad}|Speakers (Zaltefen Virtual Audio Device)|render|0");
        Module1.AudioEndpointsRefresh();
        Assert.True(callback.WaitFor("vad added"));
        Assert.Equal("{vad}", native.GetZaltefenVADDeviceId());
        Environment.SetEnvironmentVariable("ZALTEFEN_AUDIO_ENDPOINTS", speakers);
        Module1.AudioEndpointsRefresh();
        // This is checked without waiting, so the removal callback is expected by the time the
        // refresh returns, and the addition must not be reported twice.
        Assert.Equal(new[] { "vad added", "vad removed" }, callback.Events);
        Assert.Null(native.GetZaltefenVADDeviceId());
    }
}

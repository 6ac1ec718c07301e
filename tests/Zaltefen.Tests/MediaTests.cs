/*
 * Tests of sending a local media file to a receiver and controlling its playback, of recent-file
 * history and of missing files. Each test writes WAV files to the temp folder with MakeWav and
 * starts a controller in a fresh data directory. Receiver state is checked by polling with Until,
 * and controller state by waiting for "status" events.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Zaltefen;
using Zaltefen.Stubs;

public class MediaTests : IsolatedTest
{
    // A mono 8 kHz 16-bit WAV file of the given length.
    private static string MakeWav(double seconds)
    {
        string path = Path.Combine(Path.GetTempPath(), "zaltefen-" + Guid.NewGuid().ToString("N") + ".wav");
        // Each sample takes 2 bytes, so 3 seconds gives 24000 samples and 48000 data bytes. With
        // the 44-byte header the file is 48044 bytes, the size the first test expects the receiver
        // to get.
        int samples = (int)(8000 * seconds);
        using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write("RIFF".ToCharArray()); writer.Write(36 + samples * 2); writer.Write("WAVEfmt ".ToCharArray());
            // Writes the format chunk: its length 16, PCM format 1, one channel, 8000 samples per
            // second, 16000 bytes per second (8000 × 2), block size 2 and 16 bits per sample.
            writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(8000); writer.Write(16000); writer.Write((short)2); writer.Write((short)16);
            writer.Write("data".ToCharArray()); writer.Write(samples * 2); writer.Write(new byte[samples * 2]);
        }
        return path;
    }

    private static AirParrotNative.AirParrotNative Start(out RecordingCallback callback)
    {
        // A fresh data directory keeps recent files from other runs out of the recents checks.
        Environment.SetEnvironmentVariable("ZALTEFEN_DATA_DIR", Path.Combine(Path.GetTempPath(), "zaltefen-kv-" + Guid.NewGuid().ToString("N")));
        return RecordingCallback.Start(out callback);
    }

    private static void Until(Func<bool> condition)
    {
        // Polls for up to about 2 seconds (100 × 20 ms), then asserts once more so that a
        // condition that never held fails the test.
        for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(20);
        Assert.True(condition());
    }

    [Fact]
    public void SendsAFileToTheReceiverAndPlaysPausesAndSeeksIt()
    {
        string file = MakeWav(3);
        using (StandInReceiver receiver = new StandInReceiver("Cinema", 0, "DD:00:00:00:00:01"))
        {
            AirParrotNative.AirParrotNative native = Start(out RecordingCallback callback);
            native.RefreshMDNS();
            SQMDNSService cinema = native.GetAirPlayDeviceList().Single(d => d.Name == "Cinema");
            Assert.True(native.GetIsDeviceMediaCapable(cinema));
            native.SetMedia(true);
            Assert.True(native.GetIsMedia());
            native.SetPRD(true);
            native.SetResourceLocation("/opt/resources");
            native.SetMediaLocation(file);
            Assert.Equal(file, native.GetMediaLocation());
            Assert.Equal(Path.GetFileName(file), native.GetMediaFileName());
            Assert.Equal(3.0, native.GetMediaDuration(), 1);
            native.SetSubtitles(1, "de");
            native.ConnectToDevice(cinema);
            Assert.True(callback.WaitFor("connect Cinema") && cinema.isMediaConnected);
            Until(() => receiver.MediaBytes == 48044 && receiver.MediaName == Path.GetFileName(file) && receiver.Subtitles == "1 de");
            native.SetPlayState(true);
            Assert.True(native.GetPlayState());
            Assert.True(callback.WaitFor("status True Playing"));
            Until(() => receiver.MediaPlaying);
            native.SetMediaPosition(1.5);
            Until(() => receiver.MediaPosition == 1.5);
            native.SetPlayState(false);
            Assert.True(callback.WaitFor("status False Paused"));
            Until(() => !receiver.MediaPlaying);
            native.SetPlayState(true);
            // Changing the file while it plays stops playback and resets the reported position to
            // 0.
            native.SetMediaLocation(MakeWav(3));
            callback.Clear();
            Assert.True(callback.WaitFor("status False Stopped") && callback.MediaPosition == 0);
            native.DisconnectFromAllDevices();
            Assert.False(cinema.isMediaConnected);
        }
    }

    [Fact]
    public void SeekingPastTheEndStopsAtTheEndAndPlaybackStopsThere()
    {
        string file = MakeWav(1);
        using (StandInReceiver receiver = new StandInReceiver("Bedroom", 0, "DD:00:00:00:00:02"))
        {
            AirParrotNative.AirParrotNative native = Start(out RecordingCallback callback);
            native.RefreshMDNS();
            native.SetMedia(true);
            native.SetMediaLocation(file);
            native.ConnectToDevice(native.GetAirPlayDeviceList().Single(d => d.Name == "Bedroom"));
            Assert.True(callback.WaitFor("connect Bedroom"));
            native.SetPlayState(true);
            // A seek beyond the end of the 1-second file lands at 1.0, and reaching the end stops
            // playback.
            native.SetMediaPosition(60);
            Until(() => receiver.MediaPosition == 1.0);
            Assert.True(callback.WaitFor("status False Stopped"));
            Assert.False(native.GetPlayState());
            native.DisconnectFromAllDevices();
        }
    }

    [Fact]
    public void AMissingFileHasNoDurationIsNotRecentAndCannotPlay()
    {
        AirParrotNative.AirParrotNative native = Start(out RecordingCallback callback);
        native.SetMedia(true);
        native.SetMediaLocation(Path.Combine(Path.GetTempPath(), "no-such-file.mp4"));
        // A file that does not exist has duration 0, is not added to recents, and a request to
        // play it reports an Error status.
        Assert.Equal(0, native.GetMediaDuration());
        Assert.Empty(native.GetRecentMediaFiles());
        native.SetPlayState(true);
        Assert.True(callback.WaitFor("status False Error"));
    }

    [Fact]
    public void RecentFilesPutTheNewestFirstWithoutRepeats()
    {
        string first = MakeWav(0.1), second = MakeWav(0.1);
        AirParrotNative.AirParrotNative native = Start(out _);
        native.SetMediaLocation(first);
        native.SetMediaLocation(second);
        // Setting the first file again moves it back to the front instead of adding a second
        // entry.
        native.SetMediaLocation(first);
        Assert.Equal(new[] { first, second }, native.GetRecentMediaFiles().Select(f => f.FullName));
        native.ClearRecentMediaFiles();
        Assert.Empty(native.GetRecentMediaFiles());
    }
}

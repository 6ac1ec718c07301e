// Sending media files: the controller's media mode, its location and the recent locations, and
// the session that sends the file to a connected receiver and plays, pauses and seeks it there.
// The session keeps its file, duration and position in an _APMediaCapture.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Zaltefen;

internal sealed partial class ConnectionControllerState
{
	/// <summary>
	/// Set by APConnectionControllerSetMediaOnly. StartMediaSession does nothing while it is false.
	/// </summary>
	public bool MediaOnly;
	public IntPtr MediaLocation;
	/// <summary>
	/// The _APMediaCapture for MediaLocation, holding the file, duration and position. It is
	/// replaced whenever the location changes.
	/// </summary>
	public IntPtr MediaCapture;
	/// <summary>
	/// An _SQArray of recent locations, loaded from the key-value store on first use and kept after
	/// that.
	/// </summary>
	public IntPtr RecentMediaSources;
	/// <summary>
	/// Non-null while a session is sending to a receiver. StartMediaSession uses it to refuse a
	/// second start.
	/// </summary>
	public TcpClient MediaClient;
	public IntPtr MediaDevice;
	public bool MediaPlaying;
	public _APOMediaPlayState MediaState;
	/// <summary>
	/// Runs only while playing. It counts seconds since the capture's currentPosition was last set,
	/// so the position is currentPosition plus Elapsed.
	/// </summary>
	public readonly Stopwatch MediaClock = new Stopwatch();
	public Timer MediaStatusTimer;
}

internal partial class Module1
{
	/// <summary>
	/// Recent locations beyond this count are dropped from the end of the list.
	/// </summary>
	private const int APRecentMediaSourcesLimit = 10;

	/// <summary>
	/// Retains fileURL and creates a new HLS server, which later holds the subtitle mode and
	/// language for this capture.
	/// </summary>
	internal static unsafe _APMediaCapture* APMediaCaptureCreate(_SQString* fileURL, double duration)
	{
		_APMediaCapture* capture = (_APMediaCapture*)malloc((uint)sizeof(_APMediaCapture));
		*capture = default;
		capture->fileURL = (_SQString*)SQObjectRetain(fileURL);
		capture->duration = duration;
		capture->server = APHLSServerCreate();
		return capture;
	}

	// The file's own duration in seconds; 0 when it is missing or not media.
	internal static double APMediaProbeDuration(string path)
	{
		// Only I/O, access, unsupported-format or corrupt-file errors give 0. Other exceptions
		// reach the caller.
		try
		{
			using (TagLib.File file = TagLib.File.Create(path))
			{
				return file.Properties.Duration.TotalSeconds;
			}
		}
		catch (Exception e) when (e is IOException || e is TagLib.UnsupportedFormatException || e is TagLib.CorruptFileException || e is UnauthorizedAccessException)
		{
			return 0;
		}
	}

	/// <summary>
	/// Turning media mode on tries to start a session at once. Turning it off closes any session
	/// but keeps the location and capture.
	/// </summary>
	internal static unsafe void APConnectionControllerSetMediaOnly(__APConnectionController* controller, byte isMedia)
	{
		APConnectionControllerGetState(controller).MediaOnly = isMedia != 0;
		if (isMedia != 0)
		{
			APConnectionControllerStartMediaSession(controller);
		}
		else
		{
			APConnectionControllerStopMediaSession(controller);
		}
	}

	internal static unsafe int APConnectionControllerGetIsMediaOnly(__APConnectionController* controller)
	{
		return APConnectionControllerGetState(controller).MediaOnly ? 1 : 0;
	}

	internal static unsafe _SQString* APConnectionControllerGetMediaLocation(__APConnectionController* controller)
	{
		return (_SQString*)APConnectionControllerGetState(controller).MediaLocation;
	}

	// A new file: the session starts over with it, and it goes to the front of the recent ones.
	internal static unsafe void APConnectionControllerSetMediaOnlyLocation(__APConnectionController* controller, _SQString* location)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		// The old session is stopped before the capture it reads is destroyed. A new session is
		// started only after the lock is left.
		APConnectionControllerStopMediaSession(controller);
		lock (state)
		{
			SQObjectRelease((void*)state.MediaLocation);
			state.MediaLocation = (IntPtr)SQObjectRetain(location);
			if (state.MediaCapture != IntPtr.Zero)
			{
				APMediaCaptureDestroy((_APMediaCapture*)state.MediaCapture);
			}
			// The duration is probed once here. A file TagLib cannot read gives duration 0, so
			// seeks land at 0 and playing stops at the first status report.
			state.MediaCapture = (IntPtr)APMediaCaptureCreate(location, APMediaProbeDuration(CLRConverters.SQStringToCLRString(location)));
			APMediaCaptureSetPRD((_APMediaCapture*)state.MediaCapture, state.PRD);
			if (state.ResourcePath != null)
			{
				fixed (byte* path = System.Text.Encoding.UTF8.GetBytes(state.ResourcePath + "\0"))
				{
					APMediaCaptureSetResourcePath((_APMediaCapture*)state.MediaCapture, (sbyte*)path);
				}
			}
			// A new file starts stopped, with MediaPlaying false and the clock at zero.
			state.MediaPlaying = false;
			state.MediaClock.Reset();
			state.MediaState = _APOMediaPlayState.Stopped;
			// Only an existing file enters the recents. A location already present moves to the
			// front instead of appearing twice, so recents a, b, c with b set become b, a, c. An
			// eleventh distinct file pushes the oldest off the end. The list is saved on each such
			// change.
			if (File.Exists(CLRConverters.SQStringToCLRString(location)))
			{
				_SQArray* recents = APConnectionControllerGetRecentMediaSources(controller);
				int index = SQArrayIndexOfObject(recents, location);
				if (index >= 0)
				{
					SQArrayRemoveObjectAtIndex(recents, (uint)index);
				}
				SQArrayInsertObjectAtIndex(recents, location, 0);
				while (SQArrayCount(recents) > APRecentMediaSourcesLimit)
				{
					SQArrayRemoveObjectAtIndex(recents, SQArrayCount(recents) - 1);
				}
				APConnectionControllerSaveRecentMediaSources(recents);
			}
		}
		APConnectionControllerStartMediaSession(controller);
	}

	// The recent locations, newest first, kept in the key-value store one a line.
	internal static unsafe _SQArray* APConnectionControllerGetRecentMediaSources(__APConnectionController* controller)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		lock (state)
		{
			// Loaded only once per controller. Later edits go to this cached array and are written
			// back through APConnectionControllerSaveRecentMediaSources.
			if (state.RecentMediaSources == IntPtr.Zero)
			{
				_SQArray* recents = SQArrayCreate();
				foreach (string line in SQKVStoreGetLines("RecentMediaSources"))
				{
					_SQString* location = CLRConverters.CLRStringToSQString(line);
					SQArrayAppendObject(recents, location);
					SQObjectRelease(location);
				}
				state.RecentMediaSources = (IntPtr)recents;
			}
			return (_SQArray*)state.RecentMediaSources;
		}
	}

	private static unsafe void APConnectionControllerSaveRecentMediaSources(_SQArray* recents)
	{
		List<string> lines = new List<string>();
		for (uint i = 0; i < SQArrayCount(recents); i++)
		{
			lines.Add(CLRConverters.SQStringToCLRString((_SQString*)SQArrayObjectAtIndex(recents, i)));
		}
		SQKVStoreSetLines("RecentMediaSources", lines);
	}

	internal static unsafe void APConnectionControllerClearRecentMediaSources(__APConnectionController* controller)
	{
		_SQArray* recents = APConnectionControllerGetRecentMediaSources(controller);
		while (SQArrayCount(recents) > 0)
		{
			SQArrayRemoveObjectAtIndex(recents, 0);
		}
		APConnectionControllerSaveRecentMediaSources(recents);
	}

	internal static unsafe double APConnectionControllerGetMediaDuration(__APConnectionController* controller)
	{
		IntPtr capture = APConnectionControllerGetState(controller).MediaCapture;
		return capture == IntPtr.Zero ? 0 : APMediaCaptureGetDuration((_APMediaCapture*)capture);
	}

	// Where playback is: the position last set, plus the time played since, up to the end.
	private static unsafe double APConnectionControllerMediaPosition(ConnectionControllerState state)
	{
		_APMediaCapture* capture = (_APMediaCapture*)state.MediaCapture;
		// For example, currentPosition 30 with 12.5 seconds on the clock and duration 40 gives 40,
		// not 42.5. While paused the clock is reset, so the result is just currentPosition.
		return Math.Min(capture->currentPosition + state.MediaClock.Elapsed.TotalSeconds, capture->duration);
	}

	// Starts once media mode is on, the file exists and a media-capable receiver is connected:
	// the file goes to the receiver, then the subtitle settings and the position.
	internal static unsafe void APConnectionControllerStartMediaSession(__APConnectionController* controller)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		__APDevice* device = null;
		lock (state)
		{
			if (!state.MediaOnly || state.MediaClient != null || state.MediaCapture == IntPtr.Zero)
			{
				return;
			}
			// Each connected, media-capable device overwrites the previous pick, so the last one
			// in the order Connections enumerates its keys is used.
			foreach (IntPtr candidate in state.Connections.Keys)
			{
				device = APDeviceIsConnected((__APDevice*)candidate) != 0 && APDeviceIsMediaCapable((__APDevice*)candidate) != 0 ? (__APDevice*)candidate : device;
			}
		}
		// The file is checked after the lock is left. A missing file or no receiver leaves no
		// session and sets no error state.
		_APMediaCapture* capture = (_APMediaCapture*)state.MediaCapture;
		string path = CLRConverters.SQStringToCLRString(capture->fileURL);
		if (device == null || !File.Exists(path))
		{
			return;
		}
		// The channel goes to mediaPort, or to mirroringPort when mediaPort is 0. Any answer but
		// "OK" ends without a session.
		if (APConnectionControllerOpenChannel(device, "media", device->mediaPort != 0 ? device->mediaPort : device->mirroringPort, out TcpClient client) != "OK")
		{
			return;
		}
		state.MediaClient = client;
		state.MediaDevice = (IntPtr)device;
		capture->running = true;
		device->isMediaConnected = 1;
		APConnectionControllerSendMedia(state, "FILE " + Path.GetFileName(path));
		// The whole file is read into memory and sent in 49152-byte pieces, each 65536 base64
		// characters. A 100000-byte file gives DATA lines of 49152, 49152 and 1696 bytes, then
		// END.
		byte[] bytes = File.ReadAllBytes(path);
		for (int offset = 0; offset < bytes.Length; offset += 49152)
		{
			APConnectionControllerSendMedia(state, "DATA " + Convert.ToBase64String(bytes, offset, Math.Min(49152, bytes.Length - offset)));
		}
		APConnectionControllerSendMedia(state, "END");
		// After the file, the receiver gets the subtitle settings and the stored position, and
		// PLAY only if play was already on. This lets it resume where the controller was.
		APConnectionControllerSendSubtitles(state);
		APConnectionControllerSendMedia(state, "SEEK " + capture->currentPosition.ToString(System.Globalization.CultureInfo.InvariantCulture));
		if (state.MediaPlaying)
		{
			APConnectionControllerSendMedia(state, "PLAY");
		}
		IntPtr controllerPointer = (IntPtr)controller;
		// The status timer first fires after 500 ms and then every 500 ms. The controller is held
		// as an IntPtr for the lambda.
		state.MediaStatusTimer = new Timer(_ => APConnectionControllerReportMediaStatus((__APConnectionController*)controllerPointer), null, 500, 500);
	}

	private static void APConnectionControllerSendMedia(ConnectionControllerState state, string line)
	{
		APConnectionSendLine(state.MediaClient, line);
	}

	private static unsafe void APConnectionControllerSendSubtitles(ConnectionControllerState state)
	{
		_APHLSServer* server = ((_APMediaCapture*)state.MediaCapture)->server;
		// Sends "SUBTITLES", then the mode as an integer and the language, or "-" when the
		// language converts to null, as in "SUBTITLES 2 -".
		APConnectionControllerSendMedia(state, "SUBTITLES " + (int)APHLSServerGetSubtitleMode(server) + " " + (CLRConverters.SQStringToCLRString(server->subtitleLanguage) ?? "-"));
	}

	internal static unsafe void APConnectionControllerStopMediaSession(__APConnectionController* controller)
	{
		// Closes only the connection. The timer, the client and the device's media flag are
		// cleared and the capture is marked not running. Location, capture, position and play
		// state are kept for the next StartMediaSession.
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		lock (state)
		{
			state.MediaStatusTimer?.Dispose();
			state.MediaStatusTimer = null;
			state.MediaClient?.Close();
			state.MediaClient = null;
			if (state.MediaDevice != IntPtr.Zero)
			{
				((__APDevice*)state.MediaDevice)->isMediaConnected = 0;
				state.MediaDevice = IntPtr.Zero;
			}
			if (state.MediaCapture != IntPtr.Zero)
			{
				((_APMediaCapture*)state.MediaCapture)->running = false;
			}
		}
	}

	private static unsafe void APConnectionControllerReportMediaStatus(__APConnectionController* controller)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		double duration, position;
		bool playing;
		_APOMediaPlayState mediaState;
		lock (state)
		{
			if (state.MediaCapture == IntPtr.Zero)
			{
				return;
			}
			duration = APMediaCaptureGetDuration((_APMediaCapture*)state.MediaCapture);
			position = APConnectionControllerMediaPosition(state);
			// Reaching the end while playing stops playback. The position is pinned at duration
			// and the clock reset, so later reports stay at the end.
			if (state.MediaPlaying && position >= duration)
			{
				APMediaCaptureSetCurrentPosition((_APMediaCapture*)state.MediaCapture, duration, true);
				state.MediaClock.Reset();
				state.MediaPlaying = false;
				state.MediaState = _APOMediaPlayState.Stopped;
			}
			// Values are copied under the lock, and the statusUpdate callback runs after the lock
			// is left.
			playing = state.MediaPlaying;
			mediaState = state.MediaState;
		}
		((delegate*<__APConnectionController*, byte, byte, byte, double, double, _SQPixelBuffer*, _APOMediaPlayState, void*, void>)controller->callbacks.statusUpdate)(controller, 1, playing ? (byte)1 : (byte)0, 1, duration, position, null, mediaState, controller->context);
	}

	// Playing a file that can't be sent reports an error.
	internal static unsafe void APConnectionControllerSetPlayState(__APConnectionController* controller, byte isPlaying)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		// A session is tried first, so Play can open the connection. If there is still no client,
		// a play request only sets Error.
		APConnectionControllerStartMediaSession(controller);
		lock (state)
		{
			if (state.MediaCapture == IntPtr.Zero)
			{
				return;
			}
			if (isPlaying != 0 && state.MediaClient == null)
			{
				state.MediaState = _APOMediaPlayState.Error;
			}
			else if ((isPlaying != 0) != state.MediaPlaying)
			{
				// On a change, the played time is folded into currentPosition before the clock
				// resets. At position 10 after 5 seconds of play, Pause stores 15 and leaves the
				// clock stopped, while Play restarts the clock from 0. A request for the current
				// state sends nothing.
				APMediaCaptureSetCurrentPosition((_APMediaCapture*)state.MediaCapture, APConnectionControllerMediaPosition(state), true);
				state.MediaClock.Reset();
				state.MediaPlaying = isPlaying != 0;
				state.MediaState = state.MediaPlaying ? _APOMediaPlayState.Playing : _APOMediaPlayState.Paused;
				if (state.MediaPlaying)
				{
					state.MediaClock.Start();
				}
				APConnectionControllerSendMedia(state, state.MediaPlaying ? "PLAY" : "PAUSE");
			}
		}
		APConnectionControllerReportMediaStatus(controller);
	}

	internal static unsafe int APConnectionControllerGetPlayPauseStatus(__APConnectionController* controller)
	{
		return APConnectionControllerGetState(controller).MediaPlaying ? 1 : 0;
	}

	// Seeks within the file: a position past the end goes to the end.
	internal static unsafe void APConnectionControllerSetMediaPosition(__APConnectionController* controller, double position)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		lock (state)
		{
			if (state.MediaCapture == IntPtr.Zero)
			{
				return;
			}
			_APMediaCapture* capture = (_APMediaCapture*)state.MediaCapture;
			// Clamped into 0 to duration: -5 becomes 0, and 100 with a 60-second file becomes 60.
			position = Math.Max(0, Math.Min(position, capture->duration));
			APMediaCaptureSetInitialPosition(capture, position);
			APMediaCaptureSetCurrentPosition(capture, position, true);
			if (state.MediaPlaying)
			{
				// When playing, the clock restarts so elapsed time counts from the new position.
				// When paused, it is already reset.
				state.MediaClock.Restart();
			}
			// The invariant culture keeps the decimal point a '.', as in "SEEK 12.5", whatever the
			// locale.
			APConnectionControllerSendMedia(state, "SEEK " + position.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}
		APConnectionControllerReportMediaStatus(controller);
	}

	internal static unsafe void APConnectionControllerSetSubtitleState(__APConnectionController* controller, int subtitleOptions)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		lock (state)
		{
			if (state.MediaCapture != IntPtr.Zero)
			{
				// The integer is taken as an APHLSSubtitleMode value, and the new settings are
				// sent at once.
				APHLSServerSetSubtitleMode(((_APMediaCapture*)state.MediaCapture)->server, (APHLSSubtitleMode)subtitleOptions);
				APConnectionControllerSendSubtitles(state);
			}
		}
	}

	internal static unsafe void APConnectionControllerSetSubtitleLanguage(__APConnectionController* controller, _SQString* language)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		lock (state)
		{
			if (state.MediaCapture != IntPtr.Zero)
			{
				// The language is stored in the capture's HLS server but not sent here. It reaches
				// the receiver with the next SUBTITLES line.
				APHLSServerSetSubtitleLanguage(((_APMediaCapture*)state.MediaCapture)->server, SQStringCString(language));
			}
		}
		// The caller's language reference is released whether or not a capture exists.
		SQObjectRelease(language);
	}
}

// The streaming engine's types (capture, encoding, the mirroring, casting and HLS protocols),
// declared at the 32-bit offsets that the module reads.
using System.Runtime.InteropServices;

internal enum APHLSFileType { Unknown, Video, Audio, Photo }
internal enum APHLS4KMode { Off, Auto, On }
internal enum APHLSSubtitleMode { Off, Embedded, External }
internal enum APMediaCaptureSubtitleMode { Off, Embedded, External }
internal enum APOCastMediaSubtitleMode { Off, Embedded, External }
internal enum _APOMediaPlayState { Unknown, Loading, Playing, Paused, Stopped, Error }
internal enum _APOMediaType { Unknown, Video, Audio, Photo }
internal enum _APNCMediaState { Idle = 0, Connecting = 32, Connected = 96, NeedsPassword = 128, Error = 192 }
internal enum _APNCMediaV2State { Idle = 0, Connecting = 32, Connected = 96, NeedsPassword = 128, Error = 192 }
internal enum APNCCastMirroringState
{
	Idle = 0,
	APNCCastMirroringStateConnecting = 16,
	APNCCastMirroringStateScreenConnecting = 32,
	APNCCastMirroringStateAudioConnecting = 48,
	APNCCastMirroringStateAudioAndScreenConnecting = 64,
	APNCCastMirroringStateConnected = 96,
	APNCCastMirroringStateDisconnecting = 128,
	Error = 192,
	APNCCastMirroringStateUnknown = 255,
}
internal enum _audio_state { APNC_AUDIO_STATE_UNKNOWN, APNC_AUDIO_STATE_CONNECTING, APNC_AUDIO_STATE_READY, APNC_AUDIO_STATE_DISCONNECTING }
internal enum CastChannelStatus { Closed, Connecting, Open, Error }

internal struct _SQSocketSet { }
internal struct _SQUDPServer { }
internal struct _SQAirPlayClientSession { }
internal struct _APMediaPreview { }
internal struct _APAudioCaptureMethod { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct _SQJPEGEncoder { }

[StructLayout(LayoutKind.Sequential, Size = 352)]
internal struct _APOAirPlayMediaConnection { }

[StructLayout(LayoutKind.Sequential, Size = 120)]
internal struct _APOCastMediaConnection { }

[StructLayout(LayoutKind.Sequential, Size = 304)]
internal struct _APOCastMirroringConnection { }

[StructLayout(LayoutKind.Sequential, Size = 65832)]
internal struct CastChannelContext { }

// A registered namespace: its string, then the next registration at 12.
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct CastMessageHandlerCallbackRegistration { }

[StructLayout(LayoutKind.Explicit, Size = 104)]
internal unsafe struct _APMediaCapture
{
	[FieldOffset(0)] public bool running;
	[FieldOffset(1)] public bool useHWEncode;
	[FieldOffset(4)] public int transcodeQuality;
	[FieldOffset(8)] public _SQString* fileURL;
	[FieldOffset(24)] public _APHLSServer* server;
	[FieldOffset(28)] public int fileTag;
	[FieldOffset(44)] public void* subURLs;
	[FieldOffset(48)] public _SQString* mimeType;
	[FieldOffset(52)] public int mediaType;
	[FieldOffset(56)] public double duration;
	[FieldOffset(64)] public double initialPosition;
	[FieldOffset(72)] public double currentPosition;
	[FieldOffset(84)] public void* pendingSubURLs;
	[FieldOffset(88)] public _APMediaPlaylist* mediaPlaylist;
	[FieldOffset(96)] public double nextStartPosition;
}

[StructLayout(LayoutKind.Explicit, Size = 304)]
internal unsafe struct _APHLSServer
{
	[FieldOffset(0)] public bool runEncodeLoop;
	[FieldOffset(4)] public _SQSocketSet* socketSet;
	[FieldOffset(8)] public void* httpRunloopExitEvent;
	[FieldOffset(12)] public void* encodeEventLoopExitEvent;
	[FieldOffset(16)] public _SQList* encodeFileQueue;
	[FieldOffset(20)] public _RTL_CRITICAL_SECTION queueLock;
	[FieldOffset(44)] public _SQCondition encodeCondition;
	[FieldOffset(84)] public _SQCondition httpCondition;
	[FieldOffset(124)] public _SQCondition queueCondition;
	[FieldOffset(164)] public _SQCondition clientCondition;
	[FieldOffset(204)] public _SQList* clientQueue;
	[FieldOffset(208)] public _SQList* mediaFileList;
	[FieldOffset(212)] public _APHLSMediaFile* currentMediaFile;
	[FieldOffset(216)] public int prd;
	[FieldOffset(220)] public _RTL_CRITICAL_SECTION mediaFileLock;
	[FieldOffset(244)] public _APHLSMediaFile* previewMediaFile;
	[FieldOffset(248)] public bool excludeIntermission;
	[FieldOffset(249)] public bool previewSegmentsEnabled;
	[FieldOffset(250)] public bool useHWAccel;
	[FieldOffset(251)] public bool alwaysTranscodeVideo;
	[FieldOffset(252)] public int transcodeQuality;
	[FieldOffset(256)] public int subtitleMode;
	[FieldOffset(260)] public _SQString* subtitleLanguage;
	[FieldOffset(264)] public double initialPosition;
	[FieldOffset(272)] public int mode4K;
	[FieldOffset(276)] public int maxWidth;
	[FieldOffset(280)] public int maxHeight;
	[FieldOffset(284)] public _SQString* resourcePath;
}

[StructLayout(LayoutKind.Explicit, Size = 500)]
internal unsafe struct _APHLSMediaFile
{
	[FieldOffset(0)] public int fileTag;
	[FieldOffset(4)] public int retainCount;
	[FieldOffset(8)] public bool unRegistered;
	[FieldOffset(12)] public _APHLSMediaSegment* frameBuffer;
	[FieldOffset(16)] public int m3u8BufferLength;
	[FieldOffset(20)] public int totalFramesDecodedByEncoder;
	[FieldOffset(24)] public int streamOffset;
	[FieldOffset(28)] public int status;
	[FieldOffset(32)] public _SQString* filePath;
	[FieldOffset(136)] public fixed int subtitleStreams[16];
	[FieldOffset(436)] public _RTL_CRITICAL_SECTION fileLock;
	[FieldOffset(460)] public _SQCondition writeCondition;
}

[StructLayout(LayoutKind.Explicit, Size = 280)]
internal unsafe struct _APHLSMediaSegment
{
	[FieldOffset(0)] public _APHLSMediaSegment* next;
	[FieldOffset(4)] public _APHLSMediaSegment* prev;
	[FieldOffset(8)] public double position;
	[FieldOffset(16)] public double duration;
	[FieldOffset(24)] public long firstDecodedPacketPTS;
	[FieldOffset(32)] public long firstDecodedPacketDTS;
	[FieldOffset(40)] public int firstDecodedPacketStreamIdx;
	[FieldOffset(44)] public int totalFramesDecodedByEncoder;
	[FieldOffset(48)] public int streamOffset;
	[FieldOffset(52)] public bool isCurrentlyWriting;
	[FieldOffset(53)] public bool m3u8Written;
	[FieldOffset(54)] public bool m3u8WritePending;
	[FieldOffset(56)] public nint m3u8Data;
	[FieldOffset(60)] public int m3u8BufferLength;
	[FieldOffset(148)] public fixed int subtitleData[16];
	[FieldOffset(212)] public fixed int subtitleDataLength[16];
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct _APHLSAVIOBuffer
{
	public byte* buffer;
	public int sizeAllocated;
	public int writeOffset;
	public int position;
}

[StructLayout(LayoutKind.Explicit, Size = 48)]
internal unsafe struct _APHLSQueuedTranscode
{
	[FieldOffset(0)] public _SQList* progressListeners;
	[FieldOffset(24)] public _RTL_CRITICAL_SECTION listenerLock;
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct _APHLSTranscodeProgressListener
{
	public void* buffer;
}

internal unsafe struct _APMediaPlaylist
{
	public _SQDictionary* positions;
	public _SQDictionary* previews;
	public _SQString* currentFile;
}

// The system audio capture and its volume-change receiver.
[StructLayout(LayoutKind.Sequential)]
internal struct _APAudioWinCapture
{
	public bool muteEventReceiver;
	public double muteVolumeScalar;
}

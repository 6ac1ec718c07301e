// Stand-in for the streaming engine (capture, encoding, the mirroring, casting and HLS
// protocols): plain members that keep the state they are handed and free what they own.
using System;
using System.Runtime.InteropServices;
using Zaltefen;

internal unsafe struct _SQAirPlayClientSessionState
{
	public int retainCount;
	public _SQString* password;
	public _SQSocketSet* socketSet;
	public int feedbackCount;
}

// The screen capture keeps the source and frame rate it is handed.
internal unsafe struct APVideoWindowsCaptureState
{
	public _APVideoWindowsCaptureInfo info;
	public float fps;
}

internal unsafe struct CastRTPSource
{
	public uint queuedBytes;
	public uint capacity;
}

internal partial class Module1
{
	internal static unsafe _SQHTTPRequestManager* _requestManager;
	internal static bool _useQAEndpoints;

	internal static unsafe _SQHTTPRequestManager* SQHTTPRequestManagerCreate()
	{
		return (_SQHTTPRequestManager*)malloc(4);
	}

	// Screen capture.
	internal static unsafe _APVideoWindowsCapture* APVideoWindowsCaptureCreate(_APVideoWindowsCaptureInfo* info, float fps)
	{
		APVideoWindowsCaptureState* capture = (APVideoWindowsCaptureState*)malloc((uint)sizeof(APVideoWindowsCaptureState));
		capture->info = *info;
		capture->fps = fps;
		return (_APVideoWindowsCapture*)capture;
	}

	internal static unsafe void APVideoWindowsCaptureSetCaptureInfo(_APVideoWindowsCapture* capture, _APVideoWindowsCaptureInfo* info)
	{
		((APVideoWindowsCaptureState*)capture)->info = *info;
	}

	internal static unsafe void APVideoWindowsCaptureSetFPS(_APVideoWindowsCapture* capture, float fps)
	{
		((APVideoWindowsCaptureState*)capture)->fps = fps;
	}

	internal static unsafe void APVideoWindowsCaptureDestroy(_APVideoWindowsCapture* capture)
	{
		free(capture);
	}

	// Media capture, playlist and HLS server.
	internal static unsafe _APHLSServer* APHLSServerCreate()
	{
		_APHLSServer* server = (_APHLSServer*)malloc((uint)sizeof(_APHLSServer));
		*server = default;
		InitializeCriticalSection(&server->queueLock);
		InitializeCriticalSection(&server->mediaFileLock);
		return server;
	}

	internal static unsafe _SQString* APMediaCaptureGetMediaFilePath(_APMediaCapture* self)
	{
		return self->fileURL;
	}

	internal static unsafe void APMediaCaptureStartPlaylist(_APMediaCapture* self)
	{
		self->running = self->mediaPlaylist != null && self->mediaPlaylist->currentFile != null;
	}

	private static unsafe void APMediaPlaylistKeep(_SQDictionary** dictionary, _SQString* file, void* o)
	{
		if (*dictionary == null)
		{
			*dictionary = SQDictionaryCreate();
		}
		SQDictionarySetObjectForKey(*dictionary, o, file);
		SQObjectRelease(o);
	}

	internal static unsafe void APMediaPlaylistSetPositionForFile(_APMediaPlaylist* self, _SQString* file, double position, bool shouldSave)
	{
		APMediaPlaylistKeep(&self->positions, file, SQDataWithBytes(&position, sizeof(double)));
	}

	internal static unsafe void APMediaPlaylistSetPreviewListForFile(_APMediaPlaylist* self, _SQString* file, _SQArray* previews)
	{
		if (previews != null)
		{
			APMediaPlaylistKeep(&self->previews, file, SQObjectRetain(previews));
		}
	}

	internal static unsafe void APMediaPlaylistSetPreviewForFile(_APMediaPlaylist* self, _SQString* file, _APMediaPreview* preview)
	{
		APMediaPlaylistKeep(&self->previews, file, SQValueWithValueAndDestroyCallback(preview, null));
	}

	internal static unsafe _SQString* APMediaPlaylistGetNextMediaFile(_APMediaPlaylist* self)
	{
		return self->currentFile;
	}

	internal static unsafe void APMediaPlaylistStop(_APMediaPlaylist* self)
	{
		SQObjectRelease(self->currentFile);
		self->currentFile = null;
	}

	internal static unsafe _SQData* APHLSServerGetPhotoDataForFile(_APHLSServer* self, uint fileTag)
	{
		return null;
	}

	internal static unsafe _SQArray* APHLSServerGetPreviewListForFile(_APHLSServer* self, uint fileTag)
	{
		return null;
	}

	internal static unsafe void APHLSServerRemoveMediaFile(_APHLSServer* self, uint fileTag)
	{
		EnterCriticalSection(&self->mediaFileLock);
		_APHLSMediaFile* mediaFile = APHLSServerMediaFileForTag(self, fileTag, false);
		if (mediaFile != null)
		{
			self->mediaFileList = SQListRemove(self->mediaFileList, mediaFile);
			APHLSServerInitializeQueueUnregisterFile(self, mediaFile);
			APHLSMediaFileRelease(mediaFile);
		}
		LeaveCriticalSection(&self->mediaFileLock);
	}

	internal static unsafe void APHLSServerSetResourcePath(_APHLSServer* self, sbyte* path)
	{
		SQObjectRelease(self->resourcePath);
		self->resourcePath = SQStringWithCString(path, 0);
	}

	internal static unsafe void APHLSServerSetAlwaysTranscodeVideo(_APHLSServer* self, bool transcode)
	{
		self->alwaysTranscodeVideo = transcode;
	}

	internal static unsafe void APHLSServerSetMaxResolution(_APHLSServer* self, int width, int height)
	{
		self->maxWidth = width;
		self->maxHeight = height;
	}

	internal static unsafe _APHLSMediaSegment* APHLSMediaSegmentCreate(double position, double duration)
	{
		_APHLSMediaSegment* segment = (_APHLSMediaSegment*)malloc((uint)sizeof(_APHLSMediaSegment));
		*segment = default;
		segment->position = position;
		segment->duration = duration;
		return segment;
	}

	internal static unsafe void APHLSMediaFileDestroy(_APHLSMediaFile* self)
	{
		_APHLSMediaSegment* segment = self->frameBuffer;
		while (segment != null)
		{
			_APHLSMediaSegment* next = segment->next;
			av_free(segment->m3u8Data);
			free(segment);
			segment = next;
		}
		SQObjectRelease(self->filePath);
		DeleteCriticalSection(&self->fileLock);
		free(self);
	}

	// AirPlay media connection and its client session.
	internal static unsafe void APOAirPlayMediaConnectionSetConnectionState(_APOAirPlayMediaConnection* self, _APNCMediaState state)
	{
		*(int*)((byte*)self + 160) = (int)state;
	}

	internal static unsafe void APOAirPlayMediaConnectionSetConnectionV2State(_APOAirPlayMediaConnection* self, _APNCMediaV2State state, int tag)
	{
		*(int*)((byte*)self + (tag == 26 ? 172 : 176)) = (int)state;
	}

	internal static unsafe void APOAirPlayMediaConnectionStop(_APOAirPlayMediaConnection* self)
	{
		_SQTimer** feedbackTimer = (_SQTimer**)((byte*)self + 236);
		if (*feedbackTimer != null)
		{
			SQTimerDestroy(*feedbackTimer);
			*feedbackTimer = null;
		}
	}

	internal static unsafe _SQString* APOAirplayMediaConnectionGenerateSessionID()
	{
		return CLRConverters.CLRStringToSQString(Guid.NewGuid().ToString().ToUpperInvariant());
	}

	internal static unsafe void _APOAirPlayMediaConnectionDisplayPhoto(_APOAirPlayMediaConnection* self)
	{
	}

	internal static unsafe _SQString* APOMediaConnectionResolveServerAddress(_SQString* serverAddress)
	{
		return serverAddress == null ? null : SQMDNSResolveHostAddress(CLRConverters.SQStringToCLRString(serverAddress));
	}

	internal static unsafe void APOMediaConnectionProcessPinPairSetup(_APOAirPlayMediaConnection* self, int step, _SQSocketSet* socketSet, int tag)
	{
		*(int*)((byte*)self + 164) = step;
	}

	internal static unsafe int SQAirPlayClientSessionGetTagForControlRequests(_SQAirPlayClientSession* session)
	{
		return 26;
	}

	internal static unsafe _SQSocketSet* SQAirPlayClientSessionGetSocketSetForTag(_SQAirPlayClientSession* session, int tag)
	{
		return ((_SQAirPlayClientSessionState*)session)->socketSet;
	}

	internal static unsafe void SQAirPlayClientSessionSetPassword(_SQAirPlayClientSession* session, _SQString* password)
	{
		_SQAirPlayClientSessionState* state = (_SQAirPlayClientSessionState*)session;
		SQObjectRelease(state->password);
		state->password = (_SQString*)SQObjectRetain(password);
	}

	internal static unsafe void SQAirPlayClientSessionDeregisterHandler(_SQAirPlayClientSession* session, void* handler)
	{
	}

	internal static unsafe void SQAirPlayClientSessionClearResponseObserverForContext(_SQAirPlayClientSession* session, void* context)
	{
	}

	internal static unsafe void SQAirPlayClientSessionClearCallbacksForContext(_SQAirPlayClientSession* session, void* context)
	{
	}

	internal static unsafe void SQAirplaySessionSendFeedback(_SQAirPlayClientSession* session)
	{
		((_SQAirPlayClientSessionState*)session)->feedbackCount++;
	}

	internal static unsafe void SQAirPlayClientSessionRelease(_SQAirPlayClientSession* session)
	{
		_SQAirPlayClientSessionState* state = (_SQAirPlayClientSessionState*)session;
		if (--state->retainCount <= 0)
		{
			SQObjectRelease(state->password);
			free(state);
		}
	}

	internal static unsafe void AirPlayPairingContextDestroy(void* context)
	{
		free(context);
	}

	internal static unsafe void AirPlayPinPairingContextDestroy(void* context)
	{
		free(context);
	}

	internal static unsafe void NTPServerDestroy(void* server)
	{
		free(server);
	}

	// A socket set keeps the password it is given.
	internal static unsafe void SocketSetSetPassword(_SQSocketSet* socketSet, sbyte* password)
	{
		SQObjectRelease(*(_SQString**)socketSet);
		*(_SQString**)socketSet = SQStringWithCString(password, 0);
	}

	internal static unsafe void SocketSetClose(_SQSocketSet* socketSet)
	{
		SQObjectRelease(*(_SQString**)socketSet);
		free(socketSet);
	}

	internal static unsafe void APOHTTPHeaderSettingsDestroy(void* settings)
	{
		free(settings);
	}

	// Cast media and mirroring connections.
	internal static unsafe void APOCastMediaConnectionSetError(_APOCastMediaConnection* self)
	{
		*(int*)((byte*)self + 32) = (int)_APNCMediaState.Error;
		*(int*)((byte*)self + 104) = (int)_APOMediaPlayState.Error;
	}

	internal static unsafe void APOCastMediaConnectionStop(_APOCastMediaConnection* self)
	{
		*(int*)((byte*)self + 32) = (int)_APNCMediaState.Idle;
		*(int*)((byte*)self + 104) = (int)_APOMediaPlayState.Stopped;
	}

	internal static unsafe void APOCastMediaConnectionLoadMedia(_APOCastMediaConnection* self, int autoplay, double position)
	{
		*(double*)((byte*)self + 88) = position;
		*(int*)((byte*)self + 104) = (int)(autoplay != 0 ? _APOMediaPlayState.Playing : _APOMediaPlayState.Paused);
	}

	internal static unsafe void APOCastMirroringConnectionSetConnectionState(_APOCastMirroringConnection* self, APNCCastMirroringState state)
	{
		*(int*)((byte*)self + 300) = (int)state;
	}

	internal static unsafe void APOCastMirroringConnectionStop(_APOCastMirroringConnection* self)
	{
		_SQTimer** timeoutTimer = (_SQTimer**)((byte*)self + 264);
		if (*timeoutTimer != null)
		{
			SQTimerDestroy(*timeoutTimer);
			*timeoutTimer = null;
		}
	}

	// The cast channel: its retain count at 65824, its status at 65816.
	internal static unsafe void CastStopAndDisconnect(CastChannelContext* context, int reason, int notify, int wait)
	{
		*(int*)((byte*)context + 65816) = (int)CastChannelStatus.Closed;
		if (--*(int*)((byte*)context + 65824) <= 0)
		{
			free(context);
		}
	}

	internal static unsafe bool CastChannelContextAcquireLockReal(CastChannelContext* context, _SQValue* lockValue)
	{
		_RTL_CRITICAL_SECTION* section = (_RTL_CRITICAL_SECTION*)SQValueGetPointer(lockValue);
		if (section == null)
		{
			return false;
		}
		EnterCriticalSection(section);
		return true;
	}

	internal static unsafe bool CastChannelContextReleaseLockReal(CastChannelContext* context, _SQValue* lockValue)
	{
		_RTL_CRITICAL_SECTION* section = (_RTL_CRITICAL_SECTION*)SQValueGetPointer(lockValue);
		if (section == null)
		{
			return false;
		}
		LeaveCriticalSection(section);
		return true;
	}

	internal static unsafe void CastChannelContextLockRelease(void* lockSection)
	{
		DeleteCriticalSection((_RTL_CRITICAL_SECTION*)lockSection);
		free(lockSection);
	}

	internal static unsafe void CastSocketReceiveCallback(_SQSocketSet* socketSet, int tag, byte* bytes, uint length, void* context)
	{
	}

	internal static unsafe void CastRTPSourceAddFrameToQueue(void* source, byte* bitstream, uint length, timeval* captureTime, int isAudio)
	{
		((CastRTPSource*)source)->queuedBytes += length;
	}

	internal static unsafe double CastRTPSourceStreamGetOutputBufferFill(void* source)
	{
		CastRTPSource* rtp = (CastRTPSource*)source;
		return rtp->capacity == 0 ? 0d : Math.Min(1d, (double)rtp->queuedBytes / rtp->capacity);
	}

	// Sends nothing: the stand-in receiver takes no mirrored packets.
	internal static unsafe int SQUDPServerSendTo(_SQUDPServer* server, byte* bytes, uint length, sockaddr* address, int addressLength)
	{
		return server == null ? -1 : (int)length;
	}
}

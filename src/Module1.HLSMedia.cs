/*
 * Holds the in-memory state behind HLS playback and the capture objects built on it.
 * Reference-counted media files keep a doubly linked list of segments, guarded by a critical
 * section inside each file, and segment buffers are freed only after any write in progress on them
 * finishes. An HLS server keeps an encode file queue and a client queue under its critical section
 * at offset 20, and a media file list under a second one at offset 220. Stopping the server
 * signals its worker conditions, waits for the HTTP and encode loops to exit, then empties both
 * queues. A media capture object wraps one server and passes its settings on to it when one
 * exists. Small helpers cover GUID comparison, string buffer access, a seekable in-memory I/O
 * buffer, size scaling and audio volume notifications.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Placement form of new: it ignores size and returns the caller's memory unchanged, so
	/// construction happens in storage the caller already owns.
	/// </summary>
	internal unsafe static void* @new(uint size, void* _Where, aj.__clr_placement_new_t placement)
	{
		return _Where;
	}

	/// <summary>
	/// Compares the two GUIDs as 16 raw bytes and stops at the first byte that differs. It returns
	/// 1 for equal and 0 otherwise, in the C convention.
	/// </summary>
	internal unsafe static int IsEqualGUID(_GUID* rguid1, _GUID* rguid2)
	{
		byte* left = (byte*)rguid1;
		byte* right = (byte*)rguid2;
		for (int i = 0; i < 16; i++)
		{
			if (left[i] != right[i])
			{
				return 0;
			}
		}
		return 1;
	}

	/// <summary>
	/// Turns the 0/1 result of IsEqualGUID into a bool.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GuidEquals(_GUID* guidOne, _GUID* guidOther)
	{
		return Module1.IsEqualGUID(guidOne, guidOther) != 0;
	}

	internal unsafe static void ExceptionPtrDestroy(std.exception_ptr* self)
	{
		Module1.__ExceptionPtrDestroy(self);
	}

	[SpecialName]
	internal unsafe static std.exception_ptr* ExceptionPtrAssign(std.exception_ptr* self, std.exception_ptr* _Rhs)
	{
		// Copies _Rhs into self and returns self, so calls can be chained the way assignment can.
		Module1.__ExceptionPtrCopy(self, _Rhs);
		return self;
	}

	/// <summary>
	/// Makes a copy that zeroes the int at offset 4 of self and takes only the first int from
	/// _Right; nothing else of _Right is copied.
	/// </summary>
	[SpecialName]
	internal unsafe static std._Iterator_base12* IteratorBaseCopy(std._Iterator_base12* self, std._Iterator_base12* _Right)
	{
		*(int*)((byte*)self + 4) = 0;
		*(int*)self = *(int*)_Right;
		return self;
	}

	/// <summary>
	/// Unlike IteratorBaseCopy, this leaves the int at offset 4 unchanged and copies only the first
	/// int.
	/// </summary>
	internal unsafe static std._Iterator_base12* IteratorBaseAssign(std._Iterator_base12* self, std._Iterator_base12* _Right)
	{
		*(int*)self = *(int*)_Right;
		return self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsWindows7OrGreater()
	{
		// Windows 7 reports itself as version 6.1, so this asks for at least 6.1 with service pack
		// 0.
		return Module1.IsWindowsVersionOrGreater(6, 1, 0);
	}

	internal unsafe static void AudioEndpointVolumeCallbackInit(APAudioEndpointVolumeCallback* self, _APAudioWinCapture* _systemAudio)
	{
		self->systemAudio = _systemAudio;
	}

	/// <summary>
	/// Returns 0 for any non-null notification and a fixed negative code for null; it does not read
	/// the data or pass it on.
	/// </summary>
	internal unsafe static int AudioEndpointVolumeCallbackOnNotify(APAudioEndpointVolumeCallback* self, AUDIO_VOLUME_NOTIFICATION_DATA* pNotify)
	{
		int result;
		if (pNotify != null)
		{
			result = 0;
		}
		else
		{
			result = -2147024809;
		}
		return result;
	}

	internal unsafe static IAudioEndpointVolumeCallback* AsAudioEndpointVolumeCallback(IAudioEndpointVolumeCallback* self)
	{
		return self;
	}

	internal unsafe static IUnknown* AsUnknown(IUnknown* self)
	{
		return self;
	}

	internal unsafe static void RegisterAudioEndpointVolumeCallbackExitHandler()
	{
		// Both registrations hand a static handler to _atexit_m so that it runs when the module
		// shuts down.
		Module1._atexit_m((delegate*<void>)(&Module1.AudioEndpointVolumeCallbackExitHandler));
	}

	internal unsafe static void RegisterAudioEndpointVolumeCallbackExitHandler2()
	{
		Module1._atexit_m((delegate*<void>)(&Module1.AudioEndpointVolumeCallbackExitHandler2));
	}

	internal unsafe static void APAudioCaptureMethodNoOp(_APAudioCaptureMethod* self)
	{
	}

	/// <summary>
	/// Reads the notification by offset: the muted flag at offset 16 and the master volume float at
	/// offset 20. When muted the stored scalar is 0.0; otherwise it is the volume, so a muted
	/// device at 0.8 volume still yields 0.0. Nothing changes unless muteEventReceiver is set.
	/// </summary>
	internal unsafe static void APAudioWinCaptureInformOfVolumeChange(_APAudioWinCapture* self, AUDIO_VOLUME_NOTIFICATION_DATA* pNotify)
	{
		if (self->muteEventReceiver)
		{
			self->muteVolumeScalar = (*(int*)((byte*)pNotify + 16) != 0) ? 0.0 : (double)(*(float*)((byte*)pNotify + 20));
		}
	}

	/// <summary>
	/// The field at offset 20 holds the string's reserved capacity in this layout. At 16 or more,
	/// the first field is a heap pointer to the characters; below 16 the characters are stored
	/// inline at the start of the object, so the object's own address is returned.
	/// </summary>
	internal unsafe static sbyte* StringGetPointer(std.basic_string* self)
	{
		sbyte* result = (sbyte*)self;
		if (*(uint*)((byte*)self + 20) >= 16u)
		{
			result = *(sbyte**)self;
		}
		return result;
	}

	/// <summary>
	/// Same rule as StringGetPointer, applied to the inner value object.
	/// </summary>
	internal unsafe static sbyte* StringBufferGetPointer(std._String_val* self)
	{
		sbyte* result = (sbyte*)self;
		if (*(uint*)((byte*)self + 20) >= 16u)
		{
			result = *(sbyte**)self;
		}
		return result;
	}

	/// <summary>
	/// True exactly when StringBufferGetPointer would follow the heap pointer.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool StringBufferIsLarge(std._String_val* self)
	{
		bool result;
		if (*(uint*)((byte*)self + 20) >= 16u)
		{
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	internal unsafe static sbyte* PassThroughString(sbyte* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static sbyte* strstr(sbyte* _String, sbyte* _SubString)
	{
		return Module1.FindSubstring(_String, _SubString);
	}

	internal static float ceilf(float _X)
	{
		return (float)Math.Ceiling(_X);
	}

	/// <summary>
	/// The counter changes under the file's own critical section at offset 436, so retains and
	/// releases from different threads do not lose updates. A null file is ignored.
	/// </summary>
	internal unsafe static void APHLSMediaFileRetain(_APHLSMediaFile* self)
	{
		if (self != null)
		{
			Module1.EnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)self + 436));
			self->retainCount += 1;
			Module1.LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)self + 436));
		}
	}

	/// <summary>
	/// Null files and files whose count is already zero are ignored. When the count reaches zero,
	/// the lock is left before APHLSMediaFileDestroy runs, because the critical section lives
	/// inside the file being destroyed.
	/// </summary>
	internal unsafe static void APHLSMediaFileRelease(_APHLSMediaFile* self)
	{
		if (self != null && self->retainCount > 0)
		{
			_RTL_CRITICAL_SECTION* pCriticalSection = (_RTL_CRITICAL_SECTION*)((byte*)self + 436);
			Module1.EnterCriticalSection(pCriticalSection);
			self->retainCount -= 1;
			if (self->retainCount == 0)
			{
				Module1.LeaveCriticalSection(pCriticalSection);
				Module1.APHLSMediaFileDestroy(self);
			}
			else
			{
				Module1.LeaveCriticalSection(pCriticalSection);
			}
		}
	}

	/// <summary>
	/// The new segment takes the file's current totalFramesDecodedByEncoder and streamOffset, so it
	/// records where encoding stood when it began. It is appended at the tail, reached by walking
	/// from frameBuffer, which costs time proportional to the segment count. The whole step runs
	/// under the file lock.
	/// </summary>
	internal unsafe static void APHLSMediaFileAddSegment(_APHLSMediaFile* self, double position, double duration, long startPTS, long startDTS, int startStreamIdx)
	{
		Module1.EnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)self + 436));
		_APHLSMediaSegment* ptr2 = Module1.APHLSMediaSegmentCreate(position, duration);
		ptr2->firstDecodedPacketPTS = startPTS;
		ptr2->firstDecodedPacketDTS = startDTS;
		ptr2->firstDecodedPacketStreamIdx = startStreamIdx;
		ptr2->totalFramesDecodedByEncoder = self->totalFramesDecodedByEncoder;
		ptr2->streamOffset = self->streamOffset;
		_APHLSMediaSegment* ptr = self->frameBuffer;
		if (ptr == null)
		{
			self->frameBuffer = ptr2;
			ptr2->prev = null;
		}
		else
		{
			_APHLSMediaSegment* ptr3 = ptr;
			while (ptr3->next != null)
			{
				ptr3 = ptr3->next;
			}
			ptr3->next = ptr2;
			ptr2->prev = ptr3;
		}
		Module1.LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)self + 436));
	}

	/// <summary>
	/// Walks next links from the head. Index 0 returns the head; for A,B,C, index 2 steps to B
	/// (count 1) and then C (count 2), and returns C. An index past the end, or a negative one,
	/// which the count never equals, runs off the list and returns null. It takes no lock, so
	/// callers that need consistency hold the file lock, as APHLSMediaFileFreeSegmentBuffer does.
	/// </summary>
	internal unsafe static _APHLSMediaSegment* APHLSMediaFileGetSegment(_APHLSMediaFile* self, int segmentIdx)
	{
		if (self == null)
		{
			return null;
		}
		_APHLSMediaSegment* ptr = self->frameBuffer;
		int num = 0;
		if (0 != segmentIdx)
		{
			while (ptr != null)
			{
				ptr = ptr->next;
				num++;
				if (num == segmentIdx)
				{
					break;
				}
			}
		}
		return ptr;
	}

	/// <summary>
	/// Returns the first segment with position &lt;= time &lt;= position + duration. Both bounds
	/// are inclusive, so a time exactly on the boundary between two segments matches the earlier
	/// one. Returns null for an empty list or when no segment covers the time.
	/// </summary>
	internal unsafe static _APHLSMediaSegment* APHLSMediaFileGetSegmentContainingTime(_APHLSMediaFile* self, double time)
	{
		if (self == null)
		{
			return null;
		}
		_APHLSMediaSegment* ptr = self->frameBuffer;
		if (ptr != null)
		{
			double position;
			while (!(((position = ptr->position) <= time) && time <= ptr->duration + position))
			{
				ptr = ptr->next;
				if (ptr == null)
				{
					return ptr;
				}
			}
		}
		return ptr;
	}

	internal unsafe static void APHLSMediaFileFreeSegmentBuffer(_APHLSMediaFile* self, int segmentIdx, _APHLSMediaSegment* segment, [MarshalAs(UnmanagedType.U1)] bool freeExternalSubtitleData)
	{
		Module1.EnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)self + 436));
		// A segmentIdx of -1 means use the segment argument as given; any other index replaces it
		// with the segment found at that index.
		if (segmentIdx != -1)
		{
			segment = Module1.APHLSMediaFileGetSegment(self, segmentIdx);
		}
		if (segment == null)
		{
			Module1.LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)self + 436));
			return;
		}
		// The buffer must not be freed while a writer is filling it. The code waits on the
		// condition at offset 460 with the file lock and checks the flag again after each wake.
		if (segment->isCurrentlyWriting)
		{
			_SQCondition* writeCondition = (_SQCondition*)((byte*)self + 460);
			do
			{
				Module1._SQConditionWait(writeCondition, (_RTL_CRITICAL_SECTION*)((byte*)self + 436));
			}
			while (segment->isCurrentlyWriting);
		}
		// Marks the playlist text as pending again and subtracts this segment's share from the
		// file's m3u8BufferLength, so the file total stays equal to the sum over written segments.
		if (segment->m3u8Written)
		{
			segment->m3u8Written = false;
			segment->m3u8WritePending = true;
			Module1.av_free(segment->m3u8Data);
			segment->m3u8Data = 0;
			self->m3u8BufferLength -= segment->m3u8BufferLength;
			segment->m3u8BufferLength = 0;
		}
		// Sixteen slots are walked together. The segment keeps buffer addresses as 32-bit ints
		// starting at offset 148, with a parallel int array 16 entries later. The file keeps one
		// int per slot starting at offset 136.
		int* ptr = (int*)((byte*)segment + 148);
		int* ptr2 = (int*)((byte*)self + 136);
		for (int i = 16; i > 0; i--)
		{
			// A slot is cleared only when the file's matching entry is non-negative, or when
			// freeExternalSubtitleData forces it. Clearing frees the buffer and zeroes both its
			// address and its parallel entry.
			if (*ptr2 >= 0 || freeExternalSubtitleData)
			{
				int num3 = *ptr;
				if (num3 != 0)
				{
					Module1.free((void*)num3);
					*ptr = 0;
				}
				ptr[16] = 0;
			}
			ptr2++;
			ptr++;
		}
		Module1.LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)self + 436));
	}

	/// <summary>
	/// Empty log sink: any message passed here is dropped.
	/// </summary>
	internal unsafe static void av_hls_log_callback(void* unnamed0, int unnamed1, sbyte* unnamed2, sbyte* unnamed3)
	{
	}

	/// <summary>
	/// The 16-byte block holds the buffer pointer, sizeAllocated, writeOffset and position. Calling
	/// av_realloc with a null pointer allocates a fresh buffer of initialBufferSize bytes. Writing
	/// and reading both start at 0.
	/// </summary>
	internal unsafe static _APHLSAVIOBuffer* APHLSAVIOBufferCreate(int initialBufferSize)
	{
		_APHLSAVIOBuffer* ptr = (_APHLSAVIOBuffer*)Module1.malloc(16u);
		ptr->buffer = Module1.av_realloc(0, (uint)initialBufferSize);
		ptr->sizeAllocated = initialBufferSize;
		ptr->writeOffset = 0;
		ptr->position = 0;
		return ptr;
	}

	/// <summary>
	/// A nonzero preserverBuffer leaves the data buffer allocated, because the caller has taken it
	/// over. The 16-byte descriptor is always freed.
	/// </summary>
	internal unsafe static void APHLSAVIOBufferDestroy(_APHLSAVIOBuffer* buffer, byte preserverBuffer)
	{
		uint buffer2 = (uint)buffer->buffer;
		if (buffer2 != 0U && preserverBuffer == 0)
		{
			Module1.free((void*)buffer2);
		}
		Module1.free((void*)buffer);
	}

	/// <summary>
	/// Seek callback whose opaque is the buffer descriptor. whence 0 is absolute, 1 is relative to
	/// position and 2 is relative to writeOffset. The target must lie in [0, writeOffset), and
	/// anything outside gives -22 and leaves position unchanged. With writeOffset 100, whence 2
	/// with pos -10 moves to 90, while pos 0 is rejected. An empty buffer rejects every seek. Any
	/// other whence returns 0 and moves nothing.
	/// </summary>
	internal unsafe static long APHLSAVIOBufferSeek(void* opaque, long pos, int whence)
	{
		_APHLSAVIOBuffer* buffer = (_APHLSAVIOBuffer*)opaque;
		if (whence == 1)
		{
			long num = buffer->position + pos;
			if (num < 0L || num >= (long)(uint)buffer->writeOffset)
			{
				return -22L;
			}
			int num2 = (int)num;
			buffer->position = num2;
			return (long)num2;
		}
		else if (whence == 2)
		{
			long num3 = (long)(uint)buffer->writeOffset + pos;
			if (num3 < 0L || num3 >= (long)(uint)buffer->writeOffset)
			{
				return -22L;
			}
			int num4 = (int)num3;
			buffer->position = num4;
			return (long)num4;
		}
		else
		{
			if (whence != 0)
			{
				return 0L;
			}
			if (pos < 0L || pos >= (long)(uint)buffer->writeOffset)
			{
				return -22L;
			}
			int num5 = (int)pos;
			buffer->position = num5;
			return (long)num5;
		}
	}

	/// <summary>
	/// Uses the smaller of the two ratios, so the result fits inside both limits and keeps the
	/// aspect ratio. For a 1000x500 source and 640x640 limits, the ratios are 1.28 for height and
	/// 0.64 for width; 0.64 gives 640x320.
	/// </summary>
	internal unsafe static void APHLSServerGetScaledSize(_APHLSServer* self, int scrWidth, int scrHeight, int maxWith, int maxHeight, int* scaledWith, int* scaledHeight)
	{
		float num2;
		float num = (float)maxHeight / (float)scrHeight;
		float num3 = (float)maxWith / (float)scrWidth;
		if (num < num3)
		{
			num2 = num;
		}
		else
		{
			num2 = num3;
		}
		*scaledWith = (int)((double)(float)scrWidth * (double)num2) & -4;
		*scaledHeight = (int)((double)(float)scrHeight * (double)num2) & 268435452;
	}

	/// <summary>
	/// Scans the whole encode queue under the lock at offset 20 without stopping at a match, so
	/// duplicate tags yield the last one. The returned file is not retained.
	/// </summary>
	internal unsafe static _APHLSMediaFile* APHLSServerInitializeQueueHasQueuedFileForTag(_APHLSServer* self, uint fileTag)
	{
		_RTL_CRITICAL_SECTION* pCriticalSection = (_RTL_CRITICAL_SECTION*)((byte*)self + 20);
		Module1.EnterCriticalSection(pCriticalSection);
		_APHLSMediaFile* ptr = null;
		_APHLSMediaFile* ptr2 = ptr;
		_SQList* ptr3 = self->encodeFileQueue;
		if (ptr3 != null)
		{
			do
			{
				_APHLSMediaFile* ptr4 = (_APHLSMediaFile*)ptr3->value;
				ptr2 = ((ptr4->fileTag == (int)fileTag) ? ptr4 : ptr2);
				ptr3 = ptr3->next;
			}
			while (ptr3 != null);
			ptr = ptr2;
		}
		Module1.LeaveCriticalSection(pCriticalSection);
		return ptr;
	}

	/// <summary>
	/// Only flags the first queued file with the same tag as unRegistered; the entry stays in the
	/// queue for the encode side to handle.
	/// </summary>
	internal unsafe static void APHLSServerInitializeQueueUnregisterFile(_APHLSServer* self, _APHLSMediaFile* mediaFile)
	{
		_RTL_CRITICAL_SECTION* pCriticalSection = (_RTL_CRITICAL_SECTION*)((byte*)self + 20);
		Module1.EnterCriticalSection(pCriticalSection);
		_SQList* ptr = self->encodeFileQueue;
		if (ptr != null)
		{
			int fileTag = mediaFile->fileTag;
			while (ptr != null)
			{
				_APHLSMediaFile* value = (_APHLSMediaFile*)ptr->value;
				if (value->fileTag == fileTag)
				{
					value->unRegistered = true;
					break;
				}
				ptr = ptr->next;
			}
		}
		Module1.LeaveCriticalSection(pCriticalSection);
	}

	/// <summary>
	/// Loops until either the int at offset 28 of the file equals 4 or the file is no longer in the
	/// encode queue. While the file is queued, it waits on the condition at offset 124 under the
	/// queue lock and then checks both conditions again.
	/// </summary>
	internal unsafe static void APHLSServerInitializeQueueWaitForFile(_APHLSServer* self, _APHLSMediaFile* mediaFile)
	{
		int* ptr = (int*)((byte*)mediaFile + 28);
		byte b;
		do
		{
			b = 0;
			_RTL_CRITICAL_SECTION* pCriticalSection = (_RTL_CRITICAL_SECTION*)((byte*)self + 20);
			Module1.EnterCriticalSection(pCriticalSection);
			if (*ptr == 4)
			{
				Module1.LeaveCriticalSection(pCriticalSection);
				return;
			}
			for (_SQList* ptr2 = self->encodeFileQueue; ptr2 != null; ptr2 = ptr2->next)
			{
				if (ptr2->value == mediaFile)
				{
					b = 1;
					Module1._SQConditionWait((_SQCondition*)((byte*)self + 124), pCriticalSection);
					break;
				}
			}
			Module1.LeaveCriticalSection(pCriticalSection);
		}
		while (b != 0);
	}

	/// <summary>
	/// Stops the server first, so its loops have exited before anything is freed. It then releases
	/// the file held at offset 244 and frees the server.
	/// </summary>
	internal unsafe static void APHLSServerDestroy(_APHLSServer* self)
	{
		Module1.APHLSServerStop(self);
		_APHLSMediaFile** num = (_APHLSMediaFile**)((byte*)self + 244);
		if (*num != null)
		{
			Module1.APHLSMediaFileRelease(*num);
			*num = null;
		}
		Module1.free((void*)self);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool APHLSServerStop(_APHLSServer* self)
	{
		// Cleared before the signals, so a loop that wakes sees that it must stop.
		self->runEncodeLoop = false;
		Module1.EnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)self + 20));
		// Wakes every waiter on the conditions at 84, 164 (signalled twice) and 44, so no loop
		// stays blocked and the exit events below can be set.
		Module1._SQConditionSignal((_SQCondition*)((byte*)self + 84));
		_SQCondition* ptr = (_SQCondition*)((byte*)self + 164);
		Module1._SQConditionSignal(ptr);
		Module1._SQConditionSignal((_SQCondition*)((byte*)self + 44));
		Module1._SQConditionSignal(ptr);
		Module1.LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)self + 20));
		// Both waits use the maximum timeout, so this blocks until the HTTP and encode loops have
		// both exited. The queues are freed only after that, so no loop touches them afterwards.
		Module1.WaitForSingleObject(self->httpRunloopExitEvent, uint.MaxValue);
		Module1.WaitForSingleObject(self->encodeEventLoopExitEvent, uint.MaxValue);
		Module1.EnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)self + 20));
		_SQList* ptr2 = self->encodeFileQueue;
		// SQListRemove returns the new head, so each pass releases the front file and drops it
		// until the queue is empty.
		while (ptr2 != null)
		{
			Module1.APHLSMediaFileRelease((_APHLSMediaFile*)ptr2->value);
			ptr2 = Module1.SQListRemove(self->encodeFileQueue, ptr2->value);
			self->encodeFileQueue = ptr2;
		}
		// For each queued transcode, frees every progress listener with its buffer, then deletes
		// the transcode's critical section and frees the transcode itself.
		_SQList* ptr4 = self->clientQueue;
		while (ptr4 != null)
		{
			_APHLSQueuedTranscode* value = (_APHLSQueuedTranscode*)ptr4->value;
			_RTL_CRITICAL_SECTION* pCriticalSection = (_RTL_CRITICAL_SECTION*)((byte*)value + 24);
			Module1.EnterCriticalSection(pCriticalSection);
			_SQList* ptr6 = value->progressListeners;
			while (ptr6 != null)
			{
				_APHLSTranscodeProgressListener* value2 = (_APHLSTranscodeProgressListener*)ptr6->value;
				Module1.free((void*)value2->buffer);
				Module1.free((void*)value2);
				ptr6 = Module1.SQListRemove(value->progressListeners, ptr6->value);
				value->progressListeners = ptr6;
			}
			Module1.LeaveCriticalSection(pCriticalSection);
			Module1.DeleteCriticalSection(pCriticalSection);
			Module1.free((void*)value);
			ptr4 = Module1.SQListRemove(self->clientQueue, ptr4->value);
			self->clientQueue = ptr4;
		}
		Module1.LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)self + 20));
		_APHLSMediaFile** currentMediaFile = (_APHLSMediaFile**)((byte*)self + 212);
		if (*currentMediaFile != null)
		{
			Module1.APHLSMediaFileRelease(*currentMediaFile);
			*currentMediaFile = null;
		}
		// Returns true only when a socket set was open and has now been closed, so a second call
		// returns false.
		_SQSocketSet** socketSet = (_SQSocketSet**)((byte*)self + 4);
		if (*socketSet != null)
		{
			Module1.SocketSetClose(*socketSet);
			*socketSet = null;
			return true;
		}
		return false;
	}

	internal unsafe static _APHLSMediaFile* APHLSServerMediaFileForTag(_APHLSServer* self, uint fileTag, [MarshalAs(UnmanagedType.U1)] bool @lock)
	{
		_APHLSMediaFile* ptr = null;
		if (@lock)
		{
			Module1.EnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)self + 220));
		}
		for (_SQList* ptr2 = self->mediaFileList; ptr2 != null; ptr2 = ptr2->next)
		{
			_APHLSMediaFile* ptr3 = (_APHLSMediaFile*)ptr2->value;
			if (ptr3->fileTag == (int)fileTag)
			{
				ptr = ptr3;
				break;
			}
		}
		if (@lock)
		{
			Module1.LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)self + 220));
		}
		return ptr;
	}

	internal unsafe static void APHLSServerSetPRD(_APHLSServer* self, int prd)
	{
		self->prd = prd;
	}

	internal unsafe static void APHLSServerSetExcludeIntermission(_APHLSServer* self, [MarshalAs(UnmanagedType.U1)] bool excludeIntermission)
	{
		self->excludeIntermission = excludeIntermission;
	}

	internal unsafe static void APHLSServerSetTranscodeQuality(_APHLSServer* self, int quality)
	{
		self->transcodeQuality = quality;
	}

	internal unsafe static void APHLSServerSetPreviewSegmentsEnabled(_APHLSServer* self, [MarshalAs(UnmanagedType.U1)] bool enabled)
	{
		self->previewSegmentsEnabled = enabled;
	}

	internal unsafe static void APHLSServerSetEnableHardwareAcceleration(_APHLSServer* self, [MarshalAs(UnmanagedType.U1)] bool enable)
	{
		self->useHWAccel = enable;
	}

	internal unsafe static void APHLSServerSetSubtitleMode(_APHLSServer* self, APHLSSubtitleMode subtitleMode)
	{
		self->subtitleMode = (int)subtitleMode;
	}

	/// <summary>
	/// The new string is stored before the old one is released, so the field never points at a
	/// released object.
	/// </summary>
	internal unsafe static void APHLSServerSetSubtitleLanguage(_APHLSServer* self, sbyte* lang)
	{
		_SQString* ptr = self->subtitleLanguage;
		self->subtitleLanguage = Module1.SQStringWithCString(lang, 0u);
		if (ptr != null)
		{
			Module1.SQObjectRelease((void*)ptr);
		}
	}

	internal unsafe static void APHLSServerSetInitialPosition(_APHLSServer* self, double position)
	{
		self->initialPosition = position;
	}

	internal unsafe static APHLSSubtitleMode APHLSServerGetSubtitleMode(_APHLSServer* self)
	{
		return (APHLSSubtitleMode)self->subtitleMode;
	}

	internal unsafe static void APHLSServerSet4KMode(_APHLSServer* self, APHLS4KMode mode)
	{
		if (self->mode4K != (int)mode)
		{
			self->mode4K = (int)mode;
		}
	}

	internal unsafe static APHLS4KMode APHLSServerGet4KMode(_APHLSServer* self)
	{
		return (APHLS4KMode)self->mode4K;
	}

	/// <summary>
	/// The current file at offset 212 is cleared before its release so the field never holds a
	/// freed pointer. Each listed file is then flagged in the encode queue and released. The lock
	/// at offset 20 is taken inside the one at 220, which sets that lock order.
	/// </summary>
	internal unsafe static void APHLSServerRemoveAllMediaFiles(_APHLSServer* self)
	{
		_APHLSMediaFile** ptr = (_APHLSMediaFile**)((byte*)self + 212);
		_APHLSMediaFile* ptr2 = *ptr;
		if (ptr2 != null)
		{
			*ptr = null;
			ptr2->unRegistered = true;
			Module1.APHLSMediaFileRelease(ptr2);
		}
		_RTL_CRITICAL_SECTION* ptr3 = (_RTL_CRITICAL_SECTION*)((byte*)self + 220);
		Module1.EnterCriticalSection(ptr3);
		for (_SQList* ptr4 = self->mediaFileList; ptr4 != null; ptr4 = ptr4->next)
		{
			_APHLSMediaFile* value = (_APHLSMediaFile*)ptr4->value;
			Module1.APHLSServerInitializeQueueUnregisterFile(self, value);
			Module1.APHLSMediaFileRelease(value);
		}
		Module1.SQListDestroy(self->mediaFileList);
		self->mediaFileList = null;
		Module1.LeaveCriticalSection(ptr3);
	}

	internal unsafe static void HttpSocketEventCallback(_SQSocketSet* socketSet, int tag, void* context)
	{
	}

	internal unsafe static void HttpSocketPasswordCallback(_SQSocketSet* socketSet, int tag, sbyte* passwordBuffer, int bufferLength, [MarshalAs(UnmanagedType.U1)] bool retrying, void* context)
	{
	}

	internal unsafe static void HttpSocketDataSentCallback(_SQSocketSet* socketSet, int tag, int sendTag, uint bytesSent, void* context)
	{
	}

	internal unsafe static long time64(long* _Time)
	{
		return Module1._time64(_Time);
	}

	/// <summary>
	/// Stops first, then destroys the server. Each owned object at fileURL and offsets 44, 84 and
	/// 48 has its field cleared before it is released, and the capture itself is freed last.
	/// </summary>
	internal unsafe static void APMediaCaptureDestroy(_APMediaCapture* mediaCapture)
	{
		Module1.APMediaCaptureStop(mediaCapture);
		Module1.APHLSServerDestroy(mediaCapture->server);
		_SQString* fileURL = mediaCapture->fileURL;
		if (fileURL != null)
		{
			mediaCapture->fileURL = null;
			Module1.SQObjectRelease((void*)fileURL);
		}
		void** subURLs = (void**)((byte*)mediaCapture + 44);
		if (*subURLs != null)
		{
			void* value = *subURLs;
			*subURLs = null;
			Module1.SQObjectRelease(value);
		}
		void** pendingSubURLs = (void**)((byte*)mediaCapture + 84);
		if (*pendingSubURLs != null)
		{
			void* value2 = *pendingSubURLs;
			*pendingSubURLs = null;
			Module1.SQObjectRelease(value2);
		}
		void** extraObject = (void**)((byte*)mediaCapture + 48);
		if (*extraObject != null)
		{
			void* value3 = *extraObject;
			*extraObject = null;
			Module1.SQObjectRelease(value3);
		}
		Module1.free((void*)mediaCapture);
	}

	/// <summary>
	/// Does nothing unless running. After the pending object at offset 84 is released, the object
	/// at 44 moves into 84 and 44 is cleared. The current sub-URLs thus become the pending ones and
	/// are not released.
	/// </summary>
	internal unsafe static void APMediaCaptureStop(_APMediaCapture* self)
	{
		if (self->running)
		{
			self->running = false;
			Module1.APHLSServerStop(self->server);
			_APMediaPlaylist* mediaPlaylist = self->mediaPlaylist;
			if (mediaPlaylist != null)
			{
				Module1.APMediaPlaylistStop(mediaPlaylist);
			}
			_SQString* fileURL = self->fileURL;
			if (fileURL != null)
			{
				self->fileURL = null;
				Module1.SQObjectRelease((void*)fileURL);
			}
			void** pendingSubURLs = (void**)((byte*)self + 84);
			if (*pendingSubURLs != null)
			{
				void* value = *pendingSubURLs;
				*pendingSubURLs = null;
				Module1.SQObjectRelease(value);
			}
			void** subURLs = (void**)((byte*)self + 44);
			*pendingSubURLs = *subURLs;
			*subURLs = null;
		}
	}

	/// <summary>
	/// The setting is kept on the capture even without a server; it reaches a server only if one
	/// exists now.
	/// </summary>
	internal unsafe static void APMediaCaptureSetUseHardwareAcceleration(_APMediaCapture* self, [MarshalAs(UnmanagedType.U1)] bool useHardwareAcceleration)
	{
		self->useHWEncode = useHardwareAcceleration;
		_APHLSServer* server = self->server;
		if (server != null)
		{
			Module1.APHLSServerSetEnableHardwareAcceleration(server, useHardwareAcceleration);
		}
	}

	/// <summary>
	/// Always reports success, whatever the state.
	/// </summary>
	internal unsafe static byte APMediaCaptureIsOK(_APMediaCapture* self)
	{
		return 1;
	}

	internal unsafe static byte APMediaCaptureIsRunning(_APMediaCapture* self)
	{
		return self->running ? (byte)1 : (byte)0;
	}

	internal unsafe static void APMediaCaptureSetEncoderQuality(_APMediaCapture* self, int quality)
	{
		self->transcodeQuality = quality;
		_APHLSServer* server = self->server;
		if (server != null)
		{
			Module1.APHLSServerSetTranscodeQuality(server, quality);
		}
	}

	internal unsafe static int APMediaCaptureGetEncoderQuality(_APMediaCapture* self)
	{
		return self->transcodeQuality;
	}

	internal unsafe static void APMediaCaptureSetResourcePath(_APMediaCapture* self, sbyte* path)
	{
		_APHLSServer* server = self->server;
		if (server != null)
		{
			Module1.APHLSServerSetResourcePath(server, path);
		}
	}

	internal unsafe static void APMediaCaptureSetPRD(_APMediaCapture* self, int prd)
	{
		_APHLSServer* server = self->server;
		if (server != null)
		{
			Module1.APHLSServerSetPRD(server, prd);
		}
	}

	internal unsafe static void APMediaCaptureSetExcludeIntermission(_APMediaCapture* self, [MarshalAs(UnmanagedType.U1)] bool excludeIntermission)
	{
		_APHLSServer* server = self->server;
		if (server != null)
		{
			Module1.APHLSServerSetExcludeIntermission(server, excludeIntermission);
		}
	}

	/// <summary>
	/// Without a server this returns mode 0.
	/// </summary>
	internal unsafe static APMediaCaptureSubtitleMode APMediaCaptureGetSubtitleMode(_APMediaCapture* self)
	{
		_APHLSServer* server = self->server;
		if (server != null)
		{
			return (APMediaCaptureSubtitleMode)Module1.APHLSServerGetSubtitleMode(server);
		}
		return (APMediaCaptureSubtitleMode)0;
	}

	internal unsafe static void APMediaCaptureSetAlwaysTranscodeVideo(_APMediaCapture* self, [MarshalAs(UnmanagedType.U1)] bool transcode)
	{
		_APHLSServer* server = self->server;
		if (server != null)
		{
			Module1.APHLSServerSetAlwaysTranscodeVideo(server, transcode);
		}
	}

	internal unsafe static void APMediaCaptureSet4KMode(_APMediaCapture* self, APHLS4KMode mode)
	{
		if (self != null)
		{
			_APHLSServer* server = self->server;
			if (server != null)
			{
				Module1.APHLSServerSet4KMode(server, mode);
			}
		}
	}

	/// <summary>
	/// Returns mode 1 when there is no capture or no server.
	/// </summary>
	internal unsafe static APHLS4KMode APMediaCaptureGet4KMode(_APMediaCapture* self)
	{
		if (self != null)
		{
			_APHLSServer* server = self->server;
			if (server != null)
			{
				return Module1.APHLSServerGet4KMode(server);
			}
		}
		return (APHLS4KMode)1;
	}

	internal unsafe static void APMediaCaptureSetMaxResolution(_APMediaCapture* self, int width, int height)
	{
		if (self != null)
		{
			_APHLSServer* server = self->server;
			if (server != null)
			{
				Module1.APHLSServerSetMaxResolution(server, width, height);
			}
		}
	}

	/// <summary>
	/// Advances the playlist, ignoring the file it returns, and restarts playback; StartPlaylist
	/// picks up the new current file.
	/// </summary>
	internal unsafe static void APMediaCapturePlayNext(_APMediaCapture* self)
	{
		_APMediaPlaylist* mediaPlaylist = self->mediaPlaylist;
		if (mediaPlaylist != null)
		{
			Module1.APMediaPlaylistGetNextMediaFile(mediaPlaylist);
			Module1.APMediaCaptureStartPlaylist(self);
		}
	}

	internal unsafe static _APMediaPlaylist* APMediaCaptureGetMediaPlaylist(_APMediaCapture* self)
	{
		return self->mediaPlaylist;
	}

	internal unsafe static _SQString* APMediaCaptureGetMediaURL(_APMediaCapture* self)
	{
		return self->fileURL;
	}

	internal unsafe static double APMediaCaptureGetInitialPosition(_APMediaCapture* self)
	{
		return self->initialPosition;
	}

	internal unsafe static double APMediaCaptureGetDuration(_APMediaCapture* self)
	{
		return self->duration;
	}

	/// <summary>
	/// nextStartPosition follows initialPosition only when the value actually changes; setting the
	/// same value again leaves it alone.
	/// </summary>
	internal unsafe static void APMediaCaptureSetInitialPosition(_APMediaCapture* self, double initialPosition)
	{
		if (self->initialPosition != initialPosition)
		{
			self->initialPosition = initialPosition;
			self->nextStartPosition = initialPosition;
		}
	}
}

/*
 * Bridges a native mirroring library and managed code. The enumerator helpers read and write
 * fields of a _SQMDNSEnumerate at fixed byte offsets. Those that touch the device lists or the
 * byte at offset 24 do so inside the critical section at offset 60, and the browse timer is read
 * under the one at offset 84. The hash helpers fold device data into a caller-owned 64-bit
 * accumulator one byte at a time. Native callbacks arrive with a context pointer that is turned
 * back into a GCHandle, and its target's callback object then receives managed strings and
 * SQMDNSService wrappers.
 */
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Collapses the cast states into four audio states. The four connecting variants all become
	/// connecting, unknown and disconnecting map to themselves, and any other value falls through
	/// to ready.
	/// </summary>
	internal static _audio_state APNCCastMirroringState2APNCAudioState(APNCCastMirroringState mirroringState)
	{
		if (APNCCastMirroringState.APNCCastMirroringStateUnknown == mirroringState)
		{
			return _audio_state.APNC_AUDIO_STATE_UNKNOWN;
		}
		if (APNCCastMirroringState.APNCCastMirroringStateConnecting == mirroringState)
		{
			return _audio_state.APNC_AUDIO_STATE_CONNECTING;
		}
		if (APNCCastMirroringState.APNCCastMirroringStateScreenConnecting == mirroringState)
		{
			return _audio_state.APNC_AUDIO_STATE_CONNECTING;
		}
		if (APNCCastMirroringState.APNCCastMirroringStateAudioConnecting == mirroringState)
		{
			return _audio_state.APNC_AUDIO_STATE_CONNECTING;
		}
		if (APNCCastMirroringState.APNCCastMirroringStateAudioAndScreenConnecting == mirroringState)
		{
			return _audio_state.APNC_AUDIO_STATE_CONNECTING;
		}
		if (APNCCastMirroringState.APNCCastMirroringStateDisconnecting == mirroringState)
		{
			return _audio_state.APNC_AUDIO_STATE_DISCONNECTING;
		}
		return _audio_state.APNC_AUDIO_STATE_READY;
	}

	/// <summary>
	/// A null pointer does nothing. Any other pointer is passed to free and must not be used
	/// afterwards.
	/// </summary>
	internal unsafe static void SQMDNSEnumerateDestroy(_SQMDNSEnumerate* self)
	{
		if (self != null)
		{
			free((void*)self);
		}
	}

	/// <summary>
	/// Clears the byte at offset 24 while holding the critical section at offset 60.
	/// _SQMDNSEnumerateRemoveAllServices holds the same lock while it empties the device lists.
	/// </summary>
	internal unsafe static void SQMDNSEnumerateResetListFlag(_SQMDNSEnumerate* self)
	{
		_RTL_CRITICAL_SECTION* listLock = (_RTL_CRITICAL_SECTION*)((long)self + 60);
		EnterCriticalSection(listLock);
		*(sbyte*)((long)self + 24) = 0;
		LeaveCriticalSection(listLock);
	}

	/// <summary>
	/// Acts only when the flag stored at offset 8 differs from isVisible, so repeating a value does
	/// nothing. Switching to visible also clears the byte at offset 24 under the offset-60 lock,
	/// exactly as SQMDNSEnumerateResetListFlag does. Switching to hidden leaves that byte alone.
	/// </summary>
	internal unsafe static void SQMDNSEnumerateSetIsListVisible(_SQMDNSEnumerate* self, [MarshalAs(UnmanagedType.U1)] bool isVisible)
	{
		if (*(byte*)((long)self + 8) != (isVisible ? 1 : 0))
		{
			*(bool*)((long)self + 8) = isVisible;
			if (isVisible)
			{
				_RTL_CRITICAL_SECTION* listLock = (_RTL_CRITICAL_SECTION*)((long)self + 60);
				EnterCriticalSection(listLock);
				*(sbyte*)((long)self + 24) = 0;
				LeaveCriticalSection(listLock);
			}
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SQMDNSEnumerateIsRunning(_SQMDNSEnumerate* self)
	{
		sbyte result;
		// Any nonzero first byte counts as running, so both 1 and 255 give true.
		if (*(byte*)self == 0)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SQMDNSEnumerateGetIsMdnsResponderServiceRunning(_SQMDNSEnumerate* self)
	{
		// Any nonzero byte at offset 6 gives true.
		return *(byte*)((long)self + 6) != 0;
	}

	/// <summary>
	/// This setter writes one bool byte at offset 164 with no check. The two setters like it write
	/// offsets 165 and 166 the same way.
	/// </summary>
	internal unsafe static void SQMDNSEnumerateSetSaveMDNSRecordInAPDevice(_SQMDNSEnumerate* self, [MarshalAs(UnmanagedType.U1)] bool save)
	{
		*(bool*)((long)self + 164) = save;
	}

	internal unsafe static void SQMDNSEnumerateSetResolveIPAddressInBrowse(_SQMDNSEnumerate* self, [MarshalAs(UnmanagedType.U1)] bool resolveIp)
	{
		*(bool*)((long)self + 165) = resolveIp;
	}

	internal unsafe static void SQMDNSEnumerateSetBrowseTimeInterval(_SQMDNSEnumerate* self, double timeInterval)
	{
		// Zero and negative intervals are ignored and leave the value stored at offset 120 as it
		// was. A value such as 2.5 is stored as given.
		if (!(timeInterval <= 0.0))
		{
			*(double*)((long)self + 120) = timeInterval;
		}
	}

	internal unsafe static double SQMDNSEnumerateGetBrowseProgressDuration(_SQMDNSEnumerate* self)
	{
		// The timer slot at offset 128 is read and used while the offset-84 lock is held. When
		// that slot is zero no duration is asked for, and -1 is returned.
		double result = -1.0;
		_RTL_CRITICAL_SECTION* timerLock = (_RTL_CRITICAL_SECTION*)((long)self + 84);
		EnterCriticalSection(timerLock);
		uint timer = (uint)(*(int*)((long)self + 128));
		if (timer != 0u)
		{
			result = SQTimerGetDurationSinceStart((_SQTimer*)timer);
		}
		LeaveCriticalSection(timerLock);
		return result;
	}

	internal unsafe static void SQMDNSEnumerateDisableDeviceIDNormalization(_SQMDNSEnumerate* self, [MarshalAs(UnmanagedType.U1)] bool disable)
	{
		*(bool*)((long)self + 166) = disable;
	}

	internal unsafe static void SQMDNSEnumerateStop(_SQMDNSEnumerate* self)
	{
		SQMDNSEnumerateStopInternal(self, 1);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SQMDNSParseMirroringMDNSRecordData(__APDevice* device, _SQData* txt)
	{
		// Returns false without parsing when either the TXT data or the device is null. Otherwise
		// the raw bytes and their length go to the parser, and its result is returned.
		if (txt != null && device != null)
		{
			return _SQMDNSParseMirroringMDNSRecord(device, (void*)SQDataGetBytes(txt), SQDataGetLength(txt));
		}
		return false;
	}

	/// <summary>
	/// Sets the device's byte at offset 169 to 1 and records self in the device's slot at offset
	/// 160. It then appends the device to the list that self keeps at offset 160. The head returned
	/// by SQListAppend is written back, so the first append, made to a null list, is kept.
	/// </summary>
	internal unsafe static void SQMDNSResolveDeviceTxtRecord(_SQMDNSEnumerate* self, __APDevice* device)
	{
		*(sbyte*)((long)device + 169) = 1;
		*(int*)((long)device + 160) = (int)self;
		*(int*)((long)self + 160) = (int)SQListAppend((_SQList*)(*(int*)((long)self + 160)), (void*)device, 272u);
	}

	/// <summary>
	/// Empties five device lists, at offsets 140, 148, 152, 144 and 136 in that order, all while
	/// holding the offset-60 lock. Each pass takes the head device, removes it, stores the
	/// shortened list back into self and only then releases the device. A list of three devices
	/// takes three passes, and a null list is skipped.
	/// </summary>
	internal unsafe static void _SQMDNSEnumerateRemoveAllServices(_SQMDNSEnumerate* self)
	{
		_RTL_CRITICAL_SECTION* listLock = (_RTL_CRITICAL_SECTION*)((long)self + 60);
		EnterCriticalSection(listLock);
		_SQList* airPlayDevices = (_SQList*)(*(int*)((long)self + 140));
		if (airPlayDevices != null)
		{
			do
			{
				__APDevice* device = (__APDevice*)(*(int*)airPlayDevices);
				_SQList* remaining = SQListRemove(airPlayDevices, device);
				*(int*)((long)self + 140) = (int)remaining;
				airPlayDevices = remaining;
				APDeviceRelease(device);
			}
			while (airPlayDevices != null);
		}
		_SQList* reflectorDevices = (_SQList*)(*(int*)((long)self + 148));
		if (reflectorDevices != null)
		{
			do
			{
				__APDevice* device = (__APDevice*)(*(int*)reflectorDevices);
				_SQList* remaining = SQListRemove(reflectorDevices, device);
				*(int*)((long)self + 148) = (int)remaining;
				reflectorDevices = remaining;
				APDeviceRelease(device);
			}
			while (reflectorDevices != null);
		}
		_SQList* lostDevices = (_SQList*)(*(int*)((long)self + 152));
		if (lostDevices != null)
		{
			do
			{
				__APDevice* device = (__APDevice*)(*(int*)lostDevices);
				_SQList* remaining = SQListRemove(lostDevices, device);
				*(int*)((long)self + 152) = (int)remaining;
				lostDevices = remaining;
				APDeviceRelease(device);
			}
			while (lostDevices != null);
		}
		_SQList* castDevices = (_SQList*)(*(int*)((long)self + 144));
		if (castDevices != null)
		{
			do
			{
				__APDevice* device = (__APDevice*)(*(int*)castDevices);
				_SQList* remaining = SQListRemove(castDevices, device);
				*(int*)((long)self + 144) = (int)remaining;
				castDevices = remaining;
				APDeviceRelease(device);
			}
			while (castDevices != null);
		}
		_SQList* devices = (_SQList*)(*(int*)((long)self + 136));
		if (devices != null)
		{
			do
			{
				__APDevice* device = (__APDevice*)(*(int*)devices);
				_SQList* remaining = SQListRemove(devices, device);
				*(int*)((long)self + 136) = (int)remaining;
				devices = remaining;
				APDeviceRelease(device);
			}
			while (devices != null);
		}
		LeaveCriticalSection(listLock);
	}

	/// <summary>
	/// Folds each byte into the accumulator by XOR followed by multiplication with the fixed 64-bit
	/// multiplier. The caller seeds *hash, and a length of 0 leaves it unchanged.
	/// </summary>
	internal unsafe static void HashBytes(ulong* hash, void* bytes, uint length)
	{
		for (uint i = 0u; i < length; i += 1u)
		{
			*hash = *hash ^ *((byte*)bytes + i);
			*hash *= 1099511628211uL;
		}
	}

	/// <summary>
	/// A null string, or one whose C string is null, adds only a single multiplication and no
	/// bytes.
	/// </summary>
	internal unsafe static void HashString(ulong* hash, _SQString* @string)
	{
		sbyte* chars = null;
		if (@string != null)
		{
			chars = SQStringCString(@string);
		}
		if (chars == null)
		{
			*hash *= 1099511628211uL;
			return;
		}
		sbyte* end = chars;
		while (*end != 0)
		{
			end++;
		}
		// The +1 counts the terminating zero, so for "ab" the length is 3 and three bytes are
		// mixed in.
		uint length = (uint)(end - chars + 1);
		for (uint i = 0u; i < length; i += 1u)
		{
			*hash = *hash ^ *((byte*)chars + i);
			*hash *= 1099511628211uL;
		}
	}

	/// <summary>
	/// Walks the list through the next pointer at offset 8 of each node and reads the device from
	/// the node's first slot. Each non-null device adds four strings, then single bytes at offsets
	/// 8–11, 88–91 and 32–43. A null device adds nothing, but the walk continues past it. After the
	/// walk one fixed byte is mixed in, so even a null list changes the accumulator and marks where
	/// the list ends.
	/// </summary>
	internal unsafe static void HashDeviceList(ulong* hash, _SQList* list)
	{
		_SQList* ptr = list;
		if (list != null)
		{
			do
			{
				__APDevice* ptr2 = (__APDevice*)(*(int*)ptr);
				if (ptr2 != null)
				{
					HashString(hash, (_SQString*)(*(int*)((long)ptr2 + 12)));
					HashString(hash, (_SQString*)(*(int*)((long)ptr2 + 16)));
					HashString(hash, (_SQString*)(*(int*)((long)ptr2 + 20)));
					HashString(hash, (_SQString*)(*(int*)((long)ptr2 + 28)));
					*hash = *hash ^ *(byte*)((long)ptr2 + 8);
					*hash *= 1099511628211uL;
					*hash = *hash ^ *(byte*)((long)ptr2 + 9);
					*hash *= 1099511628211uL;
					*hash = *hash ^ *(byte*)((long)ptr2 + 10);
					*hash *= 1099511628211uL;
					*hash = *hash ^ *(byte*)((long)ptr2 + 11);
					*hash *= 1099511628211uL;
					*hash = *hash ^ *(byte*)((long)ptr2 + 88);
					*hash *= 1099511628211uL;
					*hash = *hash ^ *(byte*)((long)ptr2 + 89);
					*hash *= 1099511628211uL;
					*hash = *hash ^ *(byte*)((long)ptr2 + 90);
					*hash *= 1099511628211uL;
					*hash = *hash ^ *(byte*)((long)ptr2 + 91);
					*hash *= 1099511628211uL;
					*hash = *hash ^ *(byte*)((long)ptr2 + 32);
					*hash *= 1099511628211uL;
					*hash = *hash ^ *(byte*)((long)ptr2 + 33);
					*hash *= 1099511628211uL;
					*hash = *hash ^ *(byte*)((long)ptr2 + 34);
					*hash *= 1099511628211uL;
					*hash = *hash ^ *(byte*)((long)ptr2 + 35);
					*hash *= 1099511628211uL;
					*hash = *hash ^ *(byte*)((long)ptr2 + 36);
					*hash *= 1099511628211uL;
					*hash = *hash ^ *(byte*)((long)ptr2 + 37);
					*hash *= 1099511628211uL;
					*hash = *hash ^ *(byte*)((long)ptr2 + 38);
					*hash *= 1099511628211uL;
					*hash = *hash ^ *(byte*)((long)ptr2 + 39);
					*hash *= 1099511628211uL;
					*hash = *hash ^ *(byte*)((long)ptr2 + 40);
					*hash *= 1099511628211uL;
					*hash = *hash ^ *(byte*)((long)ptr2 + 41);
					*hash *= 1099511628211uL;
					*hash = *hash ^ *(byte*)((long)ptr2 + 42);
					*hash *= 1099511628211uL;
					*hash = *hash ^ *(byte*)((long)ptr2 + 43);
					*hash *= 1099511628211uL;
					// The last four bytes come from offsets 123, 45, 44 and 120 in that order.
					// Changing the order alters every resulting hash.
					byte* ptr3 = (byte*)((long)ptr2 + 123);
					*hash = *hash ^ *ptr3;
					*hash *= 1099511628211uL;
					byte* ptr4 = (byte*)((long)ptr2 + 45);
					*hash = *hash ^ *ptr4;
					*hash *= 1099511628211uL;
					byte* ptr5 = (byte*)((long)ptr2 + 44);
					*hash = *hash ^ *ptr5;
					*hash *= 1099511628211uL;
					byte* ptr6 = (byte*)((long)ptr2 + 120);
					*hash = *hash ^ *ptr6;
					*hash *= 1099511628211uL;
				}
				ptr = (_SQList*)(*(int*)((long)ptr + 8));
			}
			while (ptr != null);
		}
		*hash = *hash ^ 124uL;
		*hash *= 1099511628211uL;
	}

	internal unsafe static void BrowseReplyCallback(_DNSServiceRef_t* inServiceRef, uint inFlags, uint inIFI, int inError, sbyte* inName, sbyte* inType, sbyte* inDomain, void* inContext)
	{
		// Adapts the DNS-SD browse reply signature. The opaque context is taken as the enumerator,
		// and 0 is passed as BrowseReply's final argument.
		BrowseReply(inServiceRef, inFlags, inIFI, inError, inName, inType, inDomain, (_SQMDNSEnumerate*)inContext, 0);
	}

	internal unsafe static void SQMDNSEnumerateCheckoutSuspectedLostDevice(_SQMDNSEnumerate* self, __APDevice* device)
	{
	}

	/// <summary>
	/// Returns null for a null pointer instead of building a string. Any other pointer is read up
	/// to its first zero byte.
	/// </summary>
	internal unsafe static string StringFromCharArray(sbyte* charArray)
	{
		if (charArray == null)
		{
			return null;
		}
		return new string(charArray);
	}

	/// <summary>
	/// Returns null for a null pointer, a zero-length string, or an object whose runtime type is
	/// not string, so an empty managed string never comes from here.
	/// </summary>
	internal unsafe static string StringFromSQString(_SQString* sqString)
	{
		string result = null;
		if (sqString != null && SQStringGetLength(sqString) > 0u && SQObjectGetType((void*)sqString) == _SQObjectType.SQObjectTypeString)
		{
			result = new string(SQStringCString(sqString));
		}
		return result;
	}

	/// <summary>
	/// Creates the shared request manager on first use and returns the same cached pointer on every
	/// later call.
	/// </summary>
	internal unsafe static _SQHTTPRequestManager* GetRequestManager()
	{
		if (_requestManager == null)
		{
			_requestManager = SQHTTPRequestManagerCreate();
		}
		return _requestManager;
	}

	/// <summary>
	/// Only stores the flag in _useQAEndpoints. It changes nothing until code that reads that field
	/// runs.
	/// </summary>
	internal static void APRFSetUseQAEndpoints([global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)] bool useQAEndpoints)
	{
		_useQAEndpoints = useQAEndpoints;
	}

	/// <summary>
	/// The context must be a GCHandle whose target is an SQLicenseValidation. This and the three
	/// licence callbacks below resolve it the same way before calling its callback object.
	/// </summary>
	internal unsafe static void LicensePhoneHomeDidSucceed(void* callbackContext)
	{
		global::System.IntPtr target = new global::System.IntPtr(callbackContext);
		global::System.Runtime.InteropServices.GCHandle gCHandle = global::System.Runtime.InteropServices.GCHandle.FromIntPtr(target);
		((Zaltefen.SQLicenseValidation)gCHandle.Target).GetNativeCallback().SQLicensePhoneHomeDidSucceedCallback();
	}

	/// <summary>
	/// errorCode is received but not forwarded, so the managed failure callback gets no code.
	/// </summary>
	internal unsafe static void LicensePhoneHomeDidFail(int errorCode, void* callbackContext)
	{
		global::System.IntPtr target = new global::System.IntPtr(callbackContext);
		global::System.Runtime.InteropServices.GCHandle gCHandle = global::System.Runtime.InteropServices.GCHandle.FromIntPtr(target);
		((Zaltefen.SQLicenseValidation)gCHandle.Target).GetNativeCallback().SQLicensePhoneHomeDidFailCallback();
	}

	internal unsafe static void LicenseValidateDidSucceed(_SQString* key, int isBlackListed, void* callbackContext)
	{
		global::System.IntPtr target = new global::System.IntPtr(callbackContext);
		global::System.Runtime.InteropServices.GCHandle gCHandle = global::System.Runtime.InteropServices.GCHandle.FromIntPtr(target);
		Zaltefen.ISQLicenseValidationCallback callback = ((Zaltefen.SQLicenseValidation)gCHandle.Target).GetNativeCallback();
		// Copies the native key into a managed string before the callback runs.
		string key2 = new string(SQStringCString(key));
		global::System.Byte blackListed;
		// Any nonzero isBlackListed counts as true, so both 1 and -1 report the key as
		// blacklisted.
		if (isBlackListed == 0)
		{
			blackListed = 0;
		}
		else
		{
			blackListed = 1;
		}
		callback.SQLicenseValidateDidSucceedCallback(key2, blackListed != 0);
	}

	internal unsafe static void LicenseValidateDidFail(void* callbackContext)
	{
		global::System.IntPtr target = new global::System.IntPtr(callbackContext);
		global::System.Runtime.InteropServices.GCHandle gCHandle = global::System.Runtime.InteropServices.GCHandle.FromIntPtr(target);
		((Zaltefen.SQLicenseValidation)gCHandle.Target).GetNativeCallback().SQLicenseValidateDidFailCallback();
	}

	/// <summary>
	/// Forwards to _time64, which returns the current time and also stores it through _Time when
	/// that pointer is not null.
	/// </summary>
	internal unsafe static long GetTime(long* _Time)
	{
		return _time64(_Time);
	}

	/// <summary>
	/// Copies both 4-byte fields and returns target so the call can be chained. The Size, PointF
	/// and Point helpers below follow the same pattern.
	/// </summary>
	[global::System.Runtime.CompilerServices.SpecialName]
	internal unsafe static Gdiplus.SizeF* SizeFCopy(Gdiplus.SizeF* target, Gdiplus.SizeF* size)
	{
		*(float*)target = *(float*)size;
		*(float*)((long)target + 4L) = *(float*)((long)size + 4L);
		return target;
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	internal unsafe static Gdiplus.Size* SizeCopy(Gdiplus.Size* target, Gdiplus.Size* size)
	{
		*(int*)target = *(int*)size;
		*(int*)((long)target + 4L) = *(int*)((long)size + 4L);
		return target;
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	internal unsafe static Gdiplus.PointF* PointFCopy(Gdiplus.PointF* target, Gdiplus.PointF* point)
	{
		*(float*)target = *(float*)point;
		*(float*)((long)target + 4L) = *(float*)((long)point + 4L);
		return target;
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	internal unsafe static Gdiplus.Point* PointCopy(Gdiplus.Point* target, Gdiplus.Point* point)
	{
		*(int*)target = *(int*)point;
		*(int*)((long)target + 4L) = *(int*)((long)point + 4L);
		return target;
	}

	/// <summary>
	/// The target's first slot is zeroed before the clone is written into it. The status returned
	/// by GdipCloneStringFormat is kept in the second slot.
	/// </summary>
	[global::System.Runtime.CompilerServices.SpecialName]
	internal unsafe static Gdiplus.StringFormat* StringFormatCopy(Gdiplus.StringFormat* target, Gdiplus.StringFormat* source)
	{
		*(int*)target = 0;
		*(int*)((long)target + 4L) = (int)GdipCloneStringFormat((Gdiplus.GpStringFormat*)(*(int*)source), (Gdiplus.GpStringFormat**)target);
		return target;
	}

	/// <summary>
	/// Stores the native path pointer in the wrapper's first slot and leaves its status slot
	/// untouched.
	/// </summary>
	internal unsafe static void GraphicsPathInit(Gdiplus.GraphicsPath* path, Gdiplus.GpPath* nativePath)
	{
		*(int*)path = (int)nativePath;
	}

	/// <summary>
	/// Records only failures. Ok leaves the stored status as it is, so a later success does not
	/// overwrite an earlier error. The given status is returned either way.
	/// </summary>
	internal unsafe static Gdiplus.Status GraphicsPathSetStatus(Gdiplus.GraphicsPath* path, Gdiplus.Status status)
	{
		if (status != Gdiplus.Status.Ok)
		{
			*(int*)((long)path + 4L) = (int)status;
			return status;
		}
		return Gdiplus.Status.Ok;
	}

	/// <summary>
	/// Carries no data. The controller and the device list stay native, and only the event itself
	/// is reported.
	/// </summary>
	internal unsafe static void ConnectionControllerDidUpdateDeviceList(__APConnectionController* controller, void* context)
	{
		global::System.IntPtr target = new global::System.IntPtr(context);
		global::System.Runtime.InteropServices.GCHandle gCHandle = global::System.Runtime.InteropServices.GCHandle.FromIntPtr(target);
		((AirParrotNative.AirParrotNative)gCHandle.Target).GetNativeCallback().APNativeDidUpdateAvailableDeviceListCallback();
	}

	internal unsafe static void ConnectionControllerDisplayError(__APConnectionController* controller, _SQString* message, APConnectionControllerErrorType type, __APDevice* device, void* context)
	{
		global::System.IntPtr target = new global::System.IntPtr(context);
		global::System.Runtime.InteropServices.GCHandle gCHandle = global::System.Runtime.InteropServices.GCHandle.FromIntPtr(target);
		AirParrotNative.AirParrotNative airParrotNative = (AirParrotNative.AirParrotNative)gCHandle.Target;
		AirParrotNative.IAirParrotNativeCallback nativeCallback = airParrotNative.GetNativeCallback();
		string message2 = new string(SQStringCString(message));
		// Unknown is the starting value, so a native error type with no case below is reported as
		// unknown.
		AirParrotNative.APNativeControllerErrorType aPNativeControllerErrorType = AirParrotNative.APNativeControllerErrorType.APNativeControllerErrorTypeUnknown;
		switch (type)
		{
			case APConnectionControllerErrorType.APConnectionControllerErrorNone:
			{
				aPNativeControllerErrorType = AirParrotNative.APNativeControllerErrorType.APNativeControllerErrorTypeNoError;
				break;
			}
			case APConnectionControllerErrorType.APConnectionControllerErrorUnknown:
			{
				aPNativeControllerErrorType = AirParrotNative.APNativeControllerErrorType.APNativeControllerErrorTypeUnknown;
				break;
			}
			case APConnectionControllerErrorType.APConnectionControllerErrorDeviceInUse:
			{
				aPNativeControllerErrorType = AirParrotNative.APNativeControllerErrorType.APNativeControllerErrorTypeDeviceAlreadyInUse;
				break;
			}
			case APConnectionControllerErrorType.APConnectionControllerErrorConnectionFailed:
			{
				aPNativeControllerErrorType = AirParrotNative.APNativeControllerErrorType.APNativeControllerErrorTypeFailedToConnect;
				break;
			}
			case APConnectionControllerErrorType.APConnectionControllerErrorQuickConnectError:
			{
				aPNativeControllerErrorType = AirParrotNative.APNativeControllerErrorType.APNativeControllerErrorTypeFailedToQuickConnect;
				break;
			}
			case APConnectionControllerErrorType.APConnectionControllerErrorRequiresAudio:
			{
				aPNativeControllerErrorType = AirParrotNative.APNativeControllerErrorType.APNativeControllerErrorTypeAudioConnectionFailed;
				break;
			}
		}
		// An existing service is reused with its nativeDevice refreshed; otherwise a new wrapper
		// is built. Either way the callback always receives a non-null device.
		Zaltefen.SQMDNSService sQMDNSService = airParrotNative.GetDeviceWithNativeDevice(device);
		if (sQMDNSService == null)
		{
			sQMDNSService = new Zaltefen.SQMDNSService(device);
		}
		else
		{
			sQMDNSService.nativeDevice = device;
		}
		nativeCallback.APNativeDisplayErrorCallback(message2, aPNativeControllerErrorType, sQMDNSService);
	}
}

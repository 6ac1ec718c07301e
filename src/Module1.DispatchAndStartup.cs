/*
 * Module1 relays native events to managed code. Each Dispatch method turns its context pointer
 * back into a GCHandle, casts the target to the AirParrotNative owner, converts native devices or
 * strings into managed values, and calls the owner's callback interface. The remaining members
 * keep module lifetime state in static fields. These include a load count that LoadModuleSafely
 * raises and that unload or rollback lowers, and a GCHandle slot that carries the error message.
 * There is also a counted lock object that guards the exit-callback arrays, and growable
 * encoded-pointer arrays that _atexit_helper appends to. Lock depth must be raised before the lock
 * is used and lowered in matching pairs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using Zaltefen;

internal partial class Module1
{
	/// <summary>
	/// Reuses the owner's existing SQMDNSService when GetDeviceWithNativeDevice finds one and
	/// refreshes its nativeDevice pointer; otherwise it builds a new wrapper, so the callback
	/// always receives a non-null service. The context must come from a live GCHandle whose target
	/// is an AirParrotNative, or the cast throws.
	/// </summary>
	internal static unsafe void DispatchDidConnect(__APConnectionController* _controller, __APDevice* device, void* context)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(context));
		AirParrotNative.AirParrotNative owner = (AirParrotNative.AirParrotNative)handle.Target;
		AirParrotNative.IAirParrotNativeCallback callback = owner.GetNativeCallback();
		SQMDNSService service = owner.GetDeviceWithNativeDevice(device);
		if (service == null)
		{
			service = new SQMDNSService(device);
		}
		else
		{
			service.nativeDevice = device;
		}
		callback.APNativeDidConnectCallback(service);
	}

	/// <summary>
	/// Resolves the device exactly as DispatchDidConnect does; the error value is received but not
	/// passed to the callback.
	/// </summary>
	internal static unsafe void DispatchDidDisconnect(__APConnectionController* _controller, __APDevice* device, APConnectionControllerErrorType error, void* context)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(context));
		AirParrotNative.AirParrotNative owner = (AirParrotNative.AirParrotNative)handle.Target;
		AirParrotNative.IAirParrotNativeCallback callback = owner.GetNativeCallback();
		SQMDNSService service = owner.GetDeviceWithNativeDevice(device);
		if (service == null)
		{
			service = new SQMDNSService(device);
		}
		else
		{
			service.nativeDevice = device;
		}
		callback.APNativeDidDisconnectCallback(service);
	}

	/// <summary>
	/// Walks a null-terminated native list in which each node holds its device in the first
	/// pointer-sized slot and the next node in the third (index 2). Three nodes yield three
	/// services in native order, and a null recents pointer still reports an empty list.
	/// </summary>
	internal static unsafe void DispatchSaveRecentDevices(__APConnectionController* _controller, _SQList* recents, void* context)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(context));
		AirParrotNative.AirParrotNative owner = (AirParrotNative.AirParrotNative)handle.Target;
		AirParrotNative.IAirParrotNativeCallback callback = owner.GetNativeCallback();
		List<SQMDNSService> devices = new List<SQMDNSService>();
		for (_SQList* node = recents; node != null; node = ((_SQList**)node)[2])
		{
			__APDevice* device = *(__APDevice**)node;
			SQMDNSService service = owner.GetDeviceWithNativeDevice(device);
			if (service != null)
			{
				service.nativeDevice = device;
			}
			else
			{
				service = new SQMDNSService(device);
			}
			devices.Add(service);
		}
		callback.APNativeSaveRecentDevicesCallback(devices);
	}

	/// <summary>
	/// Uses the same device resolution as DispatchDidConnect, then asks the callback for that
	/// service's password.
	/// </summary>
	internal static unsafe void DispatchWantsPassword(__APConnectionController* _controller, __APDevice* device, void* context)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(context));
		AirParrotNative.AirParrotNative owner = (AirParrotNative.AirParrotNative)handle.Target;
		AirParrotNative.IAirParrotNativeCallback callback = owner.GetNativeCallback();
		SQMDNSService service = owner.GetDeviceWithNativeDevice(device);
		if (service == null)
		{
			service = new SQMDNSService(device);
		}
		else
		{
			service.nativeDevice = device;
		}
		callback.APNativeWantsPasswordCallback(service);
	}

	internal static unsafe void DispatchStatusUpdate(__APConnectionController* _controller, byte hasPlayPauseStatus, byte playing, byte hasMediaDurationAndPosition, double mediaDuration, double mediaPosition, _SQPixelBuffer* mediaPreviewImage, _APOMediaPlayState mediaState, void* context)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(context));
		AirParrotNative.IAirParrotNativeCallback callback = ((AirParrotNative.AirParrotNative)handle.Target).GetNativeCallback();
		// Only a byte of exactly 1 counts as true, so 0, 2 and 255 all become false.
		// mediaPreviewImage is not forwarded, and mediaState is cast by numeric value, so both
		// enums must keep the same numbers.
		bool hasStatus = hasPlayPauseStatus == 1;
		bool isPlaying = playing == 1;
		bool hasDuration = hasMediaDurationAndPosition == 1;
		callback.APNativeDidUpdateStatusCallback(hasStatus, isPlaying, hasDuration, mediaDuration, mediaPosition, (AirParrotNative.APMediaPlayState)mediaState);
	}

	internal static unsafe void DispatchHasStats(__APConnectionController* controller, _SQString* stats, void* context)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(context));
		AirParrotNative.IAirParrotNativeCallback callback = ((AirParrotNative.AirParrotNative)handle.Target).GetNativeCallback();
		// new string copies the text into managed memory before the callback runs, so the callback
		// never holds the native pointer.
		string text = new string(SQStringCString(stats));
		callback.APNativeHasStatsCallback(text);
	}

	internal static unsafe void DispatchLostContent(__APConnectionController* controller, sbyte* msg, void* context)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(context));
		AirParrotNative.IAirParrotNativeCallback callback = ((AirParrotNative.AirParrotNative)handle.Target).GetNativeCallback();
		// Reads null-terminated bytes and decodes them with the system's default ANSI code page.
		string message = new string(msg);
		callback.APNativeLostContentCallback(message);
	}

	internal static unsafe void DispatchRemoteAuthorization(__APConnectionController* controller, _SQString* remoteName, int remoteId, void* context)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(context));
		AirParrotNative.IAirParrotNativeCallback callback = ((AirParrotNative.AirParrotNative)handle.Target).GetNativeCallback();
		// 2048 << 2 reserves 8192 bytes, room for 4096 two-byte chars, while 2048 is passed as the
		// count. new string stops at the first zero char, and the buffer is freed before the
		// callback, so only the managed copy survives.
		char* buffer = (char*)malloc(2048 << 2);
		SQStringToWChar(remoteName, buffer, 2048);
		string name = new string(buffer);
		free(buffer);
		callback.APNativeRemoteAuthorization(name, remoteId);
	}

	internal static unsafe void DispatchRemoteDidConnect(__APConnectionController* controller, _SQString* remoteName, int remoteId, void* context)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(context));
		AirParrotNative.IAirParrotNativeCallback callback = ((AirParrotNative.AirParrotNative)handle.Target).GetNativeCallback();
		// Converts the name exactly as DispatchRemoteAuthorization does.
		char* buffer = (char*)malloc(2048 << 2);
		SQStringToWChar(remoteName, buffer, 2048);
		string name = new string(buffer);
		free(buffer);
		callback.APNativeRemoteDidConnect(name, remoteId);
	}

	/// <summary>
	/// Only the id is forwarded, because no name arrives for a disconnect.
	/// </summary>
	internal static unsafe void DispatchRemoteDidDisconnect(__APConnectionController* controller, int remoteId, void* context)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(context));
		((AirParrotNative.AirParrotNative)handle.Target).GetNativeCallback().APNativeRemoteDidDisconnect(remoteId);
	}

	internal static unsafe void DispatchDisplayAd(_SQInAppAdController* controller, _SQString* imageURL, int imageHeight, int imageWidth, _SQString* actionURL, _SQString* title, void* context)
	{
		// Each of the three native strings passes through CLRConverters.SQStringToCLRString, and the sizes keep their order:
		// height first, then width.
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(context));
		((AirParrotNative.AirParrotNative)handle.Target).GetNativeCallback().APNativeDisplayAd(CLRConverters.SQStringToCLRString(imageURL), imageHeight, imageWidth, CLRConverters.SQStringToCLRString(actionURL), CLRConverters.SQStringToCLRString(title));
	}

	/// <summary>
	/// Matches the audio notification signature and does nothing with either argument.
	/// </summary>
	internal static unsafe void AudioNotificationNoOp(_SQWindowsAudioNotificationClient* client, void* callbackContext)
	{
	}

	/// <summary>
	/// Neither VAD dispatcher forwards any data; the client pointer is unused and only the event
	/// itself is reported.
	/// </summary>
	internal static unsafe void DispatchVadDeviceAdded(_SQWindowsAudioNotificationClient* client, void* context)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(context));
		((AirParrotNative.AirParrotNative)handle.Target).GetNativeCallback().APNativeAudioZaltefenVADDeviceAddedCallback();
	}

	internal static unsafe void DispatchVadDeviceRemoved(_SQWindowsAudioNotificationClient* client, void* context)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(context));
		((AirParrotNative.AirParrotNative)handle.Target).GetNativeCallback().APNativeAudioZaltefenVADDeviceRemovedCallback();
	}

	/// <summary>
	/// Returns the given address unchanged and ignores size and tag, so construction happens in
	/// memory the caller already owns.
	/// </summary>
	internal static unsafe void* PlacementNew(uint size, void* _Where, g.__clr_placement_new_t tag)
	{
		return _Where;
	}

	/// <summary>
	/// Always throws, carrying both the exception that stopped loading and the one raised during
	/// clean-up.
	/// </summary>
	internal static void ThrowHandlerFailure(Exception innerException, Exception nestedException)
	{
		throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowLoadFailure(string errorMessage)
	{
		// Always throws ModuleLoadException.
		throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
	}

	internal static void ThrowLoadFailure(string errorMessage, Exception innerException)
	{
		throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
	}

	internal static void RegisterUnloadHandler(EventHandler handler)
	{
		// FailUnloadRegistration hooks OnUnloadEvent through this method.
		CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	[SecuritySafeCritical]
	internal static unsafe Guid ToGuid(_GUID* guid)
	{
		// Reads the 16-byte native layout in host byte order: a 4-byte value at offset 0, 2-byte
		// values at offsets 4 and 6, then bytes 8 through 15 one at a time.
		byte* bytes = (byte*)guid;
		return new Guid(*(uint*)bytes, *(ushort*)(bytes + 4), *(ushort*)(bytes + 6), bytes[8], bytes[9], bytes[10], bytes[11], bytes[12], bytes[13], bytes[14], bytes[15]);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		// Reason values 0 and 1 give false, and every other value gives true.
		switch (__scrt_native_dllmain_reason)
		{
			case 0u:
			case 1u:
				return false;
		}
		return true;
	}

	[SecuritySafeCritical]
	internal static unsafe int NoOpCallback(void* cookie)
	{
		// The cookie is ignored, KeepAlive on a boxed int touches no module state, and 0 is always
		// returned.
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsNativeStartupPending()
	{
		// True when IsDefaultDomain() holds while defaultDomainInitialized is still false, or when HasNative() holds, nativeStartupInitialized is false and
		// native startup is uninitialized. RunExitCallbacks clears defaultDomainInitialized and nativeStartupInitialized, which can make
		// this true again.
		return (IsDefaultDomain() && !defaultDomainInitialized) || (HasNative() && !nativeStartupInitialized && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsNativeInitialized()
	{
		return nativeInitialized;
	}

	internal static void ResetUnloadCount()
	{
		// With unloadHandlerActive at zero, OnUnloadEvent does nothing.
		unloadHandlerActive = 0;
	}

	internal static void ResetUnloadFlag()
	{
		// Clearing unloadStarted lets the next OnUnloadEvent win the Interlocked.Exchange and run once more.
		unloadStarted = 0;
	}

	internal static void ClearRegisteredFlag()
	{
		unloadHandlerRegistered = false;
	}

	internal static void ResetLoadProgress()
	{
		// Each Reset*Progress helper returns one separate stage field to NotStarted, so they can
		// be called in any order.
		loadProgress = CrtImplementationDetails.Progress.NotStarted;
	}

	internal static void ResetInitProgress()
	{
		initProgress = CrtImplementationDetails.Progress.NotStarted;
	}

	internal static void ResetRegisterProgress()
	{
		registerProgress = CrtImplementationDetails.Progress.NotStarted;
	}

	internal static void ResetExitProgress()
	{
		exitProgress = CrtImplementationDetails.Progress.NotStarted;
	}

	[SecuritySafeCritical]
	internal static unsafe void FailDefaultAppDomainLoad(CrtImplementationDetails.LanguageSupport* support)
	{
		// Stores the message before InitializeDefaultDomain runs, so anything that later reads the handle through
		// GetErrorMessage sees this default-appdomain text.
		SetErrorMessage((gcroot*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		InitializeDefaultDomain();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FailUnloadRegistration(CrtImplementationDetails.LanguageSupport* support)
	{
		// The message is set before OnUnloadEvent is registered, so the handle already holds it if
		// registration throws.
		SetErrorMessage((gcroot*)support, "The C++ module failed to load during registration for the unload events.\n");
		RegisterUnloadHandler(new EventHandler(OnUnloadEvent));
	}

	[SecurityCritical]
	internal static void InvokeAppExitCallback()
	{
		_app_exit_callback();
	}

	[SecurityCritical]
	internal static unsafe int RunExitCallbacks(void* cookie)
	{
		// Runs the exit callback first, then clears defaultDomainInitialized. Only when nativeExitPending is set does it call _cexit,
		// reset native startup to uninitialized and clear nativeExitPending, so a second call skips _cexit. nativeStartupInitialized
		// is cleared every time and 0 is always returned.
		_exit_callback();
		defaultDomainInitialized = false;
		if (nativeExitPending)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
			nativeExitPending = false;
		}
		nativeStartupInitialized = false;
		return 0;
	}

	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	internal static void OnUnloadEvent(object sender, EventArgs args)
	{
		// Proceeds only when unloadHandlerActive is nonzero, and the exchange lets just one caller through until
		// ResetUnloadFlag clears unloadStarted. That caller lowers loadCount and calls the app-exit callback; UninitializeModule
		// runs only at zero, so two loads followed by one unload leave loadCount at 1 and skip UninitializeModule.
		if (unloadHandlerActive != 0 && Interlocked.Exchange(ref unloadStarted, 1) == 0)
		{
			bool lastUnload = Interlocked.Decrement(ref loadCount) == 0;
			InvokeAppExitCallback();
			if (lastUnload)
			{
				UninitializeModule();
			}
		}
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void RollbackLoadFailure(CrtImplementationDetails.LanguageSupport* support, Exception innerException)
	{
		try
		{
			// Undoes the increment made in LoadModuleSafely with the same decrement-then-callback
			// sequence as OnUnloadEvent, so a failed load leaves loadCount where it started.
			bool lastUnload = Interlocked.Decrement(ref loadCount) == 0;
			InvokeAppExitCallback();
			if (lastUnload)
			{
				UninitializeModule();
			}
		}
		catch (Exception nestedException)
		{
			// A rollback failure is reported with both exceptions attached, so neither hides the
			// other.
			ThrowHandlerFailure(innerException, nestedException);
		}
	}

	[SecurityCritical]
	internal static unsafe CrtImplementationDetails.LanguageSupport* CreateErrorHandle(CrtImplementationDetails.LanguageSupport* support)
	{
		// Fills the block's first slot with a new handle and returns the same pointer so the call
		// can be chained.
		AllocErrorHandle((gcroot*)support);
		return support;
	}

	[SecurityCritical]
	internal static unsafe void ReleaseErrorHandle(CrtImplementationDetails.LanguageSupport* support)
	{
		FreeErrorHandle((gcroot*)support);
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static unsafe void LoadModuleSafely(CrtImplementationDetails.LanguageSupport* support)
	{
		bool counted = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// The generic message is set first, so the handle holds text even if InitializeModule fails at
			// once.
			SetErrorMessage((gcroot*)support, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			// The increment runs inside the finally of a constrained region, which a thread abort
			// cannot interrupt. As a result loadCount and counted change together, and the catch rolls
			// back only an increment that really happened.
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref loadCount);
				counted = true;
			}
			InitializeModule(support);
		}
		catch (Exception loadException)
		{
			if (counted)
			{
				RollbackLoadFailure(support, loadException);
			}
			// Rethrows as ModuleLoadException with whatever text the handle holds, such as the
			// default message above, and keeps the original exception inside.
			ThrowLoadFailure(GetErrorMessage((gcroot*)support), loadException);
		}
	}

	[SecuritySafeCritical]
	internal static unsafe string GetErrorMessage(gcroot* errorHandle)
	{
		// The block's first pointer-sized slot holds a GCHandle. It must come from
		// AllocErrorHandle and not be freed yet, because a zero slot cannot be turned back into a
		// handle.
		GCHandle handle = (GCHandle)(*(IntPtr*)errorHandle);
		return (string)handle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe gcroot* SetErrorMessage(gcroot* errorHandle, string message)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)errorHandle);
		// Replaces the target in place, so the slot value stays the same and every later reader of
		// the slot sees the new message.
		handle.Target = message;
		return errorHandle;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void FreeErrorHandle(gcroot* errorHandle)
	{
		GCHandle handle = (GCHandle)(*(IntPtr*)errorHandle);
		// After the free the slot is zeroed, so later Get or Set calls on this block throw instead
		// of reaching a freed handle.
		handle.Free();
		*(IntPtr*)errorHandle = IntPtr.Zero;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal static unsafe gcroot* AllocErrorHandle(gcroot* errorHandle)
	{
		// The new handle has a null target, so GetErrorMessage returns null until SetErrorMessage
		// runs.
		*(IntPtr*)errorHandle = (IntPtr)GCHandle.Alloc(null);
		return errorHandle;
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[SecurityPermission(SecurityAction.Assert, UnmanagedCode = true)]
	internal static unsafe int FilterCxxException(_EXCEPTION_POINTERS* pExPtrs)
	{
		// The record pointer is the first slot of the exception pointers and the context pointer
		// is the second. Records whose first 32-bit field differs from the fixed code return 0,
		// which in a Windows exception filter means keep searching. A match stores both pointers
		// as the current exception and calls terminate.
		EHExceptionRecord* record = *(EHExceptionRecord**)pExPtrs;
		if (*(int*)record != -529697949)
		{
			return 0;
		}
		*__current_exception() = record;
		*__current_exception_context() = ((void**)pExPtrs)[1];
		terminate();
		return 0;
	}

	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static unsafe void __ehvec_dtor(void* ptr, uint size, int count, delegate*<void*, void> destructor)
	{
		// Forwards to the unsigned overload, so a negative count wraps: -1 becomes 4294967295.
		__ehvec_dtor(ptr, size, (uint)count, destructor);
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe ValueType GetStoredValue()
	{
		// Returns the stored pointer as a boxed GCHandle, or null when lockObjectHandle is null.
		if (lockObjectHandle != null)
		{
			return GCHandle.FromIntPtr(new IntPtr(lockObjectHandle));
		}
		return null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void StoreValue(object value)
	{
		// lockObjectHandle is cleared first, so the earlier value is dropped before SetLockObject receives the new one.
		lockObjectHandle = null;
		SetLockObject(value);
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasLockObject()
	{
		return GetLockObject() != null;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void IncrementLockDepth()
	{
		// The first raise creates the lock object and resets the depth to 0, so the depth ends at
		// 1; each later raise adds one. DecrementLockDepth calls FreeLockObject when the depth returns to 0,
		// so raise, raise, lower, lower calls FreeLockObject once.
		if (!HasLockObject())
		{
			StoreValue(new object());
			lockDepth = 0;
		}
		lockDepth = lockDepth + 1;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void DecrementLockDepth()
	{
		lockDepth = lockDepth - 1;
		if (lockDepth == 0)
		{
			FreeLockObject();
		}
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void EnterLock()
	{
		Monitor.Enter(GetLockObject());
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ExitLock()
	{
		Monitor.Exit(GetLockObject());
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterLock()
	{
		bool entered = false;
		// Returns false without blocking when no lock object exists; otherwise it waits in
		// Monitor.Enter and returns true.
		if (HasLockObject())
		{
			EnterLock();
			entered = true;
		}
		return entered;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitLock()
	{
		bool exited = false;
		if (HasLockObject())
		{
			// Exits only when the object exists, so it must pair with a TryEnterLock that returned
			// true.
			ExitLock();
			exited = true;
		}
		return exited;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EnsureLockInitialized()
	{
		// Raising the depth creates the lock object if needed; the result reports whether it now
		// exists.
		IncrementLockDepth();
		return HasLockObject();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void LeaveLock()
	{
		DecrementLockDepth();
	}

	[SecurityCritical]
	internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
	{
		// Returns -1 for a null function, when no lock object exists, or when growth runs out of
		// memory; it returns 0 only after the function is stored.
		if (func == null)
		{
			return -1;
		}
		if (TryEnterLock())
		{
			delegate*<void> registered = null;
			try
			{
				try
				{
					// Both stored pointers are encoded, so they are decoded before use and encoded
					// again before being written back.
					delegate*<void>* begin = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
					delegate*<void>* end = (delegate*<void>*)DecodePointer(*__ponexitend_e);
					int usedBytes = (int)((byte*)end - (byte*)begin);
					// Entries are counted as 4 bytes each. With a size of 32, 32 entries fill 128
					// bytes and 31 < 32 triggers growth. At 31 entries, 31 < 31 is false and the
					// last slot is still used.
					if (*__pexit_list_size - 1 < (uint)usedBytes >> 2)
					{
						try
						{
							uint currentBytes = *__pexit_list_size * 4;
							// The block doubles, with a cap of 2048 extra bytes and 512 extra
							// entries, so 128 bytes and 32 entries become 256 bytes and 64
							// entries. end is rebuilt from usedBytes because ReAllocHGlobal may
							// move the block.
							uint growthBytes = currentBytes < 2048u ? currentBytes : 2048u;
							IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(currentBytes + growthBytes)));
							end = (delegate*<void>*)((byte*)grown.ToPointer() + usedBytes);
							begin = (delegate*<void>*)grown.ToPointer();
							uint currentSize = *__pexit_list_size;
							uint growthSize = 512u < currentSize ? 512u : currentSize;
							*__pexit_list_size = currentSize + growthSize;
						}
						catch (OutOfMemoryException)
						{
							// When the larger request runs out of memory, a small fixed extension
							// is tried instead. If that also fails, the outer catch leaves
							// registered null.
							IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(*__pexit_list_size * 4 + 8)));
							end = (delegate*<void>*)((byte*)grown.ToPointer() + usedBytes);
							begin = (delegate*<void>*)grown.ToPointer();
							*__pexit_list_size = *__pexit_list_size + 2;
						}
					}
					*end = func;
					// The function goes into the old end slot, and end then moves one slot past
					// it.
					end++;
					registered = func;
					*__ponexitbegin_e = (delegate*<void>*)EncodePointer(begin);
					*__ponexitend_e = (delegate*<void>*)EncodePointer(end);
				}
				catch (OutOfMemoryException)
				{
				}
			}
			finally
			{
				// The lock is released on every path, including out-of-memory.
				TryExitLock();
			}
			if (registered != null)
			{
				return 0;
			}
		}
		return -1;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe int _initatexit_m()
	{
		int result = 0;
		// Allocates 128 bytes for 32 four-byte entries, with begin and end at the same address so
		// the list starts empty. Returns 1 on success and 0 when no lock object exists.
		if (EnsureLockInitialized())
		{
			__onexitbegin_m = (delegate*<void>*)EncodePointer(Marshal.AllocHGlobal(128).ToPointer());
			__onexitend_m = __onexitbegin_m;
			__exit_list_size = 32u;
			result = 1;
		}
		return result;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe int _initatexit_app_domain()
	{
		// Uses the same layout as _initatexit_m for the app-domain list, but returns 1 even when
		// nothing was allocated.
		if (EnsureLockInitialized())
		{
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(Marshal.AllocHGlobal(128).ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		// The handle comes from the module that defines CrtImplementationDetails.ThisModule, which is where
		// ResolveFunctionPointer looks up its tokens.
		return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
	{
		ModuleHandle module = GetThisModuleHandle();
		// The pointer value is read as a method token in this module, and that method's native
		// entry point is returned. A value that is not a method token here makes
		// ResolveMethodHandle throw.
		RuntimeMethodHandle method = module.ResolveMethodHandle((int)methodToken);
		return (delegate*<void*>)method.GetFunctionPointer().ToPointer();
	}
}

/*
 * Wraps a native screen-mirroring connection controller, an in-app ad controller and a Windows
 * audio-device notification client behind managed methods. The constructor registers static
 * dispatch functions with each native object and passes them a context pointer to this instance.
 * Most public methods forward one call to the native controller and then call GC.KeepAlive.
 * Capture-source methods each build a heap capture-info block from their arguments plus the cached
 * last* fields, then push the capture type and the block to the controller. Device wrappers
 * returned by GetAirPlayDeviceList are cached in currentDevices, so later lookups by address or
 * native pointer return the same managed objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Zaltefen;

namespace AirParrotNative
{
    public partial class AirParrotNative
    {
        /// <summary>
        /// Native ad controller created in the constructor; CheckForAds, ClearIgnoredAds and
        /// IgnoreAd act on it.
        /// </summary>
        unsafe private _SQInAppAdController* adController;

        unsafe private _APNetworkClient* airplayConnection;
        unsafe private _APAudioWinCapture* audioCaptureMethod;
        /// <summary>
        /// Receiver for license results; set through SetNativeCallback and invoked by
        /// ValidateLicenseKey, so it must be set before that call.
        /// </summary>
        private IAirParrotNativeCallback callback;
        unsafe private _APVideoWindowsCapture* captureMethod;
        /// <summary>
        /// Rectangle of the last rect-mode capture; reset to zero whenever a display, extended
        /// display or application is selected, and read back by SetShowMouseCursor and
        /// IsUsingMirroringRect.
        /// </summary>
        public APRect lastActiveRect;
        /// <summary>
        /// Capture mode last sent to the controller; SetShowMouseCursor resends it unchanged and
        /// IsUsingMirroringRect tests it.
        /// </summary>
        public SQCaptureType lastCaptureType;

        /// <summary>
        /// Window handle of the last selected application, or null when a display is the source;
        /// RemoveMirroringRect picks application capture when it is non-null.
        /// </summary>
        unsafe public HWND__* lastSelectedApplication;
        /// <summary>
        /// Display index last written into the capture-info block; an application selection sets it
        /// to 0.
        /// </summary>
        public int lastSelectedDisplayIndex;
        public bool lastShouldRenderCursor;
        /// <summary>
        /// Read by every capture-info builder and written into the byte at offset 32 of the block;
        /// nothing shown here sets it, so it stays false unless set from outside.
        /// </summary>
        public bool lastUseClassicDesktopCapture;
        /// <summary>
        /// Native connection controller that nearly every method forwards to; created once in the
        /// constructor.
        /// </summary>
        unsafe private __APConnectionController* controller;
        /// <summary>
        /// Managed wrappers from the last GetAirPlayDeviceList call; null until that method first
        /// runs, and the lookup helpers then return null.
        /// </summary>
        private List<SQMDNSService> currentDevices;
        unsafe private _APOHTTPHeaderSettings* httpSettings;
        unsafe private _APWindowsInputCapture* inputCapture;
        unsafe private _SQMDNSEnumerate* mdnsEnumerate;

        /// <summary>
        /// Handle that keeps this instance reachable and gives native code a stable pointer to it;
        /// it is allocated in the constructor and nothing shown frees it.
        /// </summary>
        private GCHandle voidContextHandle;
        /// <summary>
        /// Native audio notification client; the two device-id getters query it.
        /// </summary>
        unsafe private _SQWindowsAudioNotificationClient* audioNotificationClient;

        // Constructors
        unsafe public AirParrotNative()
        {
            // Starts with no device snapshot and no selected application, so lookups return null
            // and RemoveMirroringRect falls back to display capture.
            this.currentDevices = null;
            this.lastSelectedApplication = (HWND__*)0;
            this.lastActiveRect = new APRect();
            // The handle must exist before the native objects are created, because its pointer is
            // the context they receive.
            this.voidContextHandle = GCHandle.Alloc(this);
            void* context = GCHandle.ToIntPtr(this.voidContextHandle).ToPointer();
            // Each entry points to a static function, so native code can call it without a managed
            // delegate; each signature ends with the void* context.
            APConnectionControllerCallbacks callbacks = new APConnectionControllerCallbacks
            {
                didUpdateDeviceList = (delegate*<__APConnectionController*, void*, void>)&Module1.ConnectionControllerDidUpdateDeviceList,
                displayError = (delegate*<__APConnectionController*, _SQString*, APConnectionControllerErrorType, __APDevice*, void*, void>)&Module1.ConnectionControllerDisplayError,
                didConnect = (delegate*<__APConnectionController*, __APDevice*, void*, void>)&Module1.DispatchDidConnect,
                didDisconnect = (delegate*<__APConnectionController*, __APDevice*, APConnectionControllerErrorType, void*, void>)&Module1.DispatchDidDisconnect,
                saveRecentDevices = (delegate*<__APConnectionController*, _SQList*, void*, void>)&Module1.DispatchSaveRecentDevices,
                wantsPassword = (delegate*<__APConnectionController*, __APDevice*, void*, void>)&Module1.DispatchWantsPassword,
                statusUpdate = (delegate*<__APConnectionController*, byte, byte, byte, double, double, _SQPixelBuffer*, _APOMediaPlayState, void*, void>)&Module1.DispatchStatusUpdate,
                hasStats = (delegate*<__APConnectionController*, _SQString*, void*, void>)&Module1.DispatchHasStats,
                lostContent = (delegate*<__APConnectionController*, sbyte*, void*, void>)&Module1.DispatchLostContent,
                remoteAuthorization = (delegate*<__APConnectionController*, _SQString*, int, void*, void>)&Module1.DispatchRemoteAuthorization,
                remoteDidConnect = (delegate*<__APConnectionController*, _SQString*, int, void*, void>)&Module1.DispatchRemoteDidConnect,
                remoteDidDisconnect = (delegate*<__APConnectionController*, int, void*, void>)&Module1.DispatchRemoteDidDisconnect,
            };
            // The controller, the ad controller and the audio client all receive the same context
            // pointer, so every callback can be tied back to this instance.
            this.controller = Module1.APConnectionControllerCreate(&callbacks, context);
            this.adController = Module1.SQInAppAdControllerCreate(&Module1.DispatchDisplayAd, context);
            this.audioNotificationClient = Module1.SQWindowsAudioNotificationClientCreate(&Module1.DispatchVadDeviceAdded, &Module1.DispatchVadDeviceRemoved, context);
        }

        // Methods
        private SQMDNSService GetDeviceWithAddress(string address)
        {
            // Linear search by IP string over the cached snapshot; the first device whose address
            // matches is returned, and null means no match or no snapshot yet.
            if (this.currentDevices != null)
            {
                int index = 0;
                if (0 < this.currentDevices.Count)
                {
                    do
                    {
                        SQMDNSService service = this.currentDevices[index];
                        // string.Compare with two arguments is case-sensitive and culture-aware;
                        // only a zero result counts as a match.
                        if (string.Compare(service.IPAddress, address) == 0)
                        {
                            return service;
                        }
                        index++;
                    }
                    while (index < this.currentDevices.Count);
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as the string overload, but on a native C string: each device's native
        /// ipAddress is compared with the native helper, and any nonzero result counts as equal.
        /// </summary>
        unsafe private SQMDNSService GetDeviceWithAddress(sbyte* address)
        {
            if (this.currentDevices != null)
            {
                int index = 0;
                if (0 < this.currentDevices.Count)
                {
                    do
                    {
                        SQMDNSService service = this.currentDevices[index];
                        if (Module1.CStringEqualToCString(Module1.SQStringCString(service.nativeDevice->ipAddress), address) != 0)
                        {
                            return service;
                        }
                        index++;
                    }
                    while (index < this.currentDevices.Count);
                }
            }
            GC.KeepAlive(this);
            return null;
        }

        /// <summary>
        /// Asks the ad controller to check for ads; any result arrives later through
        /// DispatchDisplayAd, which was registered in the constructor.
        /// </summary>
        unsafe public void CheckForAds()
        {
            Module1.SQInAppAdControllerCheckAds(this.adController);
            // Keeps this instance reachable until the native call returns, so the collector cannot
            // treat it as dead while its native pointer fields are in use.
            GC.KeepAlive(this);
        }

        unsafe public void ClearDeviceErrorState(SQMDNSService service)
        {
            Module1.APConnectionControllerClearDeviceErrorState(this.controller, service.nativeDevice);
            GC.KeepAlive(this);
        }

        unsafe public void ClearIgnoredAds()
        {
            Module1.SQInAppAdControllerClearIgnoredAds(this.adController);
            GC.KeepAlive(this);
        }

        unsafe public void ClearRecentDestinations()
        {
            Module1.APConnectionControllerClearRecentDevices(this.controller);
            GC.KeepAlive(this);
        }

        unsafe public void ClearRecentMediaFiles()
        {
            Module1.APConnectionControllerClearRecentMediaSources(this.controller);
            GC.KeepAlive(this);
        }

        unsafe public void ConnectToDevice(SQMDNSService device)
        {
            Module1.APConnectionControllerConnectToDevice(this.controller, device.nativeDevice);
            GC.KeepAlive(this);
        }

        unsafe public void ConnectToDeviceWithAudio(SQMDNSService device)
        {
            Module1.APConnectionControllerConnectToDeviceWithAudio(this.controller, device.nativeDevice);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Copies the code into a temporary ANSI buffer, decodes it natively, and copies the result
        /// into a managed string before freeing that buffer.
        /// </summary>
        unsafe public string ConvertQuickConnectCodeToIpAddress(string quickConnectCode)
        {
            IntPtr ptr = Marshal.StringToHGlobalAnsi(quickConnectCode);
            sbyte* address = (sbyte*)ptr.ToPointer();
            string str = new string(Module1.APRFBase30DecodeIP(address));
            Marshal.FreeHGlobal(new IntPtr(address));
            GC.KeepAlive(this);
            return str;
        }

        unsafe public void DenyRemotePairing(int remoteId)
        {
            Module1.APConnectionControllerDenyRemotePairing(this.controller);
            GC.KeepAlive(this);
        }

        unsafe public void DisconnectAudioFromDevice(SQMDNSService device)
        {
            Module1.APConnectionControllerDisconnectAudioFromDevice(this.controller, device.nativeDevice);
            GC.KeepAlive(this);
        }

        unsafe public void DisconnectFromAllDevices()
        {
            Module1.APConnectionControllerDisconnectAllDevices(this.controller);
            GC.KeepAlive(this);
        }

        unsafe public void DisconnectFromDevice(SQMDNSService device)
        {
            Module1.APConnectionControllerDisconnectFromDevice(this.controller, device.nativeDevice);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Walks the native linked list node by node, with each node's head being a device, and
        /// builds a new managed list in the same order.
        /// </summary>
        unsafe public List<SQMDNSService> GetAirPlayDeviceList()
        {
            _SQList* list = Module1.APConnectionControllerGetDevices(this.controller);
            List<SQMDNSService> devices = new List<SQMDNSService>();
            if (list != null)
            {
                do
                {
                    __APDevice * device = (__APDevice*)list->head;
                    // Looks up the previous snapshot, because currentDevices is replaced only
                    // after the loop, so a device already seen keeps its managed wrapper across
                    // refreshes.
                    SQMDNSService deviceWithNativeDevice = this.GetDeviceWithNativeDevice(device);
                    if (deviceWithNativeDevice != null)
                    {
                        // The existing wrapper gets the current native pointer, so later calls
                        // pass the controller the pointer from this list rather than an older one.
                        deviceWithNativeDevice.nativeDevice = device;
                    }
                    else
                    {
                        deviceWithNativeDevice = new SQMDNSService(device);
                    }
                    devices.Add(deviceWithNativeDevice);
                    list = list->next;
                }
                while (list != null);
            }
            // Replaces the snapshot even when the native list is empty, so a null list leaves an
            // empty cache rather than the previous devices.
            this.currentDevices = devices;
            GC.KeepAlive(this);
            return devices;
        }

        /// <summary>
        /// Maps the controller's capture type to the managed enum; any value without a case returns
        /// the display default set above.
        /// </summary>
        unsafe public SQWCaptureType GetCaptureType()
        {
            SQWCaptureType captureType = SQWCaptureType.SQWCaptureDisplay;
            switch (Module1.APConnectionControllerGetCaptureType(this.controller))
            {
                case SQCaptureType.SQCaptureDisplay:
                    captureType = SQWCaptureType.SQWCaptureDisplay;
                    break;

                case SQCaptureType.SQCaptureExtendedDisplay:
                    captureType = SQWCaptureType.SQWCaptureExtDisplay;
                    break;

                case SQCaptureType.SQCaptureRect:
                    captureType = SQWCaptureType.SQWCaptureRect;
                    break;

                case SQCaptureType.SQCaptureWindow:
                    captureType = SQWCaptureType.SQWCaptureWindow;
                    break;

                case SQCaptureType.SQCaptureApp:
                    captureType = SQWCaptureType.SQWCaptureApp;
                    break;
            }
            GC.KeepAlive(this);
            return captureType;
        }

        /// <summary>
        /// Returns the first cached wrapper that APDeviceEquals reports as equal to the given
        /// native device, or null when there is no snapshot or no match.
        /// </summary>
        unsafe public SQMDNSService GetDeviceWithNativeDevice(__APDevice* device)
        {
            if (this.currentDevices != null)
            {
                int index = 0;
                if (0 < this.currentDevices.Count)
                {
                    do
                    {
                        SQMDNSService service = this.currentDevices[index];
                        if (Module1.APDeviceEquals(device, service.nativeDevice) != 0)
                        {
                            return service;
                        }
                        index++;
                    }
                    while (index < this.currentDevices.Count);
                }
            }
            GC.KeepAlive(this);
            return null;
        }

        /// <summary>
        /// An errorType of zero means no error and gives null; otherwise the controller's message
        /// for that type is copied into a managed string.
        /// </summary>
        unsafe public string GetErrorMessageForDevice(SQMDNSService service)
        {
            byte errorType = service.nativeDevice->errorType;
            if (errorType != 0)
            {
                _SQString* message = Module1.APConnectionControllerErrorMessageForDevice(service.nativeDevice, (APConnectionControllerErrorType)errorType);
                if (message != null)
                {
                    string str = new string(Module1.SQStringCString(message));
                    GC.KeepAlive(this);
                    return str;
                }
            }
            GC.KeepAlive(this);
            return null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool GetIsAudioOnly()
        {
            // Only a native result of exactly 1 gives true; any other value, including other
            // nonzero ones, gives false.
            bool flag = Module1.APConnectionControllerGetIsAudioOnly(this.controller) == 1;
            GC.KeepAlive(this);
            return flag;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool GetIsDeviceMediaCapable(SQMDNSService device)
        {
            // Unlike the Get*Only methods, any nonzero native result counts as true here.
            bool flag = Module1.APDeviceIsMediaCapable(device.nativeDevice) != 0;
            GC.KeepAlive(this);
            return flag;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool GetIsMedia()
        {
            bool flag = Module1.APConnectionControllerGetIsMediaOnly(this.controller) == 1;
            GC.KeepAlive(this);
            return flag;
        }

        unsafe public double GetMediaDuration()
        {
            double duration = Module1.APConnectionControllerGetMediaDuration(this.controller);
            GC.KeepAlive(this);
            return duration;
        }

        /// <summary>
        /// Takes the controller's media location, asks the native helper for its last path
        /// component, and copies that. The component string is released after the copy, but the
        /// location string is not, since the controller still holds it.
        /// </summary>
        unsafe public string GetMediaFileName()
        {
            _SQString* mediaLocation = Module1.APConnectionControllerGetMediaLocation(this.controller);
            if (mediaLocation != null)
            {
                _SQString* lastComponent = Module1.SQStringLastPathComponent(Module1.SQStringCString(mediaLocation));
                string str = CLRConverters.SQStringToCLRString(lastComponent);
                Module1.SQObjectRelease(lastComponent);
                GC.KeepAlive(this);
                return str;
            }
            GC.KeepAlive(this);
            return null;
        }
        /// <summary>
        /// Returns the full stored media location, or null when the controller has none.
        /// </summary>
        unsafe public string GetMediaLocation()
        {
            _SQString* str = Module1.APConnectionControllerGetMediaLocation(this.controller);
            if (str != null)
            {
                string ret = new string(Module1.SQStringCString(str));
                GC.KeepAlive(this);
                return ret;
            }
            GC.KeepAlive(this);
            return null;
        }

        public IAirParrotNativeCallback GetNativeCallback()
        {
            return this.callback;
        }

        /// <summary>
        /// Iterates the native dictionary by index and wraps each value as an APRemoteDevice; keys
        /// serve only to fetch values and are not kept.
        /// </summary>
        unsafe public List<APRemoteDevice> GetPairedRemotes()
        {
            List<APRemoteDevice> list = new List<APRemoteDevice>();
            _SQDictionary* pairedRemotes = Module1.APConnectionControllerGetPairedRemotes(this.controller);
            if (pairedRemotes != null)
            {
                // The count is read once before the loop, so the result holds exactly that many
                // entries.
                int count = (int)Module1.SQDictionaryCount(pairedRemotes);
                int index = 0;
                if (0 < count)
                {
                    do
                    {
                        void* key = Module1.SQDictionaryKeyAtIndex(pairedRemotes, (uint)index);
                        APRemoteDevice item = new APRemoteDevice((_SQDictionary*)Module1.SQDictionaryObjectForKey(pairedRemotes, key));
                        list.Add(item);
                        index++;
                    }
                    while (index < count);
                }
            }
            GC.KeepAlive(this);
            return list;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool GetPlayState()
        {
            // Any positive native status reads as playing; zero or negative reads as not playing.
            bool flag = Module1.APConnectionControllerGetPlayPauseStatus(this.controller) > 0;
            GC.KeepAlive(this);
            return flag;
        }

        /// <summary>
        /// Encodes this machine's own IP address; when no address is available the method returns
        /// null without calling the encoder.
        /// </summary>
        public string GetQuickConnectCode()
        {
            string quickconnectCode = null;
            string nativeIPAddress = GetNativeIPAddress();
            if (nativeIPAddress != null)
            {
                quickconnectCode = GetQuickConnectCode(nativeIPAddress);
            }
            return quickconnectCode;
        }

        /// <summary>
        /// Converts the IP into a temporary ANSI buffer, encodes it natively, and copies the
        /// encoded C string before freeing the buffer.
        /// </summary>
        unsafe public string GetQuickConnectCode(string ip)
        {
            IntPtr ptr = Marshal.StringToHGlobalAnsi(ip);
            string str = new string(Module1.APRFBase30EncodeIP((sbyte*)ptr.ToPointer()));
            Marshal.FreeHGlobal(ptr);
            GC.KeepAlive(this);
            return str;
        }

        /// <summary>
        /// Static because it needs no controller; returns null when the native lookup gives no
        /// address.
        /// </summary>
        unsafe public static string GetNativeIPAddress()
        {
            string ipAddress = null;
            _SQString* str = Module1.GetIPAddress();
            if (str != null)
            {
                ipAddress = new string(Module1.SQStringCString(str));
            }
            return ipAddress;
        }

        /// <summary>
        /// Builds a FileInfo for each recent media path; entries that convert to null are skipped,
        /// so the result can be shorter than the native array.
        /// </summary>
        unsafe public List<FileInfo> GetRecentMediaFiles()
        {
            List<FileInfo> list = new List<FileInfo>();
            _SQArray* recentMediaSources = Module1.APConnectionControllerGetRecentMediaSources(this.controller);
            int index = 0;
            // The array count is re-read on every pass of the loop condition.
            if (0 < Module1.SQArrayCount(recentMediaSources))
            {
                do
                {
                    string str = CLRConverters.SQStringToCLRString((_SQString*)Module1.SQArrayObjectAtIndex(recentMediaSources, (uint)index));
                    if (str != null)
                    {
                        FileInfo item = new FileInfo(str);
                        list.Add(item);
                    }
                    index++;
                }
                while (index < Module1.SQArrayCount(recentMediaSources));
            }
            GC.KeepAlive(this);
            return list;
        }

        /// <summary>
        /// Returns the cached handle narrowed to int, not a value queried from the controller.
        /// </summary>
        unsafe public int GetSelectedApplication()
        {
            return (int)this.lastSelectedApplication;
        }

        public int GetSelectedDisplay()
        {
            return this.lastSelectedDisplayIndex;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool GetShowMouseCursor()
        {
            bool flag = Module1.APConnectionControllerGetShowMouse(this.controller);
            GC.KeepAlive(this);
            return flag;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool GetStretchAppsToFillScreen()
        {
            bool flag = Module1.APConnectionControllerGetStretchAppsToFillScreen(this.controller);
            GC.KeepAlive(this);
            return flag;
        }

        /// <summary>
        /// Reads the underscan stored on the native device directly, without going through the
        /// controller.
        /// </summary>
        unsafe public double GetUnderscan(SQMDNSService device)
        {
            return device.nativeDevice->underscan;
        }

        /// <summary>
        /// Converts the key to a native string and returns the stored value converted back;
        /// useSecure is passed straight through to choose the store.
        /// </summary>
        unsafe public string GetValueFromSQKVStore(string key, [MarshalAs(UnmanagedType.U1)] bool useSecure)
        {
            _SQString* str = CLRConverters.CLRStringToSQString(key);
            string ret = CLRConverters.SQStringToCLRString(Module1.APConnectionControllerGetValueFromKVStoreAsString(this.controller, str, useSecure));
            GC.KeepAlive(this);
            return ret;
        }

        unsafe public float GetVolumeLevel()
        {
            float volumeLevel = Module1.APConnectionControllerGetVolumeLevel(this.controller);
            GC.KeepAlive(this);
            return volumeLevel;
        }

        unsafe public void IgnoreAd(string imageURL)
        {
            Module1.SQInAppAdControllerIgnoreAd(this.adController, CLRConverters.CLRStringToSQString(imageURL));
            GC.KeepAlive(this);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool IsAnyDeviceConnected()
        {
            bool flag = Module1.APConnectionControllerIsAnyDeviceConnected(this.controller) == 1;
            GC.KeepAlive(this);
            return flag;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool IsRemoteConnected()
        {
            bool flag = Module1.APConnectionControllerIsRemoteConnected(this.controller);
            GC.KeepAlive(this);
            return flag;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool IsRemoteEnabled()
        {
            bool flag = Module1.APConnectionControllerIsRemoteEnabled(this.controller);
            GC.KeepAlive(this);
            return flag;
        }

        /// <summary>
        /// True only when rect capture is active and the saved rect is non-zero; selecting a
        /// display, extended display or application zeroes the rect, so this then gives false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsUsingMirroringRect()
        {
            return (((this.lastCaptureType == SQCaptureType.SQCaptureRect) && !this.lastActiveRect.IsZeroRect()) ? true : false);
        }

        /// <summary>
        /// Passes the code to the controller as a temporary ANSI string. On success it wraps the
        /// returned device and tags it with the code as Id; the wrapper is not added to
        /// currentDevices, so address lookups will not find it.
        /// </summary>
        unsafe public SQMDNSService QuickConnectWithCode(string code)
        {
            IntPtr ptr = Marshal.StringToHGlobalAnsi(code);
            sbyte* id = (sbyte*)ptr.ToPointer();
            __APDevice * device = Module1.APConnectionControllerConnectToDeviceWithCode(this.controller, id);
            Marshal.FreeHGlobal(new IntPtr(id));
            if (device != null)
            {
                SQMDNSService service = new SQMDNSService(device);
                service.Id = code;
                GC.KeepAlive(this);
                return service;
            }
            GC.KeepAlive(this);
            return null;
        }

        unsafe public void RefreshMDNS()
        {
            Module1.APConnectionControllerRefreshMDNS(this.controller);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Restarts the mDNS service only when a controller exists and UpdateNetworkData returns
        /// true; otherwise nothing is sent to native code.
        /// </summary>
        unsafe public void RefreshRemoteBroadcast()
        {
            if ((this.controller != null) && this.UpdateNetworkData())
            {
                Module1.APConnectionControllerRestartMDNSService(this.controller, false);
            }
            GC.KeepAlive(this);
        }

        unsafe public void RemoveMirroringRect()
        {
            // Builds a capture-info block as ints: [0] type, [1] display index, [2] window handle,
            // [3] cursor flag, [4..7] left, top, right, bottom, with the byte at offset 32 holding
            // the classic-desktop flag; here the rect ints are zeroed.
            _APVideoWindowsCaptureInfo* infoPtr = (_APVideoWindowsCaptureInfo*)Module1.malloc((uint)sizeof(_APVideoWindowsCaptureInfo));
            HWND__* lastSelectedApplication = this.lastSelectedApplication;
            // Falls back to the previous source: application capture when a window was selected,
            // otherwise display capture of the cached display index.
            SQCaptureType type = ((lastSelectedApplication == null) ? SQCaptureType.SQCaptureDisplay : SQCaptureType.SQCaptureApp);
            *(((int*)infoPtr)) = (int)type;
            ((int*)infoPtr)[3] = this.lastShouldRenderCursor ? 1 : 0;
            ((int*)infoPtr)[1] = this.lastSelectedDisplayIndex;
            ((int*)infoPtr)[2] = (int)lastSelectedApplication;

            ((int*)infoPtr)[4] = 0;
            ((int*)infoPtr)[5] = 0;
            ((int*)infoPtr)[6] = 0;
            ((int*)infoPtr)[7] = 0;
            *((sbyte*)infoPtr + 32) = this.lastUseClassicDesktopCapture ? ((sbyte)1) : ((sbyte)0);
            // The cache is updated before the native calls so that later SetShowMouseCursor calls
            // rebuild the block from this same state.
            this.lastCaptureType = type;
            this.lastActiveRect.SetZeroRect();
            // The capture type is sent before the capture info, the same order used by every
            // capture-selection method in this class.
            Module1.APConnectionControllerSetCaptureType(this.controller, type);
            Module1.APConnectionControllerSetMirrorCaptureInfo(this.controller, infoPtr);
            this.UpdateControllerWithSelectedSource(infoPtr);
            GC.KeepAlive(this);
        }

        unsafe public void RemoveRecentDevice(SQMDNSService device)
        {
            Module1.APConnectionControllerRemoveRecentDevice(this.controller, device.nativeDevice);
            GC.KeepAlive(this);
        }

        unsafe public void RestartMDNS()
        {
            Module1.APConnectionControllerRestartMDNSService(this.controller, false);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Wraps the code in a native string before freeing the ANSI buffer, so the buffer can go
        /// at once. The native string is released after the controller has verified it.
        /// </summary>
        unsafe public void SendRemotePairCode(string remoteCode, int remoteId)
        {
            IntPtr ptr = Marshal.StringToHGlobalAnsi(remoteCode);
            _SQString* code = Module1.SQStringWithCString((sbyte*)ptr.ToPointer(), 0);
            Marshal.FreeHGlobal(ptr);
            Module1.APConnectionControllerVerifyRemoteAuthCode(this.controller, code);
            Module1.SQObjectRelease(code);
            GC.KeepAlive(this);
        }

        unsafe public void SetAudioOnly([MarshalAs(UnmanagedType.U1)] bool isAudioOnly)
        {
            // Collapses the bool to exactly 0 or 1 before passing it as a byte.
            sbyte audioOnly = isAudioOnly ? ((sbyte)1) : ((sbyte)0);
            Module1.APConnectionControllerSetAudioOnly(this.controller, (byte)audioOnly);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Selects extended-display capture; the cursor flag comes from the argument and the other
        /// fields from the cache.
        /// </summary>
        unsafe public void SetExtendedDisplay([MarshalAs(UnmanagedType.U1)] bool shouldRenderCursor)
        {
            // The display index is one more than the displays reported, e.g. 2 displays give index
            // 3, and that value is also stored in lastSelectedDisplayIndex.
            _APVideoWindowsCaptureInfo* infoPtr = (_APVideoWindowsCaptureInfo*)Module1.malloc((uint)sizeof(_APVideoWindowsCaptureInfo));
            sbyte showCursor = shouldRenderCursor ? ((sbyte)1) : ((sbyte)0);
            *((int*)infoPtr) = (int)SQCaptureType.SQCaptureExtendedDisplay;
            ((int*)infoPtr)[1] = APDisplayItems.GetDisplays().Count + 1;
            ((int*)infoPtr)[2] = 0;
            ((int*)infoPtr)[3] = showCursor;
            *((sbyte*)infoPtr + 32) = this.lastUseClassicDesktopCapture ? ((sbyte)1) : ((sbyte)0);
            this.lastCaptureType = SQCaptureType.SQCaptureExtendedDisplay;
            // Reads the index back from the block, so the cache holds exactly what was sent.
            this.lastSelectedDisplayIndex = ((int*)infoPtr)[1];
            this.lastSelectedApplication = (HWND__*)0;
            this.lastShouldRenderCursor = showCursor != 0;
            this.lastActiveRect.SetZeroRect();
            Module1.APConnectionControllerSetCaptureType(this.controller, (SQCaptureType)(*((int*)infoPtr)));
            Module1.APConnectionControllerSetMirrorCaptureInfo(this.controller, infoPtr);
            this.UpdateControllerWithSelectedSource(infoPtr);
            GC.KeepAlive(this);
        }

        public void SetAutoReconnect([MarshalAs(UnmanagedType.U1)] bool reconnect)
        {
        }

        unsafe public void SetDefersStatPersistance([MarshalAs(UnmanagedType.U1)] bool defer)
        {
            Module1.APConnectionControllerSetDeferStatsPersistance(this.controller, defer);
            GC.KeepAlive(this);
        }

        unsafe public void SetDesiredFPS(float fps)
        {
            Module1.APConnectionControllerSetDesiredFPS(this.controller, fps);
            GC.KeepAlive(this);
        }

        unsafe public void SetForce720p([MarshalAs(UnmanagedType.U1)] bool force)
        {
            Module1.APConnectionControllerSetForce720p(this.controller, force ? ((byte)1) : ((byte)0));
            GC.KeepAlive(this);
        }

        unsafe public void SetIsMDNSListVisible([MarshalAs(UnmanagedType.U1)] bool isVisible)
        {
            Module1.APConnectionControllerSetIsDeviceListVisible(this.controller, isVisible);
            GC.KeepAlive(this);
        }

        unsafe public void SetMedia([MarshalAs(UnmanagedType.U1)] bool isMedia)
        {
            sbyte mediaOnly = isMedia ? ((sbyte)1) : ((sbyte)0);
            Module1.APConnectionControllerSetMediaOnly(this.controller, (byte)mediaOnly);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// A key that converts to null sets nothing; otherwise the native string is released after
        /// the controller has taken it.
        /// </summary>
        unsafe public void SetMediaLocation(string mediaUrl)
        {
            _SQString* str = CLRConverters.CLRStringToSQString(mediaUrl);
            if (str != null)
            {
                Module1.APConnectionControllerSetMediaOnlyLocation(this.controller, str);
                Module1.SQObjectRelease(str);
            }
            GC.KeepAlive(this);
        }

        unsafe public void SetMediaPosition(double position)
        {
            Module1.APConnectionControllerSetMediaPosition(this.controller, position);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Selects rect capture: writes the rect into ints [4..7] and keeps the cached display,
        /// application and cursor values in ints [1..3].
        /// </summary>
        unsafe public void SetMirroringRect(int left, int top, int right, int bottom)
        {
            _APVideoWindowsCaptureInfo* infoPtr = (_APVideoWindowsCaptureInfo*)Module1.malloc((uint)sizeof(_APVideoWindowsCaptureInfo));
            *((int*)infoPtr) = (int)SQCaptureType.SQCaptureRect;
            ((int*)infoPtr)[3] = this.lastShouldRenderCursor ? 1 : 0;
            ((int*)infoPtr)[1] = this.lastSelectedDisplayIndex;
            ((int*)infoPtr)[2] = (int)this.lastSelectedApplication;
            ((int*)infoPtr)[4] = left;
            ((int*)infoPtr)[5] = top;
            ((int*)infoPtr)[6] = right;
            ((int*)infoPtr)[7] = bottom;
            *((sbyte*)infoPtr + 32) = this.lastUseClassicDesktopCapture ? ((sbyte)1) : ((sbyte)0);
            // Caches the rect so SetShowMouseCursor can resend it and IsUsingMirroringRect reports
            // it; a zero rect here makes IsUsingMirroringRect false.
            this.lastCaptureType = SQCaptureType.SQCaptureRect;
            this.lastActiveRect.Left = left;
            this.lastActiveRect.Top = top;
            this.lastActiveRect.Right = right;
            this.lastActiveRect.Bottom = bottom;
            Module1.APConnectionControllerSetCaptureType(this.controller, (SQCaptureType)(*((int*)infoPtr)));
            Module1.APConnectionControllerSetMirrorCaptureInfo(this.controller, infoPtr);
            this.UpdateControllerWithSelectedSource(infoPtr);
            GC.KeepAlive(this);
        }

        public void SetNativeCallback(IAirParrotNativeCallback callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// Builds a native string from an ANSI copy of the password. The ANSI buffer and the native
        /// string are both freed after the controller call, and savePassword is passed straight
        /// through.
        /// </summary>
        unsafe public void SetPasswordForDevice(string password, SQMDNSService device, [MarshalAs(UnmanagedType.U1)] bool savePassword)
        {
            IntPtr ptr = Marshal.StringToHGlobalAnsi(password);
            sbyte* chars = (sbyte*)ptr.ToPointer();
            _SQString* passwd = Module1.SQStringWithCString(chars, 0);
            Module1.APConnectionControllerSetSavedPasswordForDevice(this.controller, passwd, device.nativeDevice, savePassword);
            Marshal.FreeHGlobal(new IntPtr(chars));
            Module1.SQObjectRelease(passwd);
            GC.KeepAlive(this);
        }

        unsafe public void SetPlayState([MarshalAs(UnmanagedType.U1)] bool isPlaying)
        {
            sbyte playing = isPlaying ? ((sbyte)1) : ((sbyte)0);
            Module1.APConnectionControllerSetPlayState(this.controller, (byte)playing);
            GC.KeepAlive(this);
        }

        unsafe public void SetPRD([MarshalAs(UnmanagedType.U1)] bool prd)
        {
            Module1.APConnectionControllerSetPRD(this.controller, prd ? 1 : 0);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Appends each device's native pointer to a new native list in order. An empty list sends
        /// a null list, while a null argument leaves the controller's recent devices unchanged.
        /// </summary>
        unsafe public void SetRecentDevices(List<SQMDNSService> recentDevices)
        {
            if (recentDevices != null)
            {
                int index;
                _SQList* devices = (_SQList*)0;
                index = 0;
                if (0 < recentDevices.Count)
                {
                    do
                    {
                        devices = Module1.APDeviceAppend(devices, recentDevices[index].nativeDevice);
                        index++;
                    }
                    while (index < recentDevices.Count);
                }
                Module1.APConnectionControllerSetRecentDevices(this.controller, devices);
            }
            GC.KeepAlive(this);
        }

        unsafe public void SetRemoteEnabled([MarshalAs(UnmanagedType.U1)] bool enable)
        {
            Module1.APConnectionControllerSetRemoteEnabled(this.controller, enable);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// A null path gives a zero pointer from StringToHGlobalAnsi, so the controller is not
        /// called; FreeHGlobal on zero does nothing.
        /// </summary>
        unsafe public void SetResourceLocation(string resourcePath)
        {
            IntPtr ptr = Marshal.StringToHGlobalAnsi(resourcePath);
            sbyte* path = (sbyte*)ptr.ToPointer();
            if (path != null)
            {
                Module1.APConnectionControllerSetResourcePath(this.controller, path);
            }
            Marshal.FreeHGlobal(new IntPtr(path));
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Selects one application window: display index 0, the handle in int [2], and the cursor
        /// flag from the argument.
        /// </summary>
        unsafe public void SetSelectedApplication(int hwnd, [MarshalAs(UnmanagedType.U1)] bool shouldRenderCursor)
        {
            _APVideoWindowsCaptureInfo* infoPtr = (_APVideoWindowsCaptureInfo*)Module1.malloc((uint)sizeof(_APVideoWindowsCaptureInfo));
            *((int*)infoPtr) = (int)SQCaptureType.SQCaptureApp;
            ((int*)infoPtr)[1] = 0;
            ((int*)infoPtr)[2] = hwnd;
            sbyte showCursor = shouldRenderCursor ? ((sbyte)1) : ((sbyte)0);
            ((int*)infoPtr)[3] = showCursor;
            *((sbyte*)infoPtr + 32) = this.lastUseClassicDesktopCapture ? ((sbyte)1) : ((sbyte)0);
            this.lastCaptureType = SQCaptureType.SQCaptureApp;
            this.lastSelectedDisplayIndex = 0;
            // The int is widened back into a handle pointer; RemoveMirroringRect later uses this
            // value to choose application capture.
            this.lastSelectedApplication = (HWND__*)hwnd;
            this.lastShouldRenderCursor = showCursor != 0;
            this.lastActiveRect.SetZeroRect();
            Module1.APConnectionControllerSetCaptureType(this.controller, (SQCaptureType)(*((int*)infoPtr)));
            Module1.APConnectionControllerSetMirrorCaptureInfo(this.controller, infoPtr);
            this.UpdateControllerWithSelectedSource(infoPtr);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Selects a display and starts with plain display capture; the display list is consulted
        /// only to decide whether to switch to extended mode.
        /// </summary>
        unsafe public void SetSelectedDisplay(int displayIndex, [MarshalAs(UnmanagedType.U1)] bool shouldRenderCursor)
        {
            _APVideoWindowsCaptureInfo* infoPtr = (_APVideoWindowsCaptureInfo*)Module1.malloc((uint)sizeof(_APVideoWindowsCaptureInfo));
            *((int*)infoPtr) = (int)SQCaptureType.SQCaptureDisplay;
            List<APDisplay> displays = APDisplayItems.GetDisplays();
            // The count check runs first, so an index past the end keeps display capture, e.g.
            // index 5 with 2 displays, instead of indexing out of range.
            if ((displays.Count > displayIndex) && displays[displayIndex].IsExtendedDisplay)
            {
                *((int*)infoPtr) = (int)SQCaptureType.SQCaptureExtendedDisplay;
            }
            ((int*)infoPtr)[1] = displayIndex;
            ((int*)infoPtr)[2] = 0;
            sbyte showCursor = shouldRenderCursor ? ((sbyte)1) : ((sbyte)0);
            ((int*)infoPtr)[3] = showCursor;
            *((sbyte*)infoPtr + 32) = this.lastUseClassicDesktopCapture ? ((sbyte)1) : ((sbyte)0);
            // Caches the type actually chosen, display or extended, by reading it back from the
            // block.
            this.lastCaptureType = (SQCaptureType)(*((int*)infoPtr));
            this.lastSelectedDisplayIndex = displayIndex;
            this.lastSelectedApplication = (HWND__*)0;
            this.lastShouldRenderCursor = showCursor != 0;
            this.lastActiveRect.SetZeroRect();
            Module1.APConnectionControllerSetCaptureType(this.controller, (SQCaptureType)(*((int*)infoPtr)));
            Module1.APConnectionControllerSetMirrorCaptureInfo(this.controller, infoPtr);
            this.UpdateControllerWithSelectedSource(infoPtr);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Resends the full cached selection with only the cursor flag changed, then also sets the
        /// controller's separate show-mouse flag.
        /// </summary>
        unsafe public void SetShowMouseCursor([MarshalAs(UnmanagedType.U1)] bool showCursor)
        {
            _APVideoWindowsCaptureInfo* infoPtr = (_APVideoWindowsCaptureInfo*)Module1.malloc((uint)sizeof(_APVideoWindowsCaptureInfo));
            *((int*)infoPtr) = (int)this.lastCaptureType;
            ((int*)infoPtr)[1] = this.lastSelectedDisplayIndex;
            ((int*)infoPtr)[2] = (int)this.lastSelectedApplication;
            ((int*)infoPtr)[3] = showCursor ? 1 : 0;
            ((int*)infoPtr)[4] = this.lastActiveRect.Left;
            ((int*)infoPtr)[5] = this.lastActiveRect.Top;
            ((int*)infoPtr)[6] = this.lastActiveRect.Right;
            ((int*)infoPtr)[7] = this.lastActiveRect.Bottom;
            *((sbyte*)infoPtr + 32) = this.lastUseClassicDesktopCapture ? ((sbyte)1) : ((sbyte)0);
            // Unlike the other capture methods, this one changes no source fields and does not
            // call UpdateControllerWithSelectedSource.
            this.lastShouldRenderCursor = showCursor;
            Module1.APConnectionControllerSetCaptureType(this.controller, (SQCaptureType)(*((int*)infoPtr)));
            Module1.APConnectionControllerSetMirrorCaptureInfo(this.controller, infoPtr);
            Module1.APConnectionControllerSetShowMouse(this.controller, showCursor);
            GC.KeepAlive(this);
        }

        public void SetStretchAppsToFillScreen([MarshalAs(UnmanagedType.U1)] bool stretchToFill)
        {
        }

        /// <summary>
        /// Sets the subtitle language from an ANSI copy, freed right after it is wrapped in a
        /// native string, and then sets the subtitle state.
        /// </summary>
        unsafe public void SetSubtitles(int subtitleOptions, string preferredLanguage)
        {
            IntPtr ptr = Marshal.StringToHGlobalAnsi(preferredLanguage);
            sbyte* language = (sbyte*)ptr.ToPointer();
            Module1.APConnectionControllerSetSubtitleLanguage(this.controller, Module1.SQStringWithCString(language, 0));
            Marshal.FreeHGlobal(ptr);
            Module1.APConnectionControllerSetSubtitleState(this.controller, subtitleOptions);
            GC.KeepAlive(this);
        }

        unsafe public void SetUnderscan(SQMDNSService device, double underscan)
        {
            // The double is narrowed to float for the native call.
            Module1.APConnectionControllerSetUnderscanForDevice(this.controller, (float)underscan, device.nativeDevice);
            GC.KeepAlive(this);
        }

        unsafe public void SetValueInKVStore(string key, string value, [MarshalAs(UnmanagedType.U1)] bool useSecure, [MarshalAs(UnmanagedType.U1)] bool deferPersist)
        {
            // Both strings are converted to native strings; useSecure and deferPersist are passed
            // through unchanged.
            _SQString* keyString = CLRConverters.CLRStringToSQString(key);
            _SQString* valueString = CLRConverters.CLRStringToSQString(value);
            Module1.APConnectionControllerStoreValueInKVStore(this.controller, keyString, valueString, useSecure, deferPersist);
            GC.KeepAlive(this);
        }

        unsafe public void SetVolumeLevel(float volumeLevel)
        {
            Module1.APConnectionControllerSetVolumeLevel(this.controller, volumeLevel);
            GC.KeepAlive(this);
        }

        unsafe public void SetVolumeLevelForDevice(float volumeLevel, SQMDNSService device)
        {
            Module1.APConnectionControllerSetVolumeLevelForDevice(this.controller, volumeLevel, device.nativeDevice);
            GC.KeepAlive(this);
        }

        unsafe public void UnPairRemote(int remoteId)
        {
            Module1.APConnectionControllerUnpairRemote(this.controller, remoteId);
            GC.KeepAlive(this);
        }

        unsafe public void SetNetworkReachable([MarshalAs(UnmanagedType.U1)] bool reachable)
        {
            Module1.APConnectionControllerSetIsNetworkReachable(this.controller, reachable);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Validates the key natively, then runs checks in fixed order: trial expiry, platform,
        /// product line, version. The first failure reports its own callback and returns false;
        /// true needs all checks to pass.
        /// </summary>
        unsafe public bool? ValidateLicenseKey(string sLicense)
        {
            IntPtr ptr = Marshal.StringToHGlobalAnsi(sLicense);
            // A null license record means the key did not validate; the method then clears the
            // error message and returns false.
            ZaltefenLicense* zaltefenLicensePtr = Module1.APConnectionControllerValidateAndReturnLicense((sbyte*)ptr.ToPointer());
            if (zaltefenLicensePtr != null)
            {
                // Current time in seconds, so trialLength in days is scaled by 86400.
                long time = Module1._time64(null);
                ushort num2 = zaltefenLicensePtr->trialLength;
                // A trial length of 0 skips this check. With 14, the trial fails once now is more
                // than 14 × 86400 = 1,209,600 seconds past expirationTime.
                if ((time - zaltefenLicensePtr->expirationTime) > (86400 * num2) && num2 != 0)
                {
                    this.callback.APNativeInvalidateTrial();
                    GC.KeepAlive(this);
                    return false;
                }
                byte num3 = zaltefenLicensePtr->platforms;
                // Isolates bit value 2 of the platform mask; the platform check passes when that
                // bit is set or the whole mask is exactly 0x1f.
                byte num4 = (byte)(num3 & 2);

                if ((num4 != 0) || (num3 == 0x1f))
                {
                    if (zaltefenLicensePtr->productLineID == 2)
                    {
                        if (zaltefenLicensePtr->versionNumber == 3)
                        {
                            this.callback.APNativeLicenseClearErrorMessage();
                            GC.KeepAlive(this);
                            return true;
                        }
                    }
                }
                // Reached only when the fast path failed; these checks find which condition
                // failed. For example, a mask of 0x04 has bit 2 clear and is not 0x1f, so it
                // reports the wrong OS.
                if ((num4 == 0) && (num3 != 0x1f))
                {
                    this.callback.APNativeLicenseForWrongOS();
                    GC.KeepAlive(this);
                    return false;
                }
                if (zaltefenLicensePtr->productLineID != 2)
                {
                    this.callback.APNativeLicenseForWrongProduct();
                    GC.KeepAlive(this);
                    return false;
                }
                if (zaltefenLicensePtr->versionNumber != 3)
                {
                    this.callback.APNativeLicenseForWrongVersion();
                    GC.KeepAlive(this);
                    return false;
                }
                this.callback.APNativeLicenseClearErrorMessage();
                GC.KeepAlive(this);
                return false;
            }
            this.callback.APNativeLicenseClearErrorMessage();
            GC.KeepAlive(this);
            return false;
        }

        /// <summary>
        /// Returns the VAD device id as a managed string, releasing the native string after the
        /// copy; null when the client reports none.
        /// </summary>
        unsafe public string GetZaltefenVADDeviceId()
        {
            _SQString* zaltefenVADDeviceId = Module1.SQWindowsAudioNotificationClientGetZaltefenVADDeviceId(audioNotificationClient);
            if (zaltefenVADDeviceId == null)
            {
                GC.KeepAlive(this);
                return null;
            }

            string str = CLRConverters.SQStringToCLRString(zaltefenVADDeviceId);
            Module1.SQObjectRelease(zaltefenVADDeviceId);
            GC.KeepAlive(this);
            return str;
        }

        /// <summary>
        /// Returns the default render device's id, using the same copy-then-release pattern as
        /// GetZaltefenVADDeviceId, and null when there is none.
        /// </summary>
        unsafe public string GetDefaultAudioDeviceId()
        {
            _SQString* defaultDeviceId = Module1.SQWindowsAudioNotificationClientGetDefaultDeviceId(audioNotificationClient, SQWindowsAudioDeviceType.SQWindowsAudioDeviceTypeRender);
            if (defaultDeviceId == null)
            {
                GC.KeepAlive(this);
                return null;
            }

            string str = CLRConverters.SQStringToCLRString(defaultDeviceId);
            Module1.SQObjectRelease(defaultDeviceId);
            GC.KeepAlive(this);
            return str;
        }
    }
}

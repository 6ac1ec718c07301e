// The module's native types, declared once at the 32-bit offsets that the code reads.
using System.Runtime.InteropServices;

/// <summary>
/// Handle types used only through pointers. They declare no fields.
/// </summary>
public struct HWND__ { }
public struct HMONITOR__ { }
public struct HDC__ { }
public struct HICON__ { }

[StructLayout(LayoutKind.Sequential)]
public struct tagRECT { public int left, top, right, bottom; }

/// <summary>
/// An opaque 16-byte block whose bytes are never named here.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _GUID { }

/// <summary>
/// Opaque object types reached only through pointers and the SQ functions that take them.
/// </summary>
public struct _SQString { }
internal struct _SQArray { }
internal struct _SQDictionary { }
internal struct _SQData { }
internal struct _SQValue { }
internal struct _SQTimer { }

[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct _SQCondition { }

/// <summary>
/// Fixed-size blocks with no named fields, so they can be embedded at the right size. At 24 bytes,
/// this is the space that listLock and timerLock take in _SQMDNSEnumerate, set up by
/// InitializeCriticalSection.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct _RTL_CRITICAL_SECTION { }

/// <summary>
/// A 12-byte node with 32-bit pointers: head and value share offset 0, prev is at 4 and next at 8.
/// Walks such as SQMDNSEnumerateDeviceNamed follow next until null and read value.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 12)]
internal unsafe struct _SQList
{
	[FieldOffset(0)] public void* head;
	[FieldOffset(0)] public void* value;
	[FieldOffset(4)] public _SQList* prev;
	[FieldOffset(8)] public _SQList* next;
}

/// <summary>
/// Numbered from 1, so no member has the value 0.
/// </summary>
internal enum _SQObjectType
{
	SQObjectTypeString = 1,
	SQObjectTypeData,
	SQObjectTypeValue,
	SQObjectTypeArray,
	SQObjectTypeDictionary,
	SQObjectTypeTimer,
}

internal enum _SQLogLevel
{
	/// <summary>
	/// Numbered from 1, while Zaltefen.LogLevel numbers from 0, so the two do not share values.
	/// </summary>
	SQLogLevelError = 1,
	SQLogLevelWarning,
	SQLogLevelInfo,
	SQLogLevelDebug,
	SQLogLevelVerbose,
}

public enum SQCaptureType
{
	SQCaptureDisplay = 0,
	SQCaptureExtendedDisplay = 1,
	SQCaptureRect = 2,
	SQCaptureWindow = 3,
	SQCaptureApp = 4,
}

internal enum APConnectionControllerErrorType
{
	APConnectionControllerErrorNone = 0,
	APConnectionControllerErrorUnknown,
	APConnectionControllerErrorDeviceInUse,
	APConnectionControllerErrorConnectionFailed,
	APConnectionControllerErrorQuickConnectError,
	APConnectionControllerErrorRequiresAudio,
}

internal enum SQWindowsAudioDeviceType
{
	SQWindowsAudioDeviceTypeRender = 0,
	SQWindowsAudioDeviceTypeCapture = 1,
}

// A receiver: the fields SQMDNSService and HashDeviceList read at fixed offsets.
[StructLayout(LayoutKind.Explicit, Size = 272)]
public unsafe struct __APDevice
{
	/// <summary>
	/// Offsets assume 4-byte pointers, so name at 12 is followed by ipAddressV6 at 16. Bytes with
	/// no field, such as 24 to 27 and 52 to 87, count toward the 272-byte size but are not named.
	/// </summary>
	[FieldOffset(0)] public int retainCount;
	[FieldOffset(4)] public byte isConnectable;
	[FieldOffset(8)] public int deviceType;
	[FieldOffset(12)] public _SQString* name;
	[FieldOffset(16)] public _SQString* ipAddressV6;
	[FieldOffset(20)] public _SQString* ipAddress;
	[FieldOffset(28)] public _SQString* id;
	[FieldOffset(32)] public int mirroringPort;
	[FieldOffset(36)] public int audioPort;
	[FieldOffset(40)] public int mediaPort;
	[FieldOffset(44)] public byte hasPin;
	[FieldOffset(45)] public byte hasPassword;
	[FieldOffset(48)] public _SQString* savedPassword;
	[FieldOffset(88)] public int supportedProtocols;
	[FieldOffset(120)] public byte errorType;
	[FieldOffset(121)] public byte isActive;
	[FieldOffset(122)] public byte isRecentDevice;
	[FieldOffset(123)] public byte state;
	[FieldOffset(126)] public byte isAudioConnected;
	[FieldOffset(127)] public byte isMirroringConnected;
	[FieldOffset(129)] public byte isMediaConnected;
	[FieldOffset(130)] public byte isAudioEnabled;
	[FieldOffset(136)] public byte previouslyConnected;
	[FieldOffset(140)] public float volumeLevel;
	[FieldOffset(148)] public float underscan;
	/// <summary>
	/// Holds the owning _SQMDNSEnumerate as an int, which ResolveReply casts back to a pointer.
	/// </summary>
	[FieldOffset(160)] public int enumerate;
	[FieldOffset(169)] public byte isResolving;
	[FieldOffset(173)] public byte sspQueryFailed;
	[FieldOffset(176)] public byte specificConnect;
	[FieldOffset(204)] public _SQString* friendlyName;
	[FieldOffset(216)] public _SQString* macAddress;
	[FieldOffset(220)] public _SQString* roomName;
}

// The receiver browser: the offsets that Module1.Discovery.cs reads.
[StructLayout(LayoutKind.Explicit, Size = 168)]
internal unsafe struct _SQMDNSEnumerate
{
	[FieldOffset(0)] public byte isRunning;
	[FieldOffset(6)] public byte isMdnsResponderServiceRunning;
	[FieldOffset(8)] public byte isListVisible;
	/// <summary>
	/// listChanged is a function pointer of type delegate*&lt;_SQMDNSEnumerate*, void*, void&gt;,
	/// called with context.
	/// </summary>
	[FieldOffset(12)] public void* listChanged;
	[FieldOffset(16)] public void* context;
	[FieldOffset(24)] public byte listFlag;
	/// <summary>
	/// An 8-byte hash at offset 28, which is not 8-byte aligned. The explicit layout allows that.
	/// </summary>
	[FieldOffset(28)] public ulong listHash;
	[FieldOffset(36)] public _DNSServiceRef_t* browseRef;
	[FieldOffset(60)] public _RTL_CRITICAL_SECTION listLock;
	[FieldOffset(84)] public _RTL_CRITICAL_SECTION timerLock;
	[FieldOffset(120)] public double browseTimeInterval;
	/// <summary>
	/// Holds the _SQTimer pointer as an int. A value of 0 means there is no timer.
	/// </summary>
	[FieldOffset(128)] public int browseTimer;
	[FieldOffset(136)] public _SQList* devices;
	[FieldOffset(140)] public _SQList* airPlayDevices;
	[FieldOffset(144)] public _SQList* castDevices;
	[FieldOffset(148)] public _SQList* reflectorDevices;
	[FieldOffset(152)] public _SQList* lostDevices;
	[FieldOffset(160)] public _SQList* resolvingDevices;
	[FieldOffset(164)] public byte saveMDNSRecordInAPDevice;
	[FieldOffset(165)] public byte resolveIPAddressInBrowse;
	[FieldOffset(166)] public byte disableDeviceIDNormalization;
}

internal struct _SQHTTPRequestManager { }
internal struct _APNetworkClient { }
internal struct _APVideoWindowsCapture { }
internal struct _APWindowsInputCapture { }
internal struct _APInputCapture { }
internal struct _APOHTTPHeaderSettings { }
internal struct _SQPixelBuffer { }

// What to capture, as AirParrotNative's Set* methods fill it.
[StructLayout(LayoutKind.Explicit, Size = 36)]
internal unsafe struct _APVideoWindowsCaptureInfo
{
	/// <summary>
	/// rect spans offsets 16 to 31, so useClassicDesktopCapture follows at 32 within the 36 bytes.
	/// </summary>
	[FieldOffset(0)] public SQCaptureType captureType;
	[FieldOffset(4)] public int displayIndex;
	[FieldOffset(8)] public HWND__* hwnd;
	[FieldOffset(12)] public int showCursor;
	[FieldOffset(16)] public tagRECT rect;
	[FieldOffset(32)] public byte useClassicDesktopCapture;
}

// A licence as the check returns it.
[StructLayout(LayoutKind.Sequential)]
internal struct ZaltefenLicense
{
	public long expirationTime;
	public ushort trialLength;
	public byte platforms;
	public byte productLineID;
	public byte versionNumber;
}

namespace Zaltefen
{
	public enum LogLevel { E, W, I, D, V }

	/// <summary>
	/// AirPlay is 1, the value Module1.SQMDNSServiceDeviceTypeAirPlay stores in deviceType.
	/// </summary>
	public enum SQMDNSServiceDeviceType { Unknown, AirPlay, GoogleCast, Reflector }

	/// <summary>
	/// The four callbacks report a phone-home and a validation, each as success or failure. A
	/// successful validation also passes the key and whether it is blacklisted.
	/// </summary>
	public interface ISQLicenseValidationCallback
	{
		void SQLicensePhoneHomeDidSucceedCallback();
		void SQLicensePhoneHomeDidFailCallback();
		void SQLicenseValidateDidSucceedCallback(string key, bool isBlackListed);
		void SQLicenseValidateDidFailCallback();
	}
}

namespace Zaltefen.Native
{
	[StructLayout(LayoutKind.Sequential)]
	public struct APRect { public int left, top, right, bottom; }

	// A display as APDisplayItems builds it and Zaltefen.APDisplay reads it.
	[StructLayout(LayoutKind.Explicit, Size = 64)]
	public unsafe struct APDisplay
	{
		/// <summary>
		/// name is an embedded std.basic_string taking 24 bytes, so monitor starts at 24.
		/// </summary>
		[FieldOffset(0)] public std.basic_string name;
		[FieldOffset(24)] public HMONITOR__* monitor;
		[FieldOffset(28)] public HDC__* hdc;
		[FieldOffset(32)] public int displayIndex;
		[FieldOffset(36)] public int resolutionHeight;
		[FieldOffset(40)] public int resolutionWidth;
		[FieldOffset(44)] public byte isExtendedDisplay;
		[FieldOffset(48)] public tagRECT rect;
	}

	// An application as the window list builds it: its process, names, window and icon, and the
	// applications under it (a vector of shared pointers).
	[StructLayout(LayoutKind.Explicit, Size = 72)]
	public unsafe struct APApplication
	{
		[FieldOffset(0)] public int processID;
		/// <summary>
		/// Each string takes 24 bytes (4 to 27 and 28 to 51), followed by the window and icon
		/// handles and then children from offset 60.
		/// </summary>
		[FieldOffset(4)] public std.basic_string name;
		[FieldOffset(28)] public std.basic_string windowName;
		[FieldOffset(52)] public HWND__* hwnd;
		[FieldOffset(56)] public HICON__* icon;
		[FieldOffset(60)] internal std.ApplicationVector children;
	}
}

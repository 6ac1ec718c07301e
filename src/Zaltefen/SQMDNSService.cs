/*
 * Wraps a native device record behind a managed object. One constructor creates a new native
 * device and the other passes an existing one through the native retain call; the resulting
 * pointer is kept in nativeDevice. Most properties read or write that record directly at the byte
 * offsets listed below, turning stored string objects into managed strings and single bytes into
 * bools. A few properties instead ask native functions for identity, equality and connection
 * state. Disposing calls the native dispose routine on the explicit path and the native finalize
 * routine otherwise.
 */
using System;
using System.Runtime.ExceptionServices;

using Zaltefen.Native;

namespace Zaltefen
{
	public sealed partial class SQMDNSService : IDisposable
	{
		/// <summary>
		/// These are byte offsets into the native device record. Each must match the native layout
		/// exactly, because the properties read and write raw memory at these positions, and a
		/// wrong value silently touches a neighbouring field.
		/// </summary>
		private const int IsConnectableOffset = 4;
		private const int DeviceTypeOffset = 8;
		private const int NameOffset = 12;
		private const int IpAddressV6Offset = 16;
		private const int IpAddressV4Offset = 20;
		private const int IdOffset = 28;
		private const int MirroringPortOffset = 32;
		private const int AudioPortOffset = 36;
		private const int MediaPortOffset = 40;
		/// <summary>
		/// HasPin and HasPassword sit in adjacent single bytes, so writes to either must stay one
		/// byte wide.
		/// </summary>
		private const int HasPinOffset = 44;
		private const int HasPasswordOffset = 45;
		private const int SavedPasswordOffset = 48;
		private const int SupportedProtocolsOffset = 88;
		private const int GeneralErrorOffset = 120;
		private const int IsActiveOffset = 121;
		private const int IsRecentDeviceOffset = 122;
		private const int IsAudioConnectedOffset = 126;
		private const int IsMirroringConnectedOffset = 127;
		private const int IsMediaConnectedOffset = 129;
		private const int IsAudioEnabledOffset = 130;
		private const int PreviouslyConnectedOffset = 136;
		private const int VolumeLevelOffset = 140;
		private const int UnderscanOffset = 148;
		private const int SspQueryFailedOffset = 173;
		private const int SpecificConnectOffset = 176;
		private const int FriendlyNameOffset = 204;
		private const int MacAddressOffset = 216;
		private const int RoomNameOffset = 220;

		public SQMDNSService()
		{
			unsafe
			{
				this.overrideDisplayName = null;
				// The object starts with a freshly created native device instead of wrapping an
				// existing one.
				this.nativeDevice = Module1.APDeviceCreate();
			}
			GC.KeepAlive(this);
		}

		public unsafe SQMDNSService(__APDevice* device)
		{
			this.overrideDisplayName = null;
			// Wraps an existing device through the native retain call, and stores the pointer that
			// call returns.
			this.nativeDevice = Module1.APDeviceRetain(device);
			GC.KeepAlive(this);
		}

		private unsafe byte* DeviceField(int offset)
		{
			// Every field accessor goes through here: the device pointer plus a byte offset, for
			// example offset 44 for the pin flag.
			return (byte*)this.nativeDevice + offset;
		}

		public bool SQMDNSServiceEqualsService(SQMDNSService service)
		{
			if (this == null || service == null)
			{
				return false;
			}
			unsafe
			{
				// A wrapper is equal to itself without a native call. Otherwise the two native
				// devices are compared, and any nonzero result means equal.
				if (service == this)
				{
					return true;
				}
				var result = 0 != Module1.APDeviceEquals(this.nativeDevice, service.nativeDevice);
				GC.KeepAlive(this);
				return result;
			}
		}

		public unsafe int AudioPort
		{
			get
			{
				return *(int*)DeviceField(AudioPortOffset);
			}
			set
			{
				*(int*)DeviceField(AudioPortOffset) = value;
			}
		}

		public unsafe SQMDNSServiceDeviceType DeviceType
		{
			get
			{
				return (SQMDNSServiceDeviceType)(*(int*)DeviceField(DeviceTypeOffset));
			}
			set
			{
				*(int*)DeviceField(DeviceTypeOffset) = (int)(value);
			}
		}

		public unsafe string DisplayName
		{
			get 
			{
				// The lookup order is the override, then the friendly name, then the quick-connect
				// code derived from the IPv4 address, and finally null. A device with neither a
				// friendly name nor an IPv4 address therefore shows no name.
				if (this.overrideDisplayName != null)
				{
					return this.overrideDisplayName;
				}
				var _displayName = *(_SQString**)DeviceField(FriendlyNameOffset);
				if (_displayName != null)
				{
					var result = new string(Module1.SQStringCString(_displayName));
					GC.KeepAlive(this);
					return result;
				}
				if (this.QuickConnectCode != null)
				{
					GC.KeepAlive(this);
					return this.QuickConnectCode;
				}
				GC.KeepAlive(this);
				return null;
			}
		}

		public unsafe bool SSPQueryFailed
		{
			get
			{
				// Any nonzero byte reads as true.
				return 0 != *DeviceField(SspQueryFailedOffset);
			}
		}

		public unsafe bool specificConnect
		{
			get
			{
				return 0 != *DeviceField(SpecificConnectOffset);
			}
			set
			{
				*(bool*)DeviceField(SpecificConnectOffset) = value;
			}
		}

		/// <summary>
		/// Reads the single error byte widened to int, so values run from 0 to 255; hasError below
		/// tests the same byte.
		/// </summary>
		public unsafe int errorType => *DeviceField(GeneralErrorOffset);

		public unsafe bool hasError { get { return *DeviceField(GeneralErrorOffset) != 0; } }

		public unsafe bool HasPassword
		{
			get
			{
				// Only a byte equal to exactly 1 reads as true, so a stored 2 reads as false,
				// unlike the nonzero tests used by SSPQueryFailed and IsReflector.
				bool result = *DeviceField(HasPasswordOffset) == 1;
				return result;
			}
			set
			{
				// Writing exactly 1 or 0 keeps the value readable by the exact-1 getter.
				var password = value ? 1 : 0;
				*(sbyte*)DeviceField(HasPasswordOffset) = (sbyte)password;
			}
		}

		public unsafe bool HasPin
		{
			get
			{
				bool result = *DeviceField(HasPinOffset) == 1;
				return result;
			}
			set
			{
				var pin = value ? 1 : 0;
				*(sbyte*)DeviceField(HasPinOffset) = (sbyte)pin;
			}

		}

		public unsafe bool IsReflector { get { return 0 != *DeviceField(IsConnectableOffset); } }
		/// <summary>
		/// Tests bit 1 of the protocol mask: 6 (binary 110) gives (6 &gt;&gt; 1) &amp; 1 = 1, which
		/// is true, while 5 (binary 101) gives 0, which is false.
		/// </summary>
		public unsafe bool IsAirPlayMirroring { get { return ((*(uint*)DeviceField(SupportedProtocolsOffset) >> 1) & 1) != 0; } }

		public unsafe string MacAddress
		{
			get
			{
				var _macAddress = *(_SQString**)DeviceField(MacAddressOffset);
				if (_macAddress != null)
				{
					var result = new string(Module1.SQStringCString(_macAddress));
					GC.KeepAlive(this);
					return result;
				}
				GC.KeepAlive(this);
				return null;
			}
		}

		public unsafe string Id
		{
			get
			{
				var _id = *(_SQString**)DeviceField(IdOffset);
				if (_id != null)
				{
					var result = new string(Module1.SQStringCString(_id));
					GC.KeepAlive(this);
					return result;
				}
				GC.KeepAlive(this);
				return null;
			}
			set
			{
				// The old string object is released before its pointer is overwritten, otherwise
				// that reference would be lost. The new value is a fresh UTF-8 copy, and a null
				// value stores a null pointer.
				Module1.SQObjectRelease(*(_SQString**)DeviceField(IdOffset));
				*(_SQString**)DeviceField(IdOffset) = CLRConverters.CLRStringToSQString(value);
				GC.KeepAlive(this);
			}
		}

		public unsafe string Identifier
		{
			get
			{
				// Unlike the other string properties, the identifier comes from a native call
				// instead of a fixed offset.
				var _identifier = Module1.APDeviceGetIdentifier(this.nativeDevice);
				if (_identifier != null)
				{
					var result = new string(Module1.SQStringCString(_identifier));
					GC.KeepAlive(this);
					return result;
				}
				GC.KeepAlive(this);
				return null;
			}
		}

		public unsafe string IPAddress
		{
			get
			{
				// IPv4 is preferred; IPv6 is used only when no IPv4 string is stored.
				var _ipAddressV4 = *(_SQString**)DeviceField(IpAddressV4Offset);
				if (_ipAddressV4 != null)
				{
					var result = new string(Module1.SQStringCString(_ipAddressV4));
					GC.KeepAlive(this);
					return result;
				}
				var _ipAddressV6 = *(_SQString**)DeviceField(IpAddressV6Offset);
				if (_ipAddressV6 != null)
				{
					var result = new string(Module1.SQStringCString(_ipAddressV6));
					GC.KeepAlive(this);
					return result;
				}
				GC.KeepAlive(this);
				return null;
			}
		}

		public unsafe bool isActive
		{
			get
			{
				// The same exact-1 rule as HasPassword applies to this and the other
				// connection-state bytes below.
				bool isActive = *DeviceField(IsActiveOffset) == 1;
				return isActive;
			}
			set
			{
				var active = value ? 1 : 0;
				*(sbyte*)DeviceField(IsActiveOffset) = (sbyte)active;
			}
		}

		public unsafe bool isAudioConnected
		{
			get
			{
				bool isAudioConnected = *DeviceField(IsAudioConnectedOffset) == 1;
				return isAudioConnected;
			}
			set
			{
				var active = value ? 1 : 0;
				*(sbyte*)DeviceField(IsAudioConnectedOffset) = (sbyte)active;
			}

		}

		public unsafe bool isAudioEnabled
		{
			get
			{
				bool isAudioEnabled = *DeviceField(IsAudioEnabledOffset) == 1;
				return isAudioEnabled;
			}
			set
			{
				var active = value ? 1 : 0;
				*(sbyte*)DeviceField(IsAudioEnabledOffset) = (sbyte)active;
			}
		}

		/// <summary>
		/// Only a native result of exactly 1 counts as connected or connecting.
		/// </summary>
		public unsafe bool isConnected { get { var result = 1 == Module1.APDeviceIsConnected(this.nativeDevice); GC.KeepAlive(this); return result; } }
		public unsafe bool isConnecting { get { var result = 1 == Module1.APDeviceIsConnecting(this.nativeDevice); GC.KeepAlive(this); return result; } }
		public unsafe bool isMirroringConnected
		{
			get
			{
				bool isMirroringConnected = *DeviceField(IsMirroringConnectedOffset) == 1;
				return isMirroringConnected;
			}
			set
			{
				var active = value ? 1 : 0;
				*(sbyte*)DeviceField(IsMirroringConnectedOffset) = (sbyte)active;
			}
		}
		public unsafe bool isMediaConnected
		{
			get
			{
				bool isMediaConnected = *DeviceField(IsMediaConnectedOffset) == 1;
				return isMediaConnected;
			}
			set
			{
				var active = value ? 1 : 0;
				*(sbyte*)DeviceField(IsMediaConnectedOffset) = (sbyte)active;
			}
		}

		public unsafe bool isRecentDevice
		{
			get
			{
				bool isRecentDevice = *DeviceField(IsRecentDeviceOffset) == 1;
				return isRecentDevice;
			}
			set
			{
				var active = value ? 1 : 0;
				*(sbyte*)DeviceField(IsRecentDeviceOffset) = (sbyte)active;
			}
		}


		public unsafe int MediaPort
		{
			get
			{
				return *(int*)DeviceField(MediaPortOffset);
			}
			set
			{
				*(int*)DeviceField(MediaPortOffset) = value;
			}
		}

		public unsafe int MirroringPort
		{
			get
			{
				return *(int*)DeviceField(MirroringPortOffset);
			}
			set
			{
				*(int*)DeviceField(MirroringPortOffset) = value;
			}
		}

		public unsafe string Name
		{
			get
			{
				var _name = *(_SQString**)DeviceField(NameOffset);
				if (_name != null)
				{
					var result = new string(Module1.SQStringCString(_name));
					GC.KeepAlive(this);
					return result;
				}
				GC.KeepAlive(this);
				return null;
			}
		}

		public unsafe bool previouslyConnected
		{
			get
			{
				bool previouslyConnected = *DeviceField(PreviouslyConnectedOffset) == 1;
				return previouslyConnected;
			}
			set
			{
				var active = value ? 1 : 0;
				*(sbyte*)DeviceField(PreviouslyConnectedOffset) = (sbyte)active;
			}
		}

		public unsafe string QuickConnectCode
		{
			get
			{
				var _ipAddressV4 = *(_SQString**)DeviceField(IpAddressV4Offset);
				if (_ipAddressV4 != null)
				{
					// The code is derived from the IPv4 text alone, so a device known only by IPv6
					// has no quick-connect code and, without a friendly name, no DisplayName.
					var result = new string(Module1.APRFBase30EncodeIP(Module1.SQStringCString(_ipAddressV4)));
					GC.KeepAlive(this);
					return result;
				}
				GC.KeepAlive(this);
				return null;
			}
		}

		public unsafe string RoomName
		{
			get
			{
				var roomName = *(_SQString**)DeviceField(RoomNameOffset);
				if (roomName != null)
				{
					var result = new string(Module1.SQStringCString(roomName));
					GC.KeepAlive(this);
					return result;
				}
				GC.KeepAlive(this);
				return null;
			}
		}

		public unsafe string SavedPassword
		{
			get
			{
				var _savedPassword = *(_SQString**)DeviceField(SavedPasswordOffset);
				if (_savedPassword != null)
				{
					var result = new string(Module1.SQStringCString(_savedPassword));
					GC.KeepAlive(this);
					return result;
				}
				GC.KeepAlive(this);
				return null;
			}
		}

		public unsafe int SupportedProtocols
		{
			get
			{
				// Returns the whole bit mask, of which IsAirPlayMirroring tests bit 1.
				return *(int*)DeviceField(SupportedProtocolsOffset);
			}
			set
			{
				*(int*)DeviceField(SupportedProtocolsOffset) = value;
			}
		}

		public unsafe float underscan
		{
			get
			{
				return *(float*)DeviceField(UnderscanOffset);
			}
			set
			{
				*(float*)DeviceField(UnderscanOffset) = value;
			}
		}

		public unsafe float volumeLevel
		{
			get
			{
				return *(float*)DeviceField(VolumeLevelOffset);
			}
			set
			{
				*(float*)DeviceField(VolumeLevelOffset) = value;
			}
		}

		public sealed override string ToString()
		{
			unsafe
			{
				// A null string concatenates as empty, so a device with no name still yields a
				// summary that starts with a space.
				string result = this.Name;
				result += " " + this.IPAddress;
				result += " " + this.DeviceType.ToString();

				// Id is read twice here, and each read builds a new managed string.
				if (Id != null)
				{
					result += " Id: " + Id;
				}

				bool isAudioEnabled = this.isAudioEnabled;
				result += " isAudioEnabled: " + isAudioEnabled.ToString();

				bool isRecent = this.isRecentDevice;
				result += " isRecent: " + isRecent.ToString();

				bool isActive = this.isActive;
				result += " isActive: " + isActive.ToString();

				bool isAudio = this.isAudioConnected;
				result += " isAudioConnected: " + isAudio.ToString();
				bool isMirroring = this.isMirroringConnected;
				result += " isMirroringConnected: " + isMirroring.ToString();
				bool isMedia = this.isMediaConnected;
				result += " isMediaConnected: " + isMedia.ToString();

				int audioPort = this.AudioPort;
				result += " AudioPort: " + audioPort.ToString();

				return result;
			}

		}

		[HandleProcessCorruptedStateExceptions]
		protected void Dispose(bool disposing)
		{
			// An explicit dispose runs the native dispose routine; the other path runs the native
			// finalize routine instead.
			if (disposing)
			{
				unsafe
				{
					Native_Dispose();
				}
			}
			else
			{
				Native_Finalize();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// When set, this takes priority over every stored name in DisplayName; both constructors
		/// start it as null.
		/// </summary>
		private string overrideDisplayName;
		/// <summary>
		/// This is the raw pointer to the wrapped native device. Every offset-based property
		/// dereferences it, so it must stay valid for as long as this object is used.
		/// </summary>
		public unsafe __APDevice* nativeDevice;


	}
}

// Receiver discovery: once started, an enumerate browses every browse interval the receivers' service type, resolves each one it is
// told of into a device (address, mirroring port, TXT record) and reports the list when it
// changed since it was last reported.
using System;
using System.Text;
using Zaltefen;

internal partial class Module1
{
	internal const int SQMDNSServiceDeviceTypeAirPlay = 1;

	/// <summary>
	/// Allocates the browser zeroed, so devices, browseRef, browseTimer and listFlag start empty or
	/// 0. isListVisible starts at 1 and passes are set 5 seconds apart. Nothing browses until
	/// SQMDNSEnumerateStart.
	/// </summary>
	internal static unsafe _SQMDNSEnumerate* SQMDNSEnumerateCreate(delegate*<_SQMDNSEnumerate*, void*, void> listChanged, void* context)
	{
		_SQMDNSEnumerate* self = (_SQMDNSEnumerate*)malloc((uint)sizeof(_SQMDNSEnumerate));
		*self = default;
		InitializeCriticalSection(&self->listLock);
		InitializeCriticalSection(&self->timerLock);
		self->listChanged = listChanged;
		self->context = context;
		self->isListVisible = 1;
		self->browseTimeInterval = 5.0;
		return self;
	}

	internal static unsafe void SQMDNSEnumerateStart(_SQMDNSEnumerate* self)
	{
		// A second Start while running returns here, so one browser never holds two browses or two
		// timers.
		if (self->isRunning != 0)
		{
			return;
		}
		fixed (byte* regType = Encoding.ASCII.GetBytes("_airplay._tcp\0"))
		{
			// A nonzero DNS-SD error only leaves isMdnsResponderServiceRunning at 0. isRunning and
			// the timer are still set below.
			self->isMdnsResponderServiceRunning = DNSServiceBrowse(&self->browseRef, 0, 0, (sbyte*)regType, null, &BrowseReplyCallback, self) == 0 ? (byte)1 : (byte)0;
		}
		self->isRunning = 1;
		EnterCriticalSection(&self->timerLock);
		self->browseTimer = (int)SQTimerCreate(self->browseTimeInterval, &SQMDNSEnumerateBrowseTimerFired, self);
		LeaveCriticalSection(&self->timerLock);
	}

	internal static unsafe void SQMDNSEnumerateBrowseTimerFired(_SQTimer* timer, void* context)
	{
		SQMDNSEnumerateBrowse((_SQMDNSEnumerate*)context);
	}

	// One pass: take the changes, then report the list if it changed or was not yet reported.
	internal static unsafe void SQMDNSEnumerateBrowse(_SQMDNSEnumerate* self)
	{
		bool report = false;
		EnterCriticalSection(&self->listLock);
		if (self->browseRef != null)
		{
			DNSServiceProcessResult(self->browseRef);
		}
		// The hash starts from the same value on every pass, so it can be compared with listHash
		// from the previous pass.
		ulong hash = 14695981039346656037uL;
		HashDeviceList(&hash, self->devices);
		// listFlag is 0 after create and after each stop, so the first visible pass after Start
		// reports even an unchanged or empty list. While isListVisible is 0 nothing is reported,
		// but listHash still moves on. So once a report has been made, a change made while hidden
		// is not reported when the list is visible again unless the list changes further.
		if (self->isListVisible != 0 && (hash != self->listHash || self->listFlag == 0))
		{
			self->listFlag = 1;
			report = true;
		}
		self->listHash = hash;
		LeaveCriticalSection(&self->listLock);
		// The callback runs after listLock is released, so it does not hold up other threads
		// waiting on the list.
		if (report && self->listChanged != null)
		{
			((delegate*<_SQMDNSEnumerate*, void*, void>)self->listChanged)(self, self->context);
		}
	}

	/// <summary>
	/// The timer is destroyed first, then the browse is freed under listLock, so a pass holding the
	/// lock finishes before browseRef goes away. Clearing isRunning lets Start run again. Devices
	/// stay listed unless removeServices is nonzero.
	/// </summary>
	internal static unsafe void SQMDNSEnumerateStopInternal(_SQMDNSEnumerate* self, int removeServices)
	{
		EnterCriticalSection(&self->timerLock);
		if (self->browseTimer != 0)
		{
			SQTimerDestroy((_SQTimer*)self->browseTimer);
			self->browseTimer = 0;
		}
		LeaveCriticalSection(&self->timerLock);
		EnterCriticalSection(&self->listLock);
		if (self->browseRef != null)
		{
			DNSServiceRefDeallocate(self->browseRef);
			self->browseRef = null;
		}
		self->isRunning = 0;
		self->listFlag = 0;
		LeaveCriticalSection(&self->listLock);
		if (removeServices != 0)
		{
			_SQMDNSEnumerateRemoveAllServices(self);
		}
	}

	/// <summary>
	/// Linear search by exact name that returns the first match or null. BrowseReply reuses a
	/// device found here instead of creating a second one with the same name.
	/// </summary>
	private static unsafe __APDevice* SQMDNSEnumerateDeviceNamed(_SQMDNSEnumerate* self, sbyte* name)
	{
		for (_SQList* node = self->devices; node != null; node = node->next)
		{
			if (CStringEqualToCString(SQStringCString(((__APDevice*)node->value)->name), name) != 0)
			{
				return (__APDevice*)node->value;
			}
		}
		return null;
	}

	/// <summary>
	/// A reply without the add flag drops and releases the named device. An add reply resolves a
	/// new or known device on the spot. A new device is listed only if it comes out with an
	/// address, otherwise it is released. A known device stays listed even if this resolve fails.
	/// </summary>
	internal static unsafe void BrowseReply(_DNSServiceRef_t* serviceRef, uint flags, uint interfaceIndex, int error, sbyte* name, sbyte* type, sbyte* domain, _SQMDNSEnumerate* self, int attempt)
	{
		if (error != 0)
		{
			return;
		}
		__APDevice* existing = SQMDNSEnumerateDeviceNamed(self, name);
		if ((flags & kDNSServiceFlagsAdd) == 0)
		{
			if (existing != null)
			{
				self->devices = SQListRemove(self->devices, existing);
				APDeviceRelease(existing);
			}
			return;
		}
		__APDevice* device = existing != null ? existing : APDeviceCreate();
		if (existing == null)
		{
			device->name = SQStringWithCString(name, 0);
			device->friendlyName = (_SQString*)SQObjectRetain(device->name);
			device->deviceType = SQMDNSServiceDeviceTypeAirPlay;
		}
		_DNSServiceRef_t* resolveRef;
		// The resolve runs to completion here. After SQMDNSResolveDeviceTxtRecord,
		// DNSServiceProcessResult delivers ResolveReply with the device as its context, and then
		// the ref is freed. If DNSServiceResolve fails, the device is left unresolved.
		if (DNSServiceResolve(&resolveRef, 0, interfaceIndex, name, type, domain, &ResolveReply, device) == 0)
		{
			SQMDNSResolveDeviceTxtRecord(self, device);
			DNSServiceProcessResult(resolveRef);
			DNSServiceRefDeallocate(resolveRef);
		}
		if (existing == null)
		{
			if (device->ipAddress != null)
			{
				self->devices = SQListAppend(self->devices, device, (uint)sizeof(__APDevice));
			}
			else
			{
				APDeviceRelease(device);
			}
		}
	}

	/// <summary>
	/// isResolving is cleared and the device leaves resolvingDevices before the error check, so a
	/// failed resolve does not leave it marked. A host that yields no IPv4 address keeps the
	/// previous ipAddress.
	/// </summary>
	internal static unsafe void ResolveReply(_DNSServiceRef_t* serviceRef, uint flags, uint interfaceIndex, int error, sbyte* fullName, sbyte* hostTarget, ushort port, ushort txtLength, byte* txtRecord, void* context)
	{
		__APDevice* device = (__APDevice*)context;
		_SQMDNSEnumerate* self = (_SQMDNSEnumerate*)device->enumerate;
		self->resolvingDevices = SQListRemove(self->resolvingDevices, device);
		device->isResolving = 0;
		if (error != 0)
		{
			return;
		}
		_SQString* address = SQMDNSResolveHostAddress(new string(hostTarget));
		if (address != null)
		{
			SQObjectRelease(device->ipAddress);
			device->ipAddress = address;
		}
		device->mirroringPort = port;
		_SQData* txt = SQDataWithBytes(txtRecord, txtLength);
		SQMDNSParseMirroringMDNSRecordData(device, txt);
		SQObjectRelease(txt);
	}

	// A host's IPv4 address: the literal itself, or the first one the name resolves to.
	internal static unsafe _SQString* SQMDNSResolveHostAddress(string host)
	{
		try
		{
			foreach (System.Net.IPAddress address in System.Net.Dns.GetHostAddresses(host))
			{
				if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
				{
					return CLRConverters.CLRStringToSQString(address.ToString());
				}
			}
		}
		catch (System.Net.Sockets.SocketException)
		{
		}
		return null;
	}

	// A TXT record: length-prefixed "key=value" entries. Returns false when an entry overruns the
	// record, has no key, or a number that does not parse; the entries before it are kept.
	internal static unsafe bool _SQMDNSParseMirroringMDNSRecord(__APDevice* device, void* txtRecord, uint length)
	{
		byte* bytes = (byte*)txtRecord;
		uint offset = 0;
		// Each entry is a length byte followed by that many bytes. For example, bytes 04 'p' 'w'
		// '=' '1' give "pw=1", the offset goes 0, 1, 5, and hasPassword becomes 1.
		while (offset < length)
		{
			uint entryLength = bytes[offset++];
			if (offset + entryLength > length)
			{
				return false;
			}
			string entry = Encoding.UTF8.GetString(bytes + offset, (int)entryLength);
			offset += entryLength;
			int separator = entry.IndexOf('=');
			// An index of -1 means there is no '=' and 0 means an empty key. A zero-length entry
			// gives "" and fails here too.
			if (separator <= 0)
			{
				return false;
			}
			string value = entry.Substring(separator + 1);
			switch (entry.Substring(0, separator).ToLowerInvariant())
			{
				case "deviceid":
					SQObjectRelease(device->id);
					device->id = CLRConverters.CLRStringToSQString(value);
					break;
				case "pw":
					// Only exactly "1" or "true" sets the flag. "TRUE" or "yes" clears it.
					device->hasPassword = value == "1" || value == "true" ? (byte)1 : (byte)0;
					break;
				case "pin":
					device->hasPin = value == "1" || value == "true" ? (byte)1 : (byte)0;
					break;
				case "features":
					// A 0x prefix in either case switches to hex: "0x1F" gives 31 and "0xFFFFFFFF"
					// gives -1, while "31" is read as decimal. A failed TryParse writes 0 into the
					// device field before false is returned.
					bool hex = value.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
					if (!int.TryParse(hex ? value.Substring(2) : value, hex ? System.Globalization.NumberStyles.HexNumber : System.Globalization.NumberStyles.Integer, null, out device->supportedProtocols))
					{
						return false;
					}
					break;
				case "audioport":
					if (!int.TryParse(value, out device->audioPort))
					{
						return false;
					}
					break;
				case "mediaport":
					if (!int.TryParse(value, out device->mediaPort))
					{
						return false;
					}
					break;
			}
		}
		return true;
	}
}

// Devices: reference-counted receivers; two are equal when their identifiers are.
using System.Threading;

internal partial class Module1
{
	internal static unsafe __APDevice* APDeviceCreate()
	{
		// The record is zeroed. Its retain count of 1 belongs to the caller, and its volume starts
		// at 1.
		__APDevice* device = (__APDevice*)malloc((uint)sizeof(__APDevice));
		*device = default;
		device->retainCount = 1;
		device->volumeLevel = 1f;
		return device;
	}

	internal static unsafe __APDevice* APDeviceRetain(__APDevice* device)
	{
		if (device != null)
		{
			// Interlocked keeps counts right when the worker task and callers retain and release
			// at the same time. The device is returned so calls can be nested.
			Interlocked.Increment(ref device->retainCount);
		}
		return device;
	}

	internal static unsafe void APDeviceRelease(__APDevice* device)
	{
		// Only the release that brings the count to 0 releases the strings and frees the record.
		if (device == null || Interlocked.Decrement(ref device->retainCount) != 0)
		{
			return;
		}
		SQObjectRelease(device->name);
		SQObjectRelease(device->ipAddressV6);
		SQObjectRelease(device->ipAddress);
		SQObjectRelease(device->id);
		SQObjectRelease(device->savedPassword);
		SQObjectRelease(device->friendlyName);
		SQObjectRelease(device->macAddress);
		SQObjectRelease(device->roomName);
		free(device);
	}

	// The advertised id, else the address.
	internal static unsafe _SQString* APDeviceGetIdentifier(__APDevice* device)
	{
		if (device == null)
		{
			return null;
		}
		// The id is used first, then the IPv4 address, then the IPv6 address.
		return device->id != null ? device->id : (device->ipAddress != null ? device->ipAddress : device->ipAddressV6);
	}

	internal static unsafe int APDeviceEquals(__APDevice* device, __APDevice* other)
	{
		if (device == other)
		{
			return 1;
		}
		if (device == null || other == null)
		{
			return 0;
		}
		_SQString* identifier = APDeviceGetIdentifier(device);
		// The same pointer is always equal. Otherwise the identifiers decide, and a device with no
		// identifier equals only itself.
		return identifier != null && SQObjectEquals(identifier, APDeviceGetIdentifier(other)) != 0 ? 1 : 0;
	}
}

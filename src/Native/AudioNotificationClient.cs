// The audio notification client: watches the audio endpoints for the project's own virtual
// audio device and reports when it is added or removed.
using System.Runtime.InteropServices;
using Zaltefen;

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct _SQWindowsAudioNotificationClient
{
	public void* deviceAdded; // delegate*<_SQWindowsAudioNotificationClient*, void*, void>
	public void* deviceRemoved; // delegate*<_SQWindowsAudioNotificationClient*, void*, void>
	/// <summary>
	/// Passed back unchanged as the second argument of both callbacks.
	/// </summary>
	public void* context;
	public _SQString* vadDeviceId; // the virtual audio device last seen, or null
}

internal partial class Module1
{
	/// <summary>
	/// The device is looked up before the endpoint callbacks are registered, so a device already
	/// present is stored and its later removal can be matched.
	/// </summary>
	internal static unsafe _SQWindowsAudioNotificationClient* SQWindowsAudioNotificationClientCreate(delegate*<_SQWindowsAudioNotificationClient*, void*, void> deviceAdded, delegate*<_SQWindowsAudioNotificationClient*, void*, void> deviceRemoved, void* context)
	{
		_SQWindowsAudioNotificationClient* client = (_SQWindowsAudioNotificationClient*)malloc((uint)sizeof(_SQWindowsAudioNotificationClient));
		client->deviceAdded = deviceAdded;
		client->deviceRemoved = deviceRemoved;
		client->context = context;
		client->vadDeviceId = SQWindowsAudioNotificationClientFindVADDeviceId();
		AudioEndpointsRegisterClient(client, &SQWindowsAudioNotificationClientOnDeviceAdded, &SQWindowsAudioNotificationClientOnDeviceRemoved);
		return client;
	}

	private const string SQWindowsAudioVADName = "Zaltefen Virtual Audio Device";

	// The first render endpoint whose name holds the virtual audio device's name, as a new
	// string; null when there is none.
	private static unsafe _SQString* SQWindowsAudioNotificationClientFindVADDeviceId()
	{
		// Only render endpoints count, and the name test is a substring match. Find returns the
		// first match in enumeration order, so any render endpoint whose name contains the
		// constant qualifies.
		AudioEndpoint endpoint = AudioEndpointsEnumerate().Find(e => e.Flow == (int)SQWindowsAudioDeviceType.SQWindowsAudioDeviceTypeRender && e.Name.Contains(SQWindowsAudioVADName));
		return endpoint == null ? null : CLRConverters.CLRStringToSQString(endpoint.Id);
	}

	/// <summary>
	/// Any endpoint arrival triggers a fresh search. deviceAdded fires only when the first matching
	/// endpoint's id equals the arriving id; the new string then replaces the stored one, which is
	/// released.
	/// </summary>
	private static unsafe void SQWindowsAudioNotificationClientOnDeviceAdded(void* self, char* deviceId)
	{
		_SQWindowsAudioNotificationClient* client = (_SQWindowsAudioNotificationClient*)self;
		_SQString* vadDeviceId = SQWindowsAudioNotificationClientFindVADDeviceId();
		// Arrivals of other endpoints leave the stored id alone and release the fresh search
		// result.
		if (vadDeviceId == null || CLRConverters.SQStringToCLRString(vadDeviceId) != new string(deviceId))
		{
			SQObjectRelease(vadDeviceId);
			return;
		}
		SQObjectRelease(client->vadDeviceId);
		client->vadDeviceId = vadDeviceId;
		((delegate*<_SQWindowsAudioNotificationClient*, void*, void>)client->deviceAdded)(client, client->context);
	}

	/// <summary>
	/// No search is needed here: the removed id is compared with the stored one. Removals of other
	/// endpoints, or removals while nothing is stored, are ignored.
	/// </summary>
	private static unsafe void SQWindowsAudioNotificationClientOnDeviceRemoved(void* self, char* deviceId)
	{
		_SQWindowsAudioNotificationClient* client = (_SQWindowsAudioNotificationClient*)self;
		if (client->vadDeviceId == null || CLRConverters.SQStringToCLRString(client->vadDeviceId) != new string(deviceId))
		{
			return;
		}
		SQObjectRelease(client->vadDeviceId);
		client->vadDeviceId = null;
		((delegate*<_SQWindowsAudioNotificationClient*, void*, void>)client->deviceRemoved)(client, client->context);
	}

	/// <summary>
	/// Searches anew on each call instead of reading the stored id, and returns a new string or
	/// null. The client argument is not used.
	/// </summary>
	internal static unsafe _SQString* SQWindowsAudioNotificationClientGetZaltefenVADDeviceId(_SQWindowsAudioNotificationClient* client)
	{
		return SQWindowsAudioNotificationClientFindVADDeviceId();
	}

	internal static unsafe _SQString* SQWindowsAudioNotificationClientGetDefaultDeviceId(_SQWindowsAudioNotificationClient* client, SQWindowsAudioDeviceType type)
	{
		// The device type is passed as an int flow, and the default endpoint's id comes back as a
		// new string.
		return CLRConverters.CLRStringToSQString(AudioEndpointsGetDefault((int)type));
	}
}

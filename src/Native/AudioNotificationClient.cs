// The audio notification client: watches the audio endpoints for the project's own virtual
// audio device and reports when it is added or removed.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct _SQWindowsAudioNotificationClient
{
	public void* deviceAdded; // delegate*<_SQWindowsAudioNotificationClient*, void*, void>
	public void* deviceRemoved; // delegate*<_SQWindowsAudioNotificationClient*, void*, void>
	public void* context;
}

internal partial class Module1
{
	internal static unsafe _SQWindowsAudioNotificationClient* SQWindowsAudioNotificationClientCreate(delegate*<_SQWindowsAudioNotificationClient*, void*, void> deviceAdded, delegate*<_SQWindowsAudioNotificationClient*, void*, void> deviceRemoved, void* context)
	{
		_SQWindowsAudioNotificationClient* client = (_SQWindowsAudioNotificationClient*)malloc((uint)sizeof(_SQWindowsAudioNotificationClient));
		client->deviceAdded = deviceAdded;
		client->deviceRemoved = deviceRemoved;
		client->context = context;
		return client;
	}
}

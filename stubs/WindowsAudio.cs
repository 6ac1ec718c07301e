// Replaces the Windows audio endpoint interfaces that the module's volume callback implements.
using System.Runtime.InteropServices;

internal struct IUnknown { }
internal struct IAudioEndpointVolumeCallback { }

// The notification: the event context, then the mute flag at 16 and the master volume at 20.
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct AUDIO_VOLUME_NOTIFICATION_DATA { }

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct APAudioEndpointVolumeCallback
{
	public void* vtable;
	public _APAudioWinCapture* systemAudio;
}

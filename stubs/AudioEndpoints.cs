// Stand-in for the Windows audio endpoints (the device enumerator and its notifications): the
// endpoints are those the ZALTEFEN_AUDIO_ENDPOINTS setting lists, each id|name|flow|default
// (flow render or capture, default 1 for the flow's default endpoint) with ';' between them.
// AudioEndpointsRefresh re-reads the setting and tells each registered client which endpoints
// were added and removed since it last heard, the way Windows calls OnDeviceAdded and
// OnDeviceRemoved.
using System;
using System.Collections.Generic;

// Flow as EDataFlow numbers it: render 0, capture 1.
internal sealed class AudioEndpoint
{
	public string Id, Name;
	public int Flow;
	public bool IsDefault;
}

internal sealed class AudioEndpointsClient
{
	public IntPtr Client, Added, Removed;
	public HashSet<string> Known = new HashSet<string>();
}

internal partial class Module1
{
	private static readonly List<AudioEndpointsClient> audioEndpointsClients = new List<AudioEndpointsClient>();

	internal static List<AudioEndpoint> AudioEndpointsEnumerate()
	{
		List<AudioEndpoint> endpoints = new List<AudioEndpoint>();
		string setting = Environment.GetEnvironmentVariable("ZALTEFEN_AUDIO_ENDPOINTS");
		if (string.IsNullOrEmpty(setting))
		{
			return endpoints;
		}
		foreach (string entry in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] fields = entry.Split('|');
			endpoints.Add(new AudioEndpoint { Id = fields[0], Name = fields[1], Flow = fields[2] == "capture" ? 1 : 0, IsDefault = fields[3] == "1" });
		}
		return endpoints;
	}

	// Null when the flow has no default endpoint.
	internal static string AudioEndpointsGetDefault(int flow)
	{
		AudioEndpoint endpoint = AudioEndpointsEnumerate().Find(e => e.Flow == flow && e.IsDefault);
		return endpoint == null ? null : endpoint.Id;
	}

	internal static unsafe void AudioEndpointsRegisterClient(void* client, delegate*<void*, char*, void> added, delegate*<void*, char*, void> removed)
	{
		lock (audioEndpointsClients)
		{
			AudioEndpointsClient registration = new AudioEndpointsClient { Client = (IntPtr)client, Added = (IntPtr)added, Removed = (IntPtr)removed };
			AudioEndpointsEnumerate().ForEach(e => registration.Known.Add(e.Id));
			audioEndpointsClients.Add(registration);
		}
	}

	internal static unsafe void AudioEndpointsRefresh()
	{
		lock (audioEndpointsClients)
		{
			HashSet<string> current = new HashSet<string>();
			AudioEndpointsEnumerate().ForEach(e => current.Add(e.Id));
			foreach (AudioEndpointsClient registration in audioEndpointsClients)
			{
				foreach (string id in new List<string>(registration.Known))
				{
					if (!current.Contains(id))
					{
						registration.Known.Remove(id);
						fixed (char* deviceId = id)
						{
							((delegate*<void*, char*, void>)registration.Removed)((void*)registration.Client, deviceId);
						}
					}
				}
				foreach (string id in current)
				{
					if (registration.Known.Add(id))
					{
						fixed (char* deviceId = id)
						{
							((delegate*<void*, char*, void>)registration.Added)((void*)registration.Client, deviceId);
						}
					}
				}
			}
		}
	}
}

// Connecting to receivers: a connection per device (mirroring, and audio when asked), passwords,
// errors, quick-connect codes, recent devices and volume. Connections are made on a worker
// thread; the callbacks come from there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using Zaltefen;

internal sealed partial class ConnectionControllerState
{
	/// <summary>
	/// One entry per device that is connecting or connected. The sockets stay null until their
	/// channel is tried, and Audio stays null when audio was not asked for or has been dropped
	/// since. A failed try leaves a closed client behind, not null.
	/// </summary>
	internal sealed class Connection
	{
		public TcpClient Mirroring, Audio;
		public bool WithAudio;
	}

	/// <summary>
	/// Keyed by device pointer. Each key holds the retain taken in APConnectionControllerConnect,
	/// and APConnectionControllerCloseConnection drops it when it removes the entry. Every access
	/// locks the state object, because the worker task and callers touch this dictionary from
	/// different threads.
	/// </summary>
	public readonly Dictionary<IntPtr, Connection> Connections = new Dictionary<IntPtr, Connection>();
	/// <summary>
	/// Newest first. Each entry holds a retain that APDeviceForgetRecent gives back when the entry
	/// leaves the list.
	/// </summary>
	public readonly List<IntPtr> Recents = new List<IntPtr>();
	/// <summary>
	/// The controller's level. Each new connection starts at it, and
	/// APConnectionControllerSetVolumeLevel sends it to every entry.
	/// </summary>
	public float VolumeLevel = 1f;
}

internal partial class Module1
{
	/// <summary>
	/// A state of 0 means idle. APConnectionControllerConnect accepts only idle devices, and
	/// APConnectionControllerCloseConnection puts devices back to 0.
	/// </summary>
	internal const byte APDeviceStateConnecting = 1, APDeviceStateConnected = 2;
	internal const int APDeviceFeatureMedia = 0x4;
	/// <summary>
	/// Milliseconds. It bounds both the TCP connect wait and the wait for the receiver's first
	/// reply line.
	/// </summary>
	private const int APConnectionTimeout = 3000;

	internal static unsafe int APDeviceIsConnected(__APDevice* device)
	{
		return device->state == APDeviceStateConnected ? 1 : 0;
	}

	internal static unsafe int APDeviceIsConnecting(__APDevice* device)
	{
		return device->state == APDeviceStateConnecting ? 1 : 0;
	}

	internal static unsafe int APDeviceIsMediaCapable(__APDevice* device)
	{
		// A device counts as media-capable when the 0x4 bit is set in its supportedProtocols mask.
		return (device->supportedProtocols & APDeviceFeatureMedia) != 0 ? 1 : 0;
	}

	internal static unsafe _SQList* APDeviceAppend(_SQList* list, __APDevice* device)
	{
		return SQListAppend(list, device, (uint)sizeof(__APDevice));
	}

	internal static unsafe void APConnectionControllerConnectToDevice(__APConnectionController* controller, __APDevice* device)
	{
		APConnectionControllerConnect(controller, device, false);
	}

	internal static unsafe void APConnectionControllerConnectToDeviceWithAudio(__APConnectionController* controller, __APDevice* device)
	{
		APConnectionControllerConnect(controller, device, true);
	}

	/// <summary>
	/// Runs on the caller's thread and returns at once: it claims the device under the lock and
	/// leaves all socket work to a thread-pool task.
	/// </summary>
	private static unsafe void APConnectionControllerConnect(__APConnectionController* controller, __APDevice* device, bool withAudio)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		lock (state)
		{
			// A device that is already connecting or connected is left alone, so a second call
			// cannot open a second connection for it.
			if (device->state != 0)
			{
				return;
			}
			device->state = APDeviceStateConnecting;
			// Clears the last error so the device no longer shows it while the new attempt runs.
			device->errorType = 0;
			device->isAudioEnabled = withAudio ? (byte)1 : (byte)0;
			// The retain taken here belongs to the Connections entry;
			// APConnectionControllerCloseConnection releases it on every path that ends the
			// attempt.
			state.Connections[(IntPtr)APDeviceRetain(device)] = new ConnectionControllerState.Connection { WithAudio = withAudio };
		}
		// The pointers travel into the task as IntPtr values and are cast back inside it.
		IntPtr controllerPointer = (IntPtr)controller, devicePointer = (IntPtr)device;
		Task.Run(() => APConnectionControllerOpenConnection((__APConnectionController*)controllerPointer, (__APDevice*)devicePointer));
	}

	// Opens the channel and answers the receiver's first word: "OK", "PASSWORD" or "BUSY".
	private static unsafe string APConnectionControllerOpenChannel(__APDevice* device, string mode, int port, out TcpClient client)
	{
		// The client goes out through the out parameter even when the attempt fails, so the
		// caller's field then holds a closed client rather than null.
		client = new TcpClient();
		try
		{
			// If the connect does not finish within the timeout, it is turned into a
			// SocketException. The catch below then maps it to "FAILED", the same as a refused
			// connect, which Wait reports wrapped in an AggregateException.
			if (!client.ConnectAsync(CLRConverters.SQStringToCLRString(device->ipAddress), port).Wait(APConnectionTimeout))
			{
				throw new SocketException((int)SocketError.TimedOut);
			}
			StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
			// The request is one line: the mode, then the saved password or "-" when there is
			// none. For example, "CONNECT audio -".
			writer.WriteLine("CONNECT " + mode + " " + (device->savedPassword != null ? CLRConverters.SQStringToCLRString(device->savedPassword) : "-"));
			// The timeout covers only the reply. Setting it back to 0 lets later reads on the open
			// socket wait without limit.
			client.ReceiveTimeout = APConnectionTimeout;
			// ReadLine gives null when the receiver closes before answering. That null becomes
			// "CLOSED", which the caller treats as a failure.
			string answer = new StreamReader(client.GetStream()).ReadLine();
			client.ReceiveTimeout = 0;
			// Only an "OK" leaves the socket open; any other reply closes it before returning.
			if (answer != "OK")
			{
				client.Close();
			}
			return answer ?? "CLOSED";
		}
		catch (Exception e) when (e is SocketException || e is IOException || e is AggregateException)
		{
			client.Close();
			return "FAILED";
		}
	}

	/// <summary>
	/// Runs on the worker task. It opens the mirror channel, then the audio channel if asked, and
	/// turns the first bad answer into a password prompt or an error. On success it marks the
	/// device connected, sends the volume, starts a session, moves the device to the front of the
	/// recents and raises didConnect.
	/// </summary>
	private static unsafe void APConnectionControllerOpenConnection(__APConnectionController* controller, __APDevice* device)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		ConnectionControllerState.Connection connection;
		lock (state)
		{
			// The indexer reads the entry that APConnectionControllerConnect registered before it
			// started this task.
			connection = state.Connections[(IntPtr)device];
		}
		// The stored password is loaded only when none is held in memory and the device says it
		// needs one. It is retained because the store keeps ownership of the string it returns,
		// while APDeviceRelease later releases savedPassword.
		if (device->savedPassword == null && device->hasPassword != 0)
		{
			device->savedPassword = SQKVStoreGetValue(APDevicePasswordKey(device), true);
			SQObjectRetain(device->savedPassword);
		}
		string answer = APConnectionControllerOpenChannel(device, "mirror", device->mirroringPort, out connection.Mirroring);
		if (answer == "OK" && connection.WithAudio)
		{
			// The audio channel uses the mirror port when the device gives no audio port (0).
			answer = APConnectionControllerOpenChannel(device, "audio", device->audioPort != 0 ? device->audioPort : device->mirroringPort, out connection.Audio);
			// Any audio answer other than "OK" becomes "AUDIO", including "BUSY" and "PASSWORD".
			// The mirror socket already open is closed below with the rest of the connection.
			answer = answer == "OK" ? answer : "AUDIO";
		}
		if (answer != "OK")
		{
			// Passing notify false means no didDisconnect is raised. Closing still removes the
			// entry, closes both sockets, sets the state back to 0 and drops the retain from
			// APConnectionControllerConnect.
			APConnectionControllerCloseConnection(controller, device, false);
			// The prompt appears only when no password was sent. If a saved password is sent and
			// the receiver still answers "PASSWORD", the attempt ends as ConnectionFailed.
			// APConnectionControllerSetSavedPasswordForDevice takes a password and starts a new
			// attempt.
			if (answer == "PASSWORD" && device->savedPassword == null)
			{
				((delegate*<__APConnectionController*, __APDevice*, void*, void>)controller->callbacks.wantsPassword)(controller, device, controller->context);
				return;
			}
			// "BUSY" maps to DeviceInUse and "AUDIO" to RequiresAudio. Every other answer maps to
			// ConnectionFailed: "FAILED", "CLOSED", "PASSWORD" with a saved password, or any
			// unexpected reply.
			APConnectionControllerError(controller, device, answer == "BUSY" ? APConnectionControllerErrorType.APConnectionControllerErrorDeviceInUse : answer == "AUDIO" ? APConnectionControllerErrorType.APConnectionControllerErrorRequiresAudio : APConnectionControllerErrorType.APConnectionControllerErrorConnectionFailed);
			return;
		}
		device->state = APDeviceStateConnected;
		device->isActive = 1;
		device->isMirroringConnected = 1;
		device->previouslyConnected = 1;
		// On success, an audio socket exists only if audio was asked for and its channel opened,
		// so both audio flags follow it.
		device->isAudioConnected = device->isAudioEnabled = connection.Audio != null ? (byte)1 : (byte)0;
		// The device's level is overwritten with the controller's level, which is then sent on the
		// mirror channel.
		APConnectionControllerSendVolume(connection, device->volumeLevel = state.VolumeLevel);
		// state.MediaOnly decides whether this connection starts a media session or mirroring for
		// the device.
		if (state.MediaOnly)
		{
			APConnectionControllerStartMediaSession(controller);
		}
		else
		{
			APConnectionControllerStartMirroring(controller, device);
		}
		// The device moves to the front of the recents. For example, recents [B, A] become [A, B]
		// when A connects, and the list holds a retain for its entry.
		lock (state)
		{
			state.Recents.Remove((IntPtr)device);
			state.Recents.Insert(0, (IntPtr)APDeviceRetain(device));
			device->isRecentDevice = 1;
		}
		// Called after the lock is released, because APConnectionControllerSaveRecents takes the
		// lock itself and then calls out to saveRecentDevices.
		APConnectionControllerSaveRecents(controller);
		((delegate*<__APConnectionController*, __APDevice*, void*, void>)controller->callbacks.didConnect)(controller, device, controller->context);
	}

	private static unsafe _SQString* APDevicePasswordKey(__APDevice* device)
	{
		// The key is "password." followed by the device identifier. For example, id "abc" gives
		// "password.abc"; a device without an id falls back to its address.
		return CLRConverters.CLRStringToSQString("password." + CLRConverters.SQStringToCLRString(APDeviceGetIdentifier(device)));
	}

	private static void APConnectionControllerSendVolume(ConnectionControllerState.Connection connection, float level)
	{
		// The invariant culture always writes a '.' decimal point, for example "VOLUME 0.5",
		// whatever the machine's locale.
		APConnectionSendLine(connection.Mirroring, "VOLUME " + level.ToString(System.Globalization.CultureInfo.InvariantCulture));
	}

	// A line to the receiver; one that has gone away takes nothing.
	private static void APConnectionSendLine(TcpClient client, string line)
	{
		try
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(line + "\n");
			// The ?. skips the write when the mirror channel has not been opened yet. Errors from
			// a closed or disposed socket are swallowed by the catch below.
			client?.GetStream().Write(bytes, 0, bytes.Length);
		}
		catch (Exception e) when (e is IOException || e is InvalidOperationException || e is ObjectDisposedException)
		{
		}
	}

	// Closes what was opened; a device that was connected reports its disconnect.
	private static unsafe void APConnectionControllerCloseConnection(__APConnectionController* controller, __APDevice* device, bool notify)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		ConnectionControllerState.Connection connection;
		lock (state)
		{
			// A device with no entry (never connected, or already closed) returns here. A second
			// close therefore releases nothing.
			if (!state.Connections.TryGetValue((IntPtr)device, out connection))
			{
				return;
			}
			state.Connections.Remove((IntPtr)device);
			// The media session stops when the last connection goes or when this device is the
			// media device.
			if (state.Connections.Count == 0 || state.MediaDevice == (IntPtr)device)
			{
				APConnectionControllerStopMediaSession(controller);
			}
		}
		// Mirroring stops only when this device is the one being mirrored.
		if (state.MirroringDevice == (IntPtr)device)
		{
			APConnectionControllerStopMirroring(controller);
		}
		connection.Mirroring?.Close();
		connection.Audio?.Close();
		// The state is read before it is reset, so a failed or still-connecting attempt never
		// reports a disconnect.
		bool wasConnected = device->state == APDeviceStateConnected;
		device->state = 0;
		device->isActive = device->isMirroringConnected = device->isAudioConnected = 0;
		if (notify && wasConnected)
		{
			((delegate*<__APConnectionController*, __APDevice*, APConnectionControllerErrorType, void*, void>)controller->callbacks.didDisconnect)(controller, device, APConnectionControllerErrorType.APConnectionControllerErrorNone, controller->context);
		}
		// Drops the retain taken by APConnectionControllerConnect. The device may be freed here,
		// so nothing may touch it afterwards.
		APDeviceRelease(device);
	}

	/// <summary>
	/// The error type stays on the device until APConnectionControllerClearDeviceErrorState or the
	/// next connect clears it. The message is released after displayError returns, so the callback
	/// must retain it to keep it.
	/// </summary>
	private static unsafe void APConnectionControllerError(__APConnectionController* controller, __APDevice* device, APConnectionControllerErrorType type)
	{
		device->errorType = (byte)type;
		_SQString* message = APConnectionControllerErrorMessageForDevice(device, type);
		((delegate*<__APConnectionController*, _SQString*, APConnectionControllerErrorType, __APDevice*, void*, void>)controller->callbacks.displayError)(controller, message, type, device, controller->context);
		SQObjectRelease(message);
	}

	internal static unsafe _SQString* APConnectionControllerErrorMessageForDevice(__APDevice* device, APConnectionControllerErrorType type)
	{
		// The device is named by its friendly name, else its name. The id and then the address are
		// used when the conversion gives null. For example, "Could not connect to Den."
		string name = CLRConverters.SQStringToCLRString(device->friendlyName != null ? device->friendlyName : device->name) ?? CLRConverters.SQStringToCLRString(device->id) ?? CLRConverters.SQStringToCLRString(device->ipAddress);
		switch (type)
		{
			case APConnectionControllerErrorType.APConnectionControllerErrorDeviceInUse:
				return CLRConverters.CLRStringToSQString(name + " is in use by another device.");
			case APConnectionControllerErrorType.APConnectionControllerErrorConnectionFailed:
				return CLRConverters.CLRStringToSQString("Could not connect to " + name + ".");
			case APConnectionControllerErrorType.APConnectionControllerErrorQuickConnectError:
				return CLRConverters.CLRStringToSQString(name + " is not a valid quick-connect code.");
			case APConnectionControllerErrorType.APConnectionControllerErrorRequiresAudio:
				return CLRConverters.CLRStringToSQString("Could not connect audio to " + name + ".");
			case APConnectionControllerErrorType.APConnectionControllerErrorUnknown:
				return CLRConverters.CLRStringToSQString("An unknown error occurred with " + name + ".");
		}
		// Types with no message here, such as ErrorNone, give null.
		return null;
	}

	internal static unsafe void APConnectionControllerClearDeviceErrorState(__APConnectionController* controller, __APDevice* device)
	{
		device->errorType = 0;
	}

	internal static unsafe void APConnectionControllerDisconnectFromDevice(__APConnectionController* controller, __APDevice* device)
	{
		APConnectionControllerCloseConnection(controller, device, true);
	}

	/// <summary>
	/// Closes only the audio socket and keeps mirroring. Setting Audio to null lets a later close
	/// skip it, and isAudioEnabled is left as it was.
	/// </summary>
	internal static unsafe void APConnectionControllerDisconnectAudioFromDevice(__APConnectionController* controller, __APDevice* device)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		lock (state)
		{
			if (state.Connections.TryGetValue((IntPtr)device, out ConnectionControllerState.Connection connection))
			{
				connection.Audio?.Close();
				connection.Audio = null;
			}
		}
		device->isAudioConnected = 0;
	}

	internal static unsafe void APConnectionControllerDisconnectAllDevices(__APConnectionController* controller)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		List<IntPtr> devices;
		lock (state)
		{
			// The keys are copied under the lock because APConnectionControllerCloseConnection
			// removes entries and takes the lock itself; looping over the live dictionary would
			// fail once it changes.
			devices = new List<IntPtr>(state.Connections.Keys);
		}
		foreach (IntPtr device in devices)
		{
			APConnectionControllerCloseConnection(controller, (__APDevice*)device, true);
		}
	}

	internal static unsafe int APConnectionControllerIsAnyDeviceConnected(__APConnectionController* controller)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		lock (state)
		{
			// Only entries whose state is Connected count; devices that are still connecting do
			// not.
			foreach (IntPtr device in state.Connections.Keys)
			{
				if (APDeviceIsConnected((__APDevice*)device) != 0)
				{
					return 1;
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Replaces the in-memory password, releasing the old one and retaining the new. When asked, it
	/// writes the password to the secure store at once; a null password removes the stored one. It
	/// then connects again with the audio choice from the last attempt. A failed attempt left the
	/// state at 0, so the connect is accepted; a device that is already connected is left alone.
	/// </summary>
	internal static unsafe void APConnectionControllerSetSavedPasswordForDevice(__APConnectionController* controller, _SQString* password, __APDevice* device, bool savePassword)
	{
		SQObjectRelease(device->savedPassword);
		device->savedPassword = (_SQString*)SQObjectRetain(password);
		if (savePassword)
		{
			_SQString* key = APDevicePasswordKey(device);
			SQKVStoreSetValue(key, password, true, false);
			SQObjectRelease(key);
		}
		APConnectionControllerConnect(controller, device, device->isAudioEnabled != 0);
	}

	// A code that decodes connects to the receiver at that address; one that doesn't is an error.
	internal static unsafe __APDevice* APConnectionControllerConnectToDeviceWithCode(__APConnectionController* controller, sbyte* code)
	{
		// A null result means the code does not decode to an address.
		sbyte* address = APRFBase30DecodeIP(code);
		__APDevice* device = null;
		if (address != null)
		{
			// Finds the first known device with the same address. The loop stops at that match,
			// and the retain taken here passes to the caller.
			for (_SQList* node = APConnectionControllerGetDevices(controller); node != null && device == null; node = node->next)
			{
				device = CStringEqualToCString(SQStringCString(((__APDevice*)node->value)->ipAddress), address) != 0 ? APDeviceRetain((__APDevice*)node->value) : null;
			}
		}
		if (device == null)
		{
			// With no known device, a new one is made: the code becomes its id and the decoded
			// address its address. The mirroring port comes from an environment variable, and
			// TryParse leaves 0 when it is unset or unreadable, which falls back to 7000.
			device = APDeviceCreate();
			device->id = SQStringWithCString(code, 0);
			device->ipAddress = SQStringWithCString(address, 0);
			int.TryParse(Environment.GetEnvironmentVariable("ZALTEFEN_MIRRORING_PORT"), out device->mirroringPort);
			device->mirroringPort = device->mirroringPort != 0 ? device->mirroringPort : 7000;
		}
		// The flag is set even for a bad code, because the error below is built from this device
		// and names it by the code stored as its id.
		device->specificConnect = 1;
		if (address == null)
		{
			APConnectionControllerError(controller, device, APConnectionControllerErrorType.APConnectionControllerErrorQuickConnectError);
			// Frees the device made for the bad code; null tells the caller the code was invalid.
			APDeviceRelease(device);
			return null;
		}
		// The returned device keeps the retain from lookup or creation for the caller, and
		// APConnectionControllerConnect takes its own.
		APConnectionControllerConnect(controller, device, false);
		return device;
	}

	// Recent devices: kept in order, the last connected first; each change is reported.
	private static unsafe void APConnectionControllerSaveRecents(__APConnectionController* controller)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		// The list is built under the lock, but the callback runs after the lock is released. The
		// list lives only for the duration of the callback; an empty recents list is passed as
		// null.
		_SQList* recents = null;
		lock (state)
		{
			foreach (IntPtr device in state.Recents)
			{
				recents = APDeviceAppend(recents, (__APDevice*)device);
			}
		}
		((delegate*<__APConnectionController*, _SQList*, void*, void>)controller->callbacks.saveRecentDevices)(controller, recents, controller->context);
		SQListDestroy(recents);
	}

	/// <summary>
	/// Takes ownership of the given list and destroys it. The old entries lose their flag and
	/// retain, and each new device is flagged and retained. The result is then reported back
	/// through saveRecentDevices.
	/// </summary>
	internal static unsafe void APConnectionControllerSetRecentDevices(__APConnectionController* controller, _SQList* devices)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		lock (state)
		{
			state.Recents.ForEach(APDeviceForgetRecent);
			state.Recents.Clear();
			for (_SQList* node = devices; node != null; node = node->next)
			{
				((__APDevice*)node->value)->isRecentDevice = 1;
				state.Recents.Add((IntPtr)APDeviceRetain((__APDevice*)node->value));
			}
		}
		SQListDestroy(devices);
		APConnectionControllerSaveRecents(controller);
	}

	internal static unsafe void APConnectionControllerRemoveRecentDevice(__APConnectionController* controller, __APDevice* device)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		lock (state)
		{
			// Matches by APDeviceEquals, that is by identifier rather than pointer, so another
			// record for the same receiver is also found. Only the first match is removed.
			int index = state.Recents.FindIndex(recent => APDeviceEquals((__APDevice*)recent, device) != 0);
			if (index < 0)
			{
				return;
			}
			APDeviceForgetRecent(state.Recents[index]);
			state.Recents.RemoveAt(index);
		}
		APConnectionControllerSaveRecents(controller);
	}

	// A device that leaves the recents loses its flag and the recents' hold on it.
	private static unsafe void APDeviceForgetRecent(IntPtr device)
	{
		((__APDevice*)device)->isRecentDevice = 0;
		APDeviceRelease((__APDevice*)device);
	}

	internal static unsafe void APConnectionControllerClearRecentDevices(__APConnectionController* controller)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		lock (state)
		{
			// Every entry is released and unflagged, then an empty list (null) is reported.
			state.Recents.ForEach(APDeviceForgetRecent);
			state.Recents.Clear();
		}
		APConnectionControllerSaveRecents(controller);
	}

	// Volume: the controller's level goes to every connected device; a device's own to it alone.
	internal static unsafe void APConnectionControllerSetVolumeLevel(__APConnectionController* controller, float volumeLevel)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		lock (state)
		{
			// Stored first, so connections opened later also start at this level. Entries still
			// connecting may have no mirror socket yet, and the send to them is skipped.
			state.VolumeLevel = volumeLevel;
			foreach (KeyValuePair<IntPtr, ConnectionControllerState.Connection> connection in state.Connections)
			{
				((__APDevice*)connection.Key)->volumeLevel = volumeLevel;
				APConnectionControllerSendVolume(connection.Value, volumeLevel);
			}
		}
	}

	internal static unsafe float APConnectionControllerGetVolumeLevel(__APConnectionController* controller)
	{
		return APConnectionControllerGetState(controller).VolumeLevel;
	}

	internal static unsafe void APConnectionControllerSetVolumeLevelForDevice(__APConnectionController* controller, float volumeLevel, __APDevice* device)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		// The device keeps this level even when it is not connected, but it is sent only when an
		// entry exists. The next successful connect overwrites it with the controller's level.
		device->volumeLevel = volumeLevel;
		lock (state)
		{
			if (state.Connections.TryGetValue((IntPtr)device, out ConnectionControllerState.Connection connection))
			{
				APConnectionControllerSendVolume(connection, volumeLevel);
			}
		}
	}

	internal static unsafe void APConnectionControllerSetUnderscanForDevice(__APConnectionController* controller, float underscan, __APDevice* device)
	{
		// Only stored on the device; nothing is sent to the receiver here.
		device->underscan = underscan;
	}
}

// Remote-control apps: a listener on this machine's address and the port that the
// ZALTEFEN_REMOTE_PORT setting gives (any free one when unset), advertised as
// "_zaltefen-remote._tcp". A remote opens a connection with "PAIR <name>"; the person types the
// code the remote shows, and the controller asks the remote "VERIFY <code>", which answers
// "PAIRED" or "WRONG". Paired remotes are kept in the key-value store under "PairedRemotes".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Zaltefen;

internal sealed partial class ConnectionControllerState
{
	/// <summary>
	/// One remote's connection. Name and Id are filled in during pairing, and Reader and Writer
	/// share the client's stream.
	/// </summary>
	internal sealed class Remote
	{
		public int Id;
		public string Name;
		public TcpClient Client;
		public StreamReader Reader;
		public StreamWriter Writer;
	}

	/// <summary>
	/// Null exactly while remote control is off; the enable and accept paths test it.
	/// </summary>
	public TcpListener RemoteListener;
	/// <summary>
	/// A DNS-SD service ref held as an IntPtr, Zero while nothing is advertised.
	/// </summary>
	public IntPtr RemoteAdvertisement;
	/// <summary>
	/// At most one remote awaits its code, and a newer PAIR closes this one's connection.
	/// </summary>
	public Remote PendingRemote;
	/// <summary>
	/// Keyed by remote id, and read and changed under a lock on the state object.
	/// </summary>
	public readonly Dictionary<int, Remote> ConnectedRemotes = new Dictionary<int, Remote>();
	public IntPtr PairedRemotes;
}

internal partial class Module1
{
	internal static unsafe bool APConnectionControllerIsRemoteEnabled(__APConnectionController* controller)
	{
		return APConnectionControllerGetState(controller).RemoteListener != null;
	}

	internal static unsafe bool APConnectionControllerIsRemoteConnected(__APConnectionController* controller)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		lock (state)
		{
			return state.ConnectedRemotes.Count > 0;
		}
	}

	internal static unsafe void APConnectionControllerSetRemoteEnabled(__APConnectionController* controller, bool enable)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		// Asking for the current state does nothing, so a second enable starts no second listener.
		if (enable == (state.RemoteListener != null))
		{
			return;
		}
		if (enable)
		{
			// An unset or unparsable port leaves 0, and the listener then takes any free port. The
			// advertisement reads the real port from LocalEndpoint.
			int.TryParse(Environment.GetEnvironmentVariable("ZALTEFEN_REMOTE_PORT"), out int port);
			_SQString* address = GetIPAddress();
			// Without an address of its own, the listener binds to loopback.
			state.RemoteListener = new TcpListener(address != null ? IPAddress.Parse(CLRConverters.SQStringToCLRString(address)) : IPAddress.Loopback, port);
			SQObjectRelease(address);
			state.RemoteListener.Start();
			IntPtr controllerPointer = (IntPtr)controller;
			state.RemoteListener.BeginAcceptTcpClient(result => APConnectionControllerAcceptRemote((__APConnectionController*)controllerPointer, result), null);
			APConnectionControllerAdvertiseRemote(controller);
			return;
		}
		// The advertisement is withdrawn and the listener stopped before remotes are closed. The
		// outstanding accept then ends in an exception that AcceptRemote catches.
		APConnectionControllerWithdrawRemote(state);
		state.RemoteListener.Stop();
		state.RemoteListener = null;
		List<ConnectionControllerState.Remote> remotes;
		lock (state)
		{
			// This is a copy, because DropRemote removes entries and takes the lock itself.
			remotes = new List<ConnectionControllerState.Remote>(state.ConnectedRemotes.Values);
			state.PendingRemote?.Client.Close();
			state.PendingRemote = null;
		}
		remotes.ForEach(remote => APConnectionControllerDropRemote(controller, remote));
	}

	private static void APConnectionControllerWithdrawRemote(ConnectionControllerState state)
	{
		if (state.RemoteAdvertisement != IntPtr.Zero)
		{
			unsafe
			{
				DNSServiceRefDeallocate((_DNSServiceRef_t*)state.RemoteAdvertisement);
			}
			// Zeroed after deallocation, so a second withdraw does nothing.
			state.RemoteAdvertisement = IntPtr.Zero;
		}
	}

	// Advertises the listener anew, at the address it is on now.
	internal static unsafe void APConnectionControllerAdvertiseRemote(__APConnectionController* controller)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		if (state.RemoteListener == null)
		{
			return;
		}
		// The old registration is withdrawn first, so it ends before the new one is made.
		APConnectionControllerWithdrawRemote(state);
		IPEndPoint endPoint = (IPEndPoint)state.RemoteListener.LocalEndpoint;
		_DNSServiceRef_t* advertisement;
		// Each string gets its terminating zero explicitly, and fixed pins the arrays for the
		// native call.
		fixed (byte* name = Encoding.UTF8.GetBytes(Environment.MachineName + "\0"), regType = Encoding.ASCII.GetBytes("_zaltefen-remote._tcp\0"), host = Encoding.ASCII.GetBytes(endPoint.Address + "\0"))
		{
			DNSServiceRegister(&advertisement, 0, 0, (sbyte*)name, (sbyte*)regType, null, (sbyte*)host, (ushort)endPoint.Port, 0, null);
		}
		state.RemoteAdvertisement = (IntPtr)advertisement;
	}

	private static unsafe void APConnectionControllerAcceptRemote(__APConnectionController* controller, IAsyncResult result)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		// The listener is read once. If remote control was turned off, ending the accept on a null
		// or stopped listener throws, and the callback ends.
		TcpListener listener = state.RemoteListener;
		TcpClient client;
		try
		{
			client = ((TcpListener)listener).EndAcceptTcpClient(result);
			IntPtr controllerPointer = (IntPtr)controller;
			// The next accept is armed before this client is handled, so other remotes can connect
			// while this thread blocks on ReadLine.
			listener.BeginAcceptTcpClient(next => APConnectionControllerAcceptRemote((__APConnectionController*)controllerPointer, next), null);
		}
		catch (Exception e) when (e is ObjectDisposedException || e is SocketException || e is NullReferenceException)
		{
			return;
		}
		ConnectionControllerState.Remote remote = new ConnectionControllerState.Remote { Client = client, Reader = new StreamReader(client.GetStream()), Writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" } };
		string request = remote.Reader.ReadLine();
		if (request == null || !request.StartsWith("PAIR "))
		{
			client.Close();
			return;
		}
		// Everything after "PAIR " is the name, spaces included.
		remote.Name = request.Substring(5);
		lock (state)
		{
			// The new id is one above the highest paired or connected id, or 1 when there are
			// none. Paired ids 1 and 3 with connected id 2 give 4.
			remote.Id = 1;
			_SQDictionary* paired = APConnectionControllerGetPairedRemotes(controller);
			for (uint i = 0; i < SQDictionaryCount(paired); i++)
			{
				remote.Id = Math.Max(remote.Id, int.Parse(CLRConverters.SQStringToCLRString((_SQString*)SQDictionaryKeyAtIndex(paired, i))) + 1);
			}
			foreach (int id in state.ConnectedRemotes.Keys)
			{
				remote.Id = Math.Max(remote.Id, id + 1);
			}
			state.PendingRemote?.Client.Close();
			state.PendingRemote = remote;
		}
		_SQString* name = CLRConverters.CLRStringToSQString(remote.Name);
		((delegate*<__APConnectionController*, _SQString*, int, void*, void>)controller->callbacks.remoteAuthorization)(controller, name, remote.Id, controller->context);
		SQObjectRelease(name);
	}

	// The code typed on this side, checked by the pending remote against its own.
	internal static unsafe void APConnectionControllerVerifyRemoteAuthCode(__APConnectionController* controller, _SQString* code)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		ConnectionControllerState.Remote remote = state.PendingRemote;
		if (remote == null)
		{
			return;
		}
		string answer;
		try
		{
			remote.Writer.WriteLine("VERIFY " + CLRConverters.SQStringToCLRString(code));
			// Blocks until the remote answers with one line.
			answer = remote.Reader.ReadLine();
		}
		catch (IOException)
		{
			answer = null;
		}
		// A WRONG answer, a closed stream or an I/O error leaves the remote pending, so another
		// code can be tried.
		if (answer != "PAIRED")
		{
			return;
		}
		lock (state)
		{
			// Moving the remote, recording the pair and saving all happen together under the lock.
			state.PendingRemote = null;
			state.ConnectedRemotes[remote.Id] = remote;
			APConnectionControllerAddPairedRemote(APConnectionControllerGetPairedRemotes(controller), remote.Id.ToString(), remote.Name);
			APConnectionControllerSavePairedRemotes(controller);
		}
		_SQString* remoteName = CLRConverters.CLRStringToSQString(remote.Name);
		((delegate*<__APConnectionController*, _SQString*, int, void*, void>)controller->callbacks.remoteDidConnect)(controller, remoteName, remote.Id, controller->context);
		SQObjectRelease(remoteName);
	}

	internal static unsafe void APConnectionControllerDenyRemotePairing(__APConnectionController* controller)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		ConnectionControllerState.Remote remote;
		lock (state)
		{
			remote = state.PendingRemote;
			state.PendingRemote = null;
		}
		if (remote != null)
		{
			try
			{
				// This is best effort: if the remote has gone away the write fails, and the
				// connection is closed anyway.
				remote.Writer.WriteLine("DENIED");
			}
			catch (IOException)
			{
			}
			remote.Client.Close();
		}
	}

	// The paired remotes, each a dictionary of its name and id under its id; read once from the store.
	internal static unsafe _SQDictionary* APConnectionControllerGetPairedRemotes(__APConnectionController* controller)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		lock (state)
		{
			// The dictionary is built once from the stored lines and kept in state, so callers get
			// the same dictionary and do not release it. Monitor locks are re-entrant, so callers
			// already holding the lock can call this.
			if (state.PairedRemotes == IntPtr.Zero)
			{
				_SQDictionary* paired = SQDictionaryCreate();
				foreach (string line in SQKVStoreGetLines("PairedRemotes"))
				{
					// Splits at the first space only, so "3 Living room" gives id "3" and name
					// "Living room".
					string[] fields = line.Split(new[] { ' ' }, 2);
					APConnectionControllerAddPairedRemote(paired, fields[0], fields[1]);
				}
				state.PairedRemotes = (IntPtr)paired;
			}
			return (_SQDictionary*)state.PairedRemotes;
		}
	}

	// A paired remote: a dictionary of its name and id, under its id.
	private static unsafe void APConnectionControllerAddPairedRemote(_SQDictionary* paired, string remoteId, string remoteName)
	{
		// Each object is released after insertion because the dictionaries retain what they hold.
		// The entry lives on in paired under its id, replacing any earlier entry with that id.
		_SQDictionary* entry = SQDictionaryCreate();
		_SQString* nameKey = CLRConverters.CLRStringToSQString("name"), idKey = CLRConverters.CLRStringToSQString("id"), name = CLRConverters.CLRStringToSQString(remoteName), id = CLRConverters.CLRStringToSQString(remoteId);
		SQDictionarySetObjectForKey(entry, name, nameKey);
		SQDictionarySetObjectForKey(entry, id, idKey);
		SQDictionarySetObjectForKey(paired, entry, id);
		SQObjectRelease(entry);
		SQObjectRelease(nameKey);
		SQObjectRelease(idKey);
		SQObjectRelease(id);
		SQObjectRelease(name);
	}

	// Each paired remote a line: its id, a space, its name.
	private static unsafe void APConnectionControllerSavePairedRemotes(__APConnectionController* controller)
	{
		_SQDictionary* paired = APConnectionControllerGetPairedRemotes(controller);
		List<string> lines = new List<string>();
		_SQString* nameKey = CLRConverters.CLRStringToSQString("name");
		for (uint i = 0; i < SQDictionaryCount(paired); i++)
		{
			void* id = SQDictionaryKeyAtIndex(paired, i);
			// The name is looked up inside each remote's entry. Lines come out in dictionary
			// order, the form GetPairedRemotes reads back.
			lines.Add(CLRConverters.SQStringToCLRString((_SQString*)id) + " " + CLRConverters.SQStringToCLRString((_SQString*)SQDictionaryObjectForKey((_SQDictionary*)SQDictionaryObjectForKey(paired, id), nameKey)));
		}
		SQObjectRelease(nameKey);
		SQKVStoreSetLines("PairedRemotes", lines);
	}

	private static unsafe void APConnectionControllerDropRemote(__APConnectionController* controller, ConnectionControllerState.Remote remote)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		lock (state)
		{
			// Whichever caller removes the id does the closing and the callback, so a remote is
			// disconnected and reported once.
			if (!state.ConnectedRemotes.Remove(remote.Id))
			{
				return;
			}
		}
		remote.Client.Close();
		((delegate*<__APConnectionController*, int, void*, void>)controller->callbacks.remoteDidDisconnect)(controller, remote.Id, controller->context);
	}

	internal static unsafe void APConnectionControllerUnpairRemote(__APConnectionController* controller, int remoteId)
	{
		ConnectionControllerState state = APConnectionControllerGetState(controller);
		ConnectionControllerState.Remote remote;
		lock (state)
		{
			_SQString* id = CLRConverters.CLRStringToSQString(remoteId.ToString());
			SQDictionaryRemoveObjectForKey(APConnectionControllerGetPairedRemotes(controller), id);
			SQObjectRelease(id);
			// The stored pair is removed and saved before any live connection is dropped.
			APConnectionControllerSavePairedRemotes(controller);
			state.ConnectedRemotes.TryGetValue(remoteId, out remote);
		}
		if (remote != null)
		{
			APConnectionControllerDropRemote(controller, remote);
		}
	}
}

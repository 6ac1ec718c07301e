// Stand-in for a receiver (a mirroring and media device): it listens on the loopback address
// and the port it is given (0 takes a free one) and registers itself through the DNS-SD
// stand-in with a TXT record of its id, features and password flag. A sender opens a
// connection with the line "CONNECT <mirror|audio> <password or ->" and is answered "OK",
// "PASSWORD" (none or a wrong one) or "BUSY" (another sender mirrors to it); then it may send
// "VOLUME <level>" lines until it closes the connection. A media connection ("CONNECT media")
// sends a file as "FILE <name>", "DATA <base64>" lines and "END", then "PLAY", "PAUSE",
// "SEEK <seconds>" and "SUBTITLES <mode> <language>".
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Zaltefen.Stubs
{
	public sealed unsafe class StandInReceiver : IDisposable
	{
		// Features bit 1: screen mirroring; bit 2: media.
		public const int MirroringFeature = 0x2, MediaFeature = 0x4;

		private readonly TcpListener listener;
		private _DNSServiceRef_t* registration;

		public StandInReceiver(string name, int port, string deviceId, string password = null, int features = MirroringFeature | MediaFeature)
		{
			Name = name;
			DeviceId = deviceId;
			Password = password;
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.BeginAcceptTcpClient(Accept, null);
			List<byte> txt = new List<byte>();
			foreach (string entry in new[] { "deviceid=" + deviceId, "features=0x" + features.ToString("X"), "pw=" + (password != null ? "1" : "0") })
			{
				byte[] bytes = Encoding.UTF8.GetBytes(entry);
				txt.Add((byte)bytes.Length);
				txt.AddRange(bytes);
			}
			byte[] record = txt.ToArray();
			fixed (byte* serviceName = Encoding.UTF8.GetBytes(name + "\0"), regType = Encoding.ASCII.GetBytes("_airplay._tcp\0"), host = Encoding.ASCII.GetBytes("127.0.0.1\0"), txtRecord = record)
			fixed (_DNSServiceRef_t** sdRef = &registration)
			{
				Module1.DNSServiceRegister(sdRef, 0, 0, (sbyte*)serviceName, (sbyte*)regType, null, (sbyte*)host, (ushort)Port, (ushort)record.Length, txtRecord);
			}
		}

		public string Name { get; }
		public string DeviceId { get; }
		public string Password { get; }
		public int Port { get; }
		public float Volume { get; private set; } = 1f;
		public int Senders { get { lock (senders) { return senders.Count; } } }
		public string MediaName { get; private set; }
		public int MediaBytes { get; private set; }
		public bool MediaPlaying { get; private set; }
		public double MediaPosition { get; private set; }
		public string Subtitles { get; private set; }

		private readonly List<TcpClient> senders = new List<TcpClient>();
		private TcpClient mirroringSender;

		private void Accept(IAsyncResult result)
		{
			TcpClient client;
			try
			{
				client = listener.EndAcceptTcpClient(result);
				listener.BeginAcceptTcpClient(Accept, null);
			}
			catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
			{
				return;
			}
			new System.Threading.Thread(() => Serve(client)) { IsBackground = true }.Start();
		}

		private void Serve(TcpClient client)
		{
			using (client)
			using (System.IO.StreamReader reader = new System.IO.StreamReader(client.GetStream()))
			using (System.IO.StreamWriter writer = new System.IO.StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" })
			{
				try
				{
					string[] request = (reader.ReadLine() ?? "").Split(new[] { ' ' }, 3);
					if (request.Length != 3 || request[0] != "CONNECT")
					{
						return;
					}
					bool mirroring = request[1] == "mirror";
					lock (senders)
					{
						string answer = Password != null && request[2] != Password ? "PASSWORD" : (mirroring && mirroringSender != null ? "BUSY" : "OK");
						writer.WriteLine(answer);
						if (answer != "OK")
						{
							return;
						}
						senders.Add(client);
						mirroringSender = mirroring ? client : mirroringSender;
					}
					for (string line; (line = reader.ReadLine()) != null;)
					{
						if (line.StartsWith("VOLUME ") && float.TryParse(line.Substring(7), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float volume))
						{
							Volume = volume;
						}
						string[] words = line.Split(new[] { ' ' }, 2);
						switch (words[0])
						{
							case "FILE":
								MediaName = words[1];
								MediaBytes = 0;
								break;
							case "DATA":
								MediaBytes += Convert.FromBase64String(words[1]).Length;
								break;
							case "PLAY":
							case "PAUSE":
								MediaPlaying = words[0] == "PLAY";
								break;
							case "SEEK":
								MediaPosition = double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture);
								break;
							case "SUBTITLES":
								Subtitles = words[1];
								break;
						}
					}
				}
				catch (System.IO.IOException)
				{
				}
				finally
				{
					lock (senders)
					{
						senders.Remove(client);
						mirroringSender = mirroringSender == client ? null : mirroringSender;
					}
				}
			}
		}

		public void Dispose()
		{
			if (registration != null)
			{
				Module1.DNSServiceRefDeallocate(registration);
				registration = null;
			}
			listener.Stop();
			lock (senders)
			{
				senders.ForEach(sender => sender.Close());
			}
		}
	}
}

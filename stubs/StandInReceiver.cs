// Stand-in for a receiver (a mirroring and media device): it listens on the loopback address
// and the port it is given (0 takes a free one) and registers itself through the DNS-SD
// stand-in with a TXT record of its id, features, model and password flag.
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
			List<byte> txt = new List<byte>();
			foreach (string entry in new[] { "deviceid=" + deviceId, "features=0x" + features.ToString("X"), "model=StandInReceiver1,1", "pw=" + (password != null ? "1" : "0") })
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

		public void Dispose()
		{
			if (registration != null)
			{
				Module1.DNSServiceRefDeallocate(registration);
				registration = null;
			}
			listener.Stop();
		}
	}
}

// Stand-in for the remote-control app: it connects to the address and port it is given, asks to
// pair with its name, and answers the controller's "VERIFY <code>" against a code of its own.
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Zaltefen.Stubs
{
	public sealed class StandInRemote
	{
		private readonly TcpClient client = new TcpClient();

		public StandInRemote(string name, string code, string host, int port)
		{
			Name = name;
			Code = code;
			client.Connect(host, port);
			StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
			writer.WriteLine("PAIR " + name);
			new Thread(() =>
			{
				StreamReader reader = new StreamReader(client.GetStream());
				try
				{
					for (string line; (line = reader.ReadLine()) != null;)
					{
						if (line.StartsWith("VERIFY "))
						{
							Paired = line.Substring(7) == Code;
							writer.WriteLine(Paired ? "PAIRED" : "WRONG");
						}
						Denied |= line == "DENIED";
					}
				}
				catch (IOException)
				{
				}
				Closed = true;
			}) { IsBackground = true }.Start();
		}

		public string Name { get; }
		public string Code { get; }
		public bool Paired { get; private set; }
		public bool Denied { get; private set; }
		public bool Closed { get; private set; }
	}
}

// Stand-in for Bonjour's DNS-SD service. A registration is a file in the folder that the
// ZALTEFEN_DNSSD_DIR setting names (zaltefen-dns-sd under the temp folder when unset), so every
// process on this machine browses the same services. Ports are in host order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

// A browse, resolve or registration: what it was asked and, for a browse, what it has reported.
internal struct _DNSServiceRef_t { }

internal sealed class DNSServiceOperation
{
	public string Name, RegType, Domain, File;
	public IntPtr Callback, Context;
	public HashSet<string> Reported = new HashSet<string>();
}

internal partial class Module1
{
	internal const uint kDNSServiceFlagsMoreComing = 0x1, kDNSServiceFlagsAdd = 0x2;
	internal const int kDNSServiceErr_NoSuchName = -65538;

	private static string DNSServiceFolder()
	{
		string folder = Environment.GetEnvironmentVariable("ZALTEFEN_DNSSD_DIR");
		folder = string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "zaltefen-dns-sd") : folder;
		Directory.CreateDirectory(folder);
		return folder;
	}

	private static unsafe _DNSServiceRef_t* DNSServiceCreateRef(DNSServiceOperation operation)
	{
		return (_DNSServiceRef_t*)GCHandle.ToIntPtr(GCHandle.Alloc(operation));
	}

	private static unsafe DNSServiceOperation DNSServiceOperationOf(_DNSServiceRef_t* sdRef)
	{
		return (DNSServiceOperation)GCHandle.FromIntPtr((IntPtr)sdRef).Target;
	}

	// Each registration: name, type, domain, host, port, then the TXT record in base64, a line each.
	private static IEnumerable<string[]> DNSServiceRegistrations(string regType)
	{
		foreach (string file in Directory.GetFiles(DNSServiceFolder(), "*.service"))
		{
			string[] lines;
			try
			{
				lines = System.IO.File.ReadAllLines(file);
			}
			catch (IOException)
			{
				continue;
			}
			if (lines.Length == 6 && lines[1] == regType)
			{
				yield return lines;
			}
		}
	}

	/// <summary>
	/// Bonjour treats a null or empty name as the computer's name, while here a null name becomes
	/// an empty string, and flags and interfaceIndex are ignored.
	/// </summary>
	internal static unsafe int DNSServiceRegister(_DNSServiceRef_t** sdRef, uint flags, uint interfaceIndex, sbyte* name, sbyte* regType, sbyte* domain, sbyte* host, ushort port, ushort txtLength, void* txtRecord)
	{
		DNSServiceOperation operation = new DNSServiceOperation { Name = new string(name), RegType = new string(regType), Domain = domain == null ? "local." : new string(domain) };
		operation.File = Path.Combine(DNSServiceFolder(), Guid.NewGuid().ToString("N") + ".service");
		byte[] txt = new byte[txtLength];
		if (txtLength != 0)
		{
			Marshal.Copy((IntPtr)txtRecord, txt, 0, txtLength);
		}
		string[] lines = { operation.Name, operation.RegType, operation.Domain, host == null ? "localhost" : new string(host), port.ToString(), Convert.ToBase64String(txt) };
		System.IO.File.WriteAllLines(operation.File + ".tmp", lines, Encoding.UTF8);
		System.IO.File.Move(operation.File + ".tmp", operation.File);
		*sdRef = DNSServiceCreateRef(operation);
		return 0;
	}

	/// <summary>
	/// Bonjour browses the domain it is given, or its default domains when that is null, while this
	/// stub ignores the argument and always reports local.
	/// </summary>
	internal static unsafe int DNSServiceBrowse(_DNSServiceRef_t** sdRef, uint flags, uint interfaceIndex, sbyte* regType, sbyte* domain, delegate*<_DNSServiceRef_t*, uint, uint, int, sbyte*, sbyte*, sbyte*, void*, void> callBack, void* context)
	{
		*sdRef = DNSServiceCreateRef(new DNSServiceOperation { RegType = new string(regType), Domain = "local.", Callback = (IntPtr)callBack, Context = (IntPtr)context });
		return 0;
	}

	internal static unsafe int DNSServiceResolve(_DNSServiceRef_t** sdRef, uint flags, uint interfaceIndex, sbyte* name, sbyte* regType, sbyte* domain, delegate*<_DNSServiceRef_t*, uint, uint, int, sbyte*, sbyte*, ushort, ushort, byte*, void*, void> callBack, void* context)
	{
		*sdRef = DNSServiceCreateRef(new DNSServiceOperation { Name = new string(name), RegType = new string(regType), Domain = new string(domain), Callback = (IntPtr)callBack, Context = (IntPtr)context });
		return 0;
	}

	// Delivers what changed since the last call: for a browse the services added and removed,
	// for a resolve the service's host, port and TXT record.
	internal static unsafe int DNSServiceProcessResult(_DNSServiceRef_t* sdRef)
	{
		// Bonjour blocks until the daemon's next reply, while this stub rescans the folder and
		// returns at once. It calls a browse callback once per change, or not at all when nothing
		// changed, and calls a resolve callback on every call.
		DNSServiceOperation operation = DNSServiceOperationOf(sdRef);
		List<string[]> registrations = new List<string[]>(DNSServiceRegistrations(operation.RegType));
		if (operation.Name != null)
		{
			string[] found = registrations.Find(lines => lines[0] == operation.Name);
			var resolved = (delegate*<_DNSServiceRef_t*, uint, uint, int, sbyte*, sbyte*, ushort, ushort, byte*, void*, void>)operation.Callback;
			byte[] txt = found == null ? new byte[0] : Convert.FromBase64String(found[5]);
			fixed (byte* fullName = DNSServiceCString(operation.Name + "." + operation.RegType + "." + operation.Domain), host = DNSServiceCString(found == null ? "" : found[3]), record = txt)
			{
				resolved(sdRef, 0, 0, found == null ? kDNSServiceErr_NoSuchName : 0, (sbyte*)fullName, (sbyte*)host, found == null ? (ushort)0 : ushort.Parse(found[4]), (ushort)txt.Length, record, (void*)operation.Context);
			}
			return 0;
		}
		List<KeyValuePair<string, uint>> events = new List<KeyValuePair<string, uint>>();
		HashSet<string> current = new HashSet<string>();
		foreach (string[] lines in registrations)
		{
			if (current.Add(lines[0]) && operation.Reported.Add(lines[0]))
			{
				events.Add(new KeyValuePair<string, uint>(lines[0], kDNSServiceFlagsAdd));
			}
		}
		foreach (string name in new List<string>(operation.Reported))
		{
			if (!current.Contains(name))
			{
				operation.Reported.Remove(name);
				events.Add(new KeyValuePair<string, uint>(name, 0));
			}
		}
		var browsed = (delegate*<_DNSServiceRef_t*, uint, uint, int, sbyte*, sbyte*, sbyte*, void*, void>)operation.Callback;
		for (int i = 0; i < events.Count; i++)
		{
			fixed (byte* name = DNSServiceCString(events[i].Key), regType = DNSServiceCString(operation.RegType), domain = DNSServiceCString(operation.Domain))
			{
				browsed(sdRef, events[i].Value | (i < events.Count - 1 ? kDNSServiceFlagsMoreComing : 0), 0, 0, (sbyte*)name, (sbyte*)regType, (sbyte*)domain, (void*)operation.Context);
			}
		}
		return 0;
	}

	internal static unsafe void DNSServiceRefDeallocate(_DNSServiceRef_t* sdRef)
	{
		GCHandle handle = GCHandle.FromIntPtr((IntPtr)sdRef);
		string file = ((DNSServiceOperation)handle.Target).File;
		if (file != null)
		{
			System.IO.File.Delete(file);
		}
		handle.Free();
	}

	private static byte[] DNSServiceCString(string value)
	{
		return Encoding.UTF8.GetBytes(value + "\0");
	}
}

// Quick-connect codes: an IPv4 address as a short base-30 number over the project's alphabet,
// and this machine's own address (the ZALTEFEN_IP_ADDRESS setting, else the first IPv4 address
// of an interface that is up and not loopback).
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Zaltefen;

internal partial class Module1
{
	/// <summary>
	/// A digit's value is its index in this string, so '0' is 0, 'A' is 10 and 'X' is 29.
	/// </summary>
	private const string APRFBase30Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWX";

	[ThreadStatic]
	private static IntPtr base30Buffer;

	// The result lives in a buffer of the calling thread until its next call.
	private static unsafe sbyte* APRFBase30Result(string text)
	{
		if (base30Buffer == IntPtr.Zero)
		{
			// Sixteen bytes hold the longest result: a dotted address of at most 15 characters
			// plus the zero. A code has at most 7 digits, since 30^7 exceeds 2^32.
			base30Buffer = Marshal.AllocHGlobal(16);
		}
		sbyte* buffer = (sbyte*)base30Buffer;
		for (int i = 0; i < text.Length; i++)
		{
			buffer[i] = (sbyte)text[i];
		}
		buffer[text.Length] = 0;
		return buffer;
	}

	internal static unsafe sbyte* APRFBase30EncodeIP(sbyte* ipAddress)
	{
		if (ipAddress == null || !IPAddress.TryParse(new string(ipAddress), out IPAddress address) || address.AddressFamily != AddressFamily.InterNetwork)
		{
			return null;
		}
		byte[] bytes = address.GetAddressBytes();
		ulong value = (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
		string code = string.Empty;
		do
		{
			code = APRFBase30Alphabet[(int)(value % 30)] + code;
			value /= 30;
		}
		while (value != 0);
		return APRFBase30Result(code);
	}

	internal static unsafe sbyte* APRFBase30DecodeIP(sbyte* code)
	{
		string text = code == null ? string.Empty : new string(code).Trim().ToUpperInvariant();
		ulong value = 0;
		foreach (char c in text)
		{
			int digit = APRFBase30Alphabet.IndexOf(c);
			// Checking the bound after every digit keeps the ulong from overflowing and rejects
			// codes above 4294967295.
			if (digit < 0 || (value = value * 30 + (ulong)digit) > uint.MaxValue)
			{
				return null;
			}
		}
		// Empty or blank input is rejected rather than decoded as 0.0.0.0.
		if (text.Length == 0)
		{
			return null;
		}
		return APRFBase30Result(new IPAddress(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }).ToString());
	}

	internal static unsafe _SQString* GetIPAddress()
	{
		string setting = Environment.GetEnvironmentVariable("ZALTEFEN_IP_ADDRESS");
		if (!string.IsNullOrEmpty(setting))
		{
			return CLRConverters.CLRStringToSQString(setting);
		}
		foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
		{
			if (networkInterface.OperationalStatus != OperationalStatus.Up || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
			{
				continue;
			}
			foreach (UnicastIPAddressInformation unicast in networkInterface.GetIPProperties().UnicastAddresses)
			{
				if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
				{
					return CLRConverters.CLRStringToSQString(unicast.Address.ToString());
				}
			}
		}
		return null;
	}
}

// Replaces GDI+: the value types the module copies, and cloning a string format.
using System.Runtime.InteropServices;

namespace Gdiplus
{
	/// <summary>
	/// Only the first four values of the GDI+ Status enum, with the library's numbers; the library
	/// defines more, from ObjectBusy on.
	/// </summary>
	internal enum Status { Ok, GenericError, InvalidParameter, OutOfMemory }

	[StructLayout(LayoutKind.Sequential)]
	internal struct Size { public int Width, Height; }

	[StructLayout(LayoutKind.Sequential)]
	internal struct SizeF { public float Width, Height; }

	[StructLayout(LayoutKind.Sequential)]
	internal struct Point { public int X, Y; }

	[StructLayout(LayoutKind.Sequential)]
	internal struct PointF { public float X, Y; }

	// The format's flags, alignments, language and trimming.
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct GpStringFormat { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct StringFormat { }

	internal struct GpPath { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct GraphicsPath { }
}

internal partial class Module1
{
	internal static unsafe Gdiplus.Status GdipCloneStringFormat(Gdiplus.GpStringFormat* format, Gdiplus.GpStringFormat** clone)
	{
		if (format == null || clone == null)
		{
			return Gdiplus.Status.InvalidParameter;
		}
		*clone = (Gdiplus.GpStringFormat*)malloc((uint)sizeof(Gdiplus.GpStringFormat));
		memmove(*clone, format, (uint)sizeof(Gdiplus.GpStringFormat));
		return Gdiplus.Status.Ok;
	}
}

// Replaces the two ffmpeg memory calls of the module.
internal partial class Module1
{
	internal static unsafe byte* av_realloc(nint pointer, uint size)
	{
		if (pointer == 0)
		{
			return (byte*)malloc(size);
		}
		return (byte*)System.Runtime.InteropServices.Marshal.ReAllocHGlobal(pointer, (System.IntPtr)System.Math.Max(size, 1u));
	}

	internal static unsafe void av_free(nint pointer)
	{
		free((void*)pointer);
	}
}

/*
 * Releases the native device on dispose or finalize, then clears the pointer.
 */
namespace Zaltefen
{
	public sealed partial class SQMDNSService
	{
		private unsafe void Native_Dispose()
		{
			Module1.APDeviceRelease(this.nativeDevice);
			this.nativeDevice = null;
		}

		private unsafe void Native_Finalize()
		{
			Native_Dispose();
		}
	}
}

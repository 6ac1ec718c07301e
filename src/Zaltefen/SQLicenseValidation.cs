/*
 * Holds a validation callback object and a GCHandle-based pointer to itself, which native code can
 * carry as an opaque context.
 */
using System;
using System.Runtime.InteropServices;		// GCHandle IntPtr

using Zaltefen.Native;

namespace Zaltefen
{
	public class SQLicenseValidation {

		private ISQLicenseValidationCallback callback;

		private GCHandle voidContextHandle;

		private unsafe void *selfContext;

		public unsafe SQLicenseValidation(ISQLicenseValidationCallback callback)
		{
			this.callback = callback;
			// A normal GCHandle keeps this object reachable until the handle is freed, and its
			// IntPtr form becomes the raw context pointer.
			var voidContextHandle = GCHandle.Alloc(this);
			this.voidContextHandle = voidContextHandle;
			IntPtr intPtr = GCHandle.ToIntPtr(this.voidContextHandle);
			var selfContext = intPtr.ToPointer();
			this.selfContext = selfContext;
		}

		public void SetUseQAEndpoints(bool useQAEndpoints)
		{
			unsafe
			{
				// The flag goes to a native function that takes no instance, so nothing is stored
				// on this object.
				Module1.APRFSetUseQAEndpoints(useQAEndpoints);
			}
			GC.KeepAlive(this);
		}

		public ISQLicenseValidationCallback GetNativeCallback() { return callback; }
	}
}

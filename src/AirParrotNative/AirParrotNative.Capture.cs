/*
 * Wraps two native calls for the mirroring owner: passing a capture source to the controller, and
 * tracking this machine's address between calls so that changes can be reported.
 */
using System;

namespace AirParrotNative
{
    public partial class AirParrotNative
    {
        private string lastNetworkAddress;

        unsafe private void UpdateControllerWithSelectedSource(_APVideoWindowsCaptureInfo* info)
        {
            Module1.APConnectionControllerUpdateSelectedSource(this.controller, info);
            GC.KeepAlive(this);
        }

        // True when this machine's address differs from the one seen last time.
        unsafe private bool UpdateNetworkData()
        {
            _SQString* address = Module1.GetIPAddress();
            string current = (address != null) ? new string(Module1.SQStringCString(address)) : null;
            Module1.SQObjectRelease(address);
            // Going from null to null counts as unchanged, while going from null to an address
            // counts as changed.
            bool changed = current != this.lastNetworkAddress;
            this.lastNetworkAddress = current;
            return changed;
        }
    }
}

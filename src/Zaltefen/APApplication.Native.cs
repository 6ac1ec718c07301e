/*
 * Builds a managed tree of applications from native ones. Each instance copies the native fields
 * and icon, then walks the native children vector from begin to end, constructing a child for each
 * element with itself as parent, so the whole subtree is copied in one call.
 */
using System;
using System.Collections.Generic;

using Zaltefen.Native;

namespace Zaltefen {
    public sealed partial class APApplication {

        // Copies what the native application holds, its icon included, and wraps its children.
        public unsafe APApplication(Zaltefen.Native.APApplication* application, APApplication parent) {
            this.parent = parent;
            this.processID = application->processID;
            // Names are copied into managed strings, so they outlive the native application.
            this.name = new string(Module1.StringGetPointer(&application->name));
            this.windowName = new string(Module1.StringGetPointer(&application->windowName));
            this.hwndPointer = new IntPtr(application->hwnd);
            this.icon = Module1.CopyIcon(application->icon);
            this.children = new List<APApplication>();
            std.ApplicationVector* applications = &application->children;
            std.ApplicationPtr* end = Module1.ApplicationVectorEnd(applications);
            for (std.ApplicationPtr* child = Module1.ApplicationVectorBegin(applications); child != end; child++) {
                this.children.Add(new APApplication(Module1.ApplicationPtrGet(child), this));
            }
            GC.KeepAlive(this);
        }
    }
}

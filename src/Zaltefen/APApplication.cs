/*
 * Represents an application entry with a process ID, names, a boxed window handle, a parent and a
 * list of child entries, and owns a native icon handle that it destroys when released. Disposing
 * with disposing set walks the child list and disposes each child, which recurses down the tree,
 * before releasing this entry's own icon. With disposing false, only the icon is released.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

using Zaltefen.Native;

namespace Zaltefen {
    public sealed partial class APApplication : IDisposable {

        [HandleProcessCorruptedStateExceptions]
        protected void Dispose(bool disposing) {
            // An explicit dispose tears down the whole subtree of children; the other path frees
            // only this object's own icon.
            if (disposing) {
                DestroyApplication();
                return;
            }

            ReleaseIcon();
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public unsafe APApplication(Zaltefen.Native.APApplication* application) : this(application, null) {}

        private void DestroyApplication() {
            IEnumerator<APApplication> enumerator = children.GetEnumerator();
            // Null entries in the list are skipped rather than disposed.
            if (enumerator.MoveNext()) {
                do {
                    APApplication app = enumerator.Current;
                    if (app != null) {
                        app.Dispose();
                    }
                }
                while (enumerator.MoveNext());
            }
            ReleaseIcon();
        }

        private void ReleaseIcon() {
            unsafe {
                HICON__* icon = this.icon;
                if (icon != null) {
                    Module1.DestroyIcon(icon);
                    // Clearing the field turns a second release into a no-op, so repeated Dispose
                    // calls do not destroy the same icon twice.
                    this.icon = null;
                }
                GC.KeepAlive(this);
                return;
            }
        }

        public int ProcessID { get { return processID; } }
        public string Name { get { return name; } }
        public string WindowName { get { return windowName; } }
        public List<APApplication> Children { get { return children; } }
        public ValueType HwndPointer { get { return hwndPointer; } }
        public APApplication Parent { get { return parent; } }

        private int processID;

        private string name, windowName;

        private List<APApplication> children;

        private unsafe HICON__* icon;

        private ValueType hwndPointer;

        private APApplication parent;
    }
}

/*
 * Copies one native display record into a managed snapshot by reading fields at fixed byte
 * offsets, so later changes to the native record are not seen through this object.
 */
using System;
using Zaltefen.Native;

namespace Zaltefen
{
    public sealed class APDisplay
    {

        public unsafe APDisplay(Zaltefen.Native.APDisplay* display)
        {
            unsafe
            {
                byte* raw = (byte*)display;
                sbyte* namePtr = (sbyte*)display;
                // When the 32-bit value at offset 20 is 16 or more, the name text lives elsewhere
                // and offset 0 holds its address; below 16, the characters sit inline starting at
                // offset 0.
                if (16u <= *(uint*)(raw + 20))
                {
                    namePtr = *((sbyte**)display);
                }

                this.name = new string(namePtr);

                // The monitor handle at 24 is followed by the device context at 28, so these
                // offsets assume 4-byte pointers.
                this.monitor = *((HMONITOR__**)(raw + 24));
                this.hdc = *((HDC__**)(raw + 28));
                this.displayIndex = *((int*)(raw + 32));
                this.resolutionHeight = *((int*)(raw + 36));
                this.resolutionWidth = *((int*)(raw + 40));
                // Any nonzero byte at offset 44 counts as an extended display.
                this.isExtendedDisplay = (*(raw + 44) != 0);
            }
            GC.KeepAlive(this);
        }

        public string Name { get { return name; } }
        public unsafe HMONITOR__* Monitor { get { return monitor; } }
        public unsafe HDC__* DirectContext { get { return hdc; } }
        public int DisplayIndex { get { return displayIndex; } }
        public int ResolutionHeight { get { return resolutionHeight; } }
        public int ResolutionWidth { get { return resolutionWidth; } }
        public bool IsExtendedDisplay { get { return isExtendedDisplay; } }

        private string name;

        private unsafe HMONITOR__* monitor;

        private unsafe HDC__* hdc;

        private int displayIndex;
        private int resolutionHeight;
        private int resolutionWidth;

        private bool isExtendedDisplay;
        private int rectLeft;
        private int rectRight;
        private int rectTop;
        private int rectBottom;
    }
}

/*
 * Exposes native display-management functions as static methods. GetDisplays copies the native
 * display vector into a list of APDisplay snapshots. The other methods forward their arguments to
 * native calls and return the native result unchanged, using a monitor index, a window handle or a
 * rectangle to pick a display.
 */
using System.Collections.Generic;

using Zaltefen.Native;

namespace Zaltefen
{
    public static class APDisplayItems
    {
        public static List<APDisplay> GetDisplays()
        {
            // A new list is built on each call; an empty native vector yields an empty list,
            // because begin equals end and the loop body never runs.
            List<APDisplay> displays = new List<APDisplay>();
            unsafe
            {
                std.DisplayVector* items = Module1.APDisplayItemsGetDisplays();
                std.DisplayPtr* end = Module1.DisplayVectorEnd(items);
                // Walks the pointer elements from begin up to, but not including, end. Each
                // element is dereferenced and copied into a new APDisplay, so the returned list
                // does not follow later native changes.
                for (std.DisplayPtr* item = Module1.DisplayVectorBegin(items); item != end; item++)
                {
                    displays.Add(new APDisplay(Module1.DisplayPtrGet(item)));
                }
            }
            return displays;
        }

        public static void SetExtendedDisplayRunning(bool running)
        {
            unsafe
            {
                Module1.APDisplayItemsSetExtendedDisplayRunning(running);
            }
        }

        public static bool IsExtendedDisplayRunning()
        {
            unsafe
            {
                return Module1.APDisplayItemsIsExtendedDisplayRunning();
            }
        }

        public static void UpdateDisplays()
        {
            unsafe
            {
                Module1.APDisplayItemsUpdateDisplays();
            }
        }

        public static int GlobalMonitorCount()
        {
            unsafe
            {
                return Module1.APDisplayItemsGlobalMonitorCount();
            }
        }

        public static unsafe int MonitorForHWND(HWND__* hwnd)
        {
            unsafe
            {
                return Module1.APDisplayItemsMonitorForHWND(hwnd);
            }
        }

        public static int MonitorForRect(tagRECT rect)
        {
            unsafe
            {
                return Module1.APDisplayItemsMonitorForRect(rect);
            }
        }

        /// <summary>
        /// The index uses the same numbering as RectForMonitorAtIndex and
        /// ResolutionForMonitorAtIndex, and is passed through without a range check here.
        /// </summary>
        public static unsafe HMONITOR__* HandleForMonitorAtIndex(int idx)
        {
            unsafe
            {
                return Module1.APDisplayItemsHandleForMonitorAtIndex(idx);
            }
        }

        public static unsafe bool HasClippedContentForWindow(HWND__* window)
        {
            unsafe
            {
                return Module1.APDisplayItemsHasClippedContentForWindow(window);
            }
        }

        public static tagRECT RectForMonitorAtIndex(int idx)
        {
            unsafe
            {
                return Module1.APDisplayItemsRectForMonitorAtIndex(idx);
            }
        }

        public static unsafe void ResolutionForMonitorAtIndex(int idx, int* width, int* height)
        {
            unsafe
            {
                // The results come back through the two pointers, so both must point to writable
                // ints.
                Module1.APDisplayItemsResolutionForMonitorAtIndex(idx, width, height);
            }
        }

        public static unsafe void GetExcludeList(int* winCount, void** winList, HWND__* selectedApp, int hideHostProcess)
        {
            unsafe
            {
                // The int flag is turned into a bool, so any nonzero value, not only 1, means
                // true.
                Module1.APDisplayItemsGetExcludeList(winCount, winList, selectedApp, hideHostProcess != 0);
            }
        }
    }
}

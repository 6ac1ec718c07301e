/*
 * Holds a mutable left, top, right, bottom rectangle built from native rectangles or raw values,
 * with width, height and all-zero helpers.
 */
using System;

using Zaltefen.Native;

namespace Zaltefen {
    public sealed class APRect {

        public int Left, Top, Right, Bottom;

        /// <summary>
        /// Reads four consecutive ints in the Win32 RECT order: left, top, right, bottom.
        /// </summary>
        public unsafe APRect(tagRECT* rect) { int* values = (int*)rect; Left = values[0]; Top = values[1]; Right = values[2]; Bottom = values[3]; }

        public unsafe APRect(Zaltefen.Native.APRect* rect) { int* values = (int*)rect; Left = values[0]; Top = values[1]; Right = values[2]; Bottom = values[3]; }

        public APRect(Int32 Left, Int32 Top, Int32 Right, Int32 Bottom) {

            this.Left = Left;
            this.Top = Top;
            this.Right = Right;
            this.Bottom = Bottom;

        }

        public APRect() { Left = Top = Right = Bottom = 0; }

        /// <summary>
        /// With Left 10 and Right 110 this gives 100; an inverted rect gives a negative width.
        /// </summary>
        public Int32 Width() { return Right - Left; }
        public Int32 Height() { return Bottom - Top; }
        /// <summary>
        /// Only all four coordinates at zero count, so an empty rect at 5,5,5,5 is not a zero rect.
        /// </summary>
        public bool IsZeroRect() { return Left == 0 && Right == 0 && Top == 0 && Bottom == 0; }
        public void SetZeroRect() { Left = Top = Right = Bottom = 0; }
    }
}

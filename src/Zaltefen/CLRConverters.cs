/*
 * Converts between native rectangles and WPF Rect values, and between native string objects and
 * managed strings, copying the data in each direction.
 */
using System.Windows;

using Zaltefen.Native;

namespace Zaltefen
{
    public class CLRConverters
    {
        public static unsafe Rect ConvertLprectToRect(tagRECT* lprect1)
        {
            Rect rect = new Rect();
            int* values = (int*)lprect1;
            rect.X = values[0];
            rect.Y = values[1];
            // Width and height come from right minus left and from bottom minus top; the Rect
            // setters throw if either difference is negative.
            rect.Width = values[2] - values[0];
            rect.Height = values[3] - values[1];
            return rect;
        }

        public static unsafe string SQStringToCLRString(_SQString* instring)
        {
            if (instring == null)
            {
                return null;
            }
            char* ptr;
            // The buffer is sized at four bytes per character plus one terminator, so a
            // 5-character string asks for (5 + 1) << 2 = 24 bytes.
            uint length = ((Module1.SQStringGetLength(instring) + 1) << 2);
            ptr = (char*)Module1.malloc(length);
            Module1.SQStringToWChar(instring, ptr, (int)length);
            string result = new string(ptr);
            Module1.free(ptr);
            return result;
        }

        public static unsafe _SQString* CLRStringToSQString(string instring)
        {
            if (instring == null)
            {
                return null;
            }
            // The native string is created from UTF-8 bytes, so its length is a byte count: "é"
            // passes 2, not 1.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(instring);
            fixed (byte* p = bytes)
            {
                return (_SQString*)Module1.SQBytesCreate(_SQObjectType.SQObjectTypeString, p, (uint)bytes.Length);
            }
        }
    }
}

/*
 * Pen description whose width is an OFFSET value stored inline between the style and color ints.
 */
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LOGPEN
    {
        public int lopnStyle;
        public OFFSET lopnWidth;
        public int lopnColor;
    }
}

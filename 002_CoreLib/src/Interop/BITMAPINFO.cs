/*
 * Sequential interop layouts for GDI bitmap data: a four-byte colour entry, an integer x/y pair,
 * and a bitmap info block that places the header first and room for exactly one colour entry after
 * it.
 */
using System.Runtime.InteropServices;

namespace CoreLib.Interop
{
    /// <summary>
    /// Syntax: RGBQUAD rgbColors [1];
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RGBQUAD
    {
        /// <summary>
        /// Blue comes first, as in the Win32 RGBQUAD, so the four bytes lie in memory as blue,
        /// green, red, reserved.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)] public byte rgbBlue;
        [MarshalAs(UnmanagedType.U1)] public byte rgbGreen;
        [MarshalAs(UnmanagedType.U1)] public byte rgbRed;
        [MarshalAs(UnmanagedType.U1)] public byte rgbReserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct OFFSET 
    {
        [MarshalAs(UnmanagedType.I4)] public int x;
        [MarshalAs(UnmanagedType.I4)] public int y;
    
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BITMAPINFO
    {
        /// <summary>
        /// bmiHeader
        /// </summary> 
        public BITMAPINFOHEADER bmiHeader;
        /// <summary>
        /// bmiColors[1]
        /// </summary>
        public RGBQUAD bmiColors;
       
    }
}

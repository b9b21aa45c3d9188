/*
 * Window message record: target window handle, message id, two parameters, timestamp, and an
 * inline OFFSET cursor point.
 */
using System;
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct MSG
    {
        public IntPtr hwnd;
        public int message;
        public int wParam;
        public int lParam;
        public int time;
        public OFFSET pt;
    }
}

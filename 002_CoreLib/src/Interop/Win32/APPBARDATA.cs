/*
 * Win32 APPBARDATA for shell app bar messages; Win32 expects cbSize to hold the marshalled size,
 * which grows with IntPtr width.
 */
using System;
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
    /// <summary>From ShellAPI.h (include Windows.h)</summary>
    [StructLayout(LayoutKind.Sequential)]
    public partial struct APPBARDATA
    {
        public int cbSize;
        public IntPtr hwnd;
        public int uCallbackMessage;
        public int uEdge;
        public RECT rc;
        public int lParam;
    }
}

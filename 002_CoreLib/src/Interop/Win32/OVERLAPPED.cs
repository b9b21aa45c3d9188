/*
 * Asynchronous I/O descriptor: two internal status words, a 64-bit file offset split into low and
 * high ints, and an event handle.
 */
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct OVERLAPPED
    {
        public int Internal;
        public int InternalHigh;
        public int offset;
        public int OffsetHigh;
        public System.IntPtr hEvent;
    }
}

/*
 * Locally unique identifier split into two 32-bit halves, with the low part first in memory.
 */
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LUID
    {
        public int LowPart;
        public int HighPart;
    }
}

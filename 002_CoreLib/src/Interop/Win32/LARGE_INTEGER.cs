/*
 * Holds a 64-bit native value as two sequential 32-bit halves, low part first.
 */
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LARGE_INTEGER
    {
        public int lowpart;
        public int highpart;
    }
}

/*
 * Pairs a SID reference, held as a 32-bit int, with attribute flags.
 */
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct SID_AND_ATTRIBUTES
    {
        public int Sid;
        public int Attributes;
    }
}

/*
 * Time value tagged by wType, with the reading held in one 32-bit field named u.
 */
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct MMTIME
    {
        public int wType;
        public int u;
    }
}

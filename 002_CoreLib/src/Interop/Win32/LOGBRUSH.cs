/*
 * Brush description as three 32-bit fields, laid out in declared order for native drawing calls.
 */
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LOGBRUSH
    {
        public int lbStyle;
        public int lbColor;
        public int lbHatch;
    }
}

/*
 * Metafile picture header: mapping mode, x and y extents, then a pointer-sized metafile handle.
 */
using System;
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct METAFILEPICT
    {
        public int mm;
        public int xExt;
        public int yExt;
        public IntPtr hMF;
    }
}

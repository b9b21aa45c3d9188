/*
 * RIFF chunk information made of chunk id, size, form type, data offset and flags, all 32-bit.
 */
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct MMCKINFO
    {
        public int ckid;
        public int ckSize;
        public int fccType;
        public int dwDataOffset;
        public int dwFlags;
    }
}

/*
 * Multimedia file I/O state block shared with native calls; because of CharSet.Ansi, the buffer
 * position fields marshal as ANSI string pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct MMIOINFO
    {
        /// <summary>
        /// The flags and the four-character I/O procedure code come first and stay 32-bit, ahead of
        /// the pointer-sized procedure field.
        /// </summary>
        public int dwFlags;
        public int fccIOProc;
        public IntPtr pIOProc;
        public int wErrorRet;
        /// <summary>
        /// pIOProc, htask and hmmio are pointer-sized; the int fields stay 32-bit on every platform.
        /// </summary>
        public IntPtr htask;
        public int cchBuffer;
        public string pchBuffer;
        public string pchNext;
        public string pchEndRead;
        public string pchEndWrite;
        public int lBufOffset;
        public int lDiskOffset;
        /// <summary>
        /// adwInfo is laid out inline as exactly four ints, between the buffer offsets and the two
        /// reserved words.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public int[] adwInfo;
        public int dwReserved1;
        public int dwReserved2;
        public IntPtr hmmio;
    }
}

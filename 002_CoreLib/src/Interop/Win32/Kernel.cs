using System;

namespace CoreLib.Interop.Win32
{
    public static class Kernel
    {
        /// <summary>
        /// Copies byteCount bytes from source to destination; managed, so it runs on any platform.
        /// </summary>
        public unsafe static void CopyMemory(IntPtr destination, IntPtr source, int byteCount)
        {
            Buffer.MemoryCopy((void*)source, (void*)destination, byteCount, byteCount);
        }
    }
}

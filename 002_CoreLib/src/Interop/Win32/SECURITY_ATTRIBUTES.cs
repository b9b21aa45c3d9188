/*
 * Security attributes made of length, descriptor and inherit flag, each a 32-bit int, giving
 * twelve bytes in sequence.
 */
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_ATTRIBUTES
    {
        public int nLength;
        public int lpSecurityDescriptor;
        public int bInheritHandle;
    }
}

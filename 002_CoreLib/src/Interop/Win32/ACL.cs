/*
 * Win32 ACL header for interop: two bytes then three shorts, eight bytes in total with no padding.
 */
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
    /// <summary>From WinNT.h (include Windows.h)</summary>
    [StructLayout(LayoutKind.Sequential)]
    public partial struct ACL
    {
        public byte AclRevision;
        public byte Sbz1;
        public short AclSize;
        public short AceCount;
        public short Sbz2;
    }
}

/*
 * Win32 accelerator table entry; default packing adds one byte after fVirt, making six bytes.
 */
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
    /// <summary>From WinUser.h (include Windows.h)</summary>
    [StructLayout(LayoutKind.Sequential)]
    public partial struct ACCEL
    {
        public byte fVirt;
        public short key;
        public short cmd;
    }
}

using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
    /// <summary>From WinGdi.h (include windows.h)</summary>
    [StructLayout(LayoutKind.Sequential)]
    public partial struct ABC
    {
        /// <summary>
        /// These three ints are read in sequence by native code; their order and int width must not
        /// change.
        /// </summary>
        public int abcA;
        public int abcB;
        public int abcC;
    }

    /// <summary>From WinGdi.h (include windows.h)</summary>
    [StructLayout(LayoutKind.Sequential)]
    public partial struct ABCFLOAT
    {
        /// <summary>
        /// Fields are float (4 bytes), so the layout is 12 bytes in total.
        /// </summary>
        public float abcfA;
        public float abcfB;
        public float abcfC;
    }
}

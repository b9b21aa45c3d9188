/*
 * Mixer line controls query: cbmxctrl gives the size of each entry, and pamxctrl holds one
 * MIXERCONTROL embedded inline.
 */
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct MIXERLINECONTROLS
    {
        public int cbStruct;
        public int dwLineID;
        public int dwControl;
        public int cControls;
        public int cbmxctrl;
        public MIXERCONTROL pamxctrl;
    }
}

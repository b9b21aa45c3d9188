/*
 * Menu item description passed to native menu calls; handles use pointer-sized IntPtr fields, and
 * the remaining fields are 32-bit ints.
 */
using System;
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct MENUITEMINFO
    {
        public int cbSize;
        public int fMask;
        public int fType;
        public int fState;
        public int wID;
        public IntPtr hSubMenu;
        public IntPtr hbmpChecked;
        public IntPtr hbmpUnchecked;
        public int dwItemData;
        /// <summary>
        /// Because of CharSet.Ansi this marshals as a pointer to an ANSI string, and cch carries
        /// its length.
        /// </summary>
        public string dwTypeData;
        public int cch;
    }
}

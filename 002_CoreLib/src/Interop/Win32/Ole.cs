/*
 * Imports three ole32 entry points: two initialize and tear down OLE on the calling thread, and
 * one frees COM task memory.
 */
using System;
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
    public static class Ole
    {
        /// <summary>
        /// Returns an HRESULT as an int; the single parameter is a reserved pointer that native
        /// code expects to be IntPtr.Zero.
        /// </summary>
        [DllImport("ole32", EntryPoint = "OleInitialize")]
        public static extern int OleInitialize(IntPtr vbNullString);
        [DllImport("ole32", EntryPoint = "CoTaskMemFree")]
        public static extern void CoTaskMemFree(IntPtr hMem);
        [DllImport("ole32", EntryPoint = "OleUninitialize")]
        public static extern void OleUninitialize();
    }
}

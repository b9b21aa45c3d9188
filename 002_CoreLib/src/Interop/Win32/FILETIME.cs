/*
 * A 64-bit time split into halves, combined as (long)high << 32 | (uint)low.
 */
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
	public struct FILETIME
	{
		public int dwLowDateTime;
		public int dwHighDateTime;
	}
}

/*
 * Font coverage bitmasks: four Unicode-subrange ints and two code-page ints, stored inline.
 */
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
	public struct FONTSIGNATURE
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public int[] fsUsb;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public int[] fsCsb;
	}
}

/*
 * Code-page details, where the marshaller copies the fixed 2-byte and 12-byte arrays inline.
 */
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
	public struct CPINFO
	{
		public int MaxCharSize;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public byte[] DefaultChar;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
		public byte[] LeadByte;
	}
}

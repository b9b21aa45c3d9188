/*
 * One enhanced metafile record header: its type, its byte size and its first parameter.
 */
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
	public struct ENHMETARECORD
	{
		public int iType;
		public int nSize;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst=1)]
		public int dParm;
	}
}

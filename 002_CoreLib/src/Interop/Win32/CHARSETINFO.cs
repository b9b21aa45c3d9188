/*
 * Pairs a character set value and code page with a nested FONTSIGNATURE, kept in declared order.
 */
namespace CoreLib.Interop.Win32
{
	public struct CHARSETINFO
	{
		public int ciCharset;
		public int ciACP;
		public FONTSIGNATURE fs;
	}
}

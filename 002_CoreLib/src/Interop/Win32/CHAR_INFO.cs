/*
 * One console cell: a 16-bit character code and its attribute bits.
 */
namespace CoreLib.Interop.Win32
{
	public struct CHAR_INFO
	{
		public short Char;
		public short Attributes;
	}
}

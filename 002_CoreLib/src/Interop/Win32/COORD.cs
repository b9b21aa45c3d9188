/*
 * A console character-cell position as two 16-bit column and row values.
 */
namespace CoreLib.Interop.Win32
{
	public struct COORD
	{
		public short x;
		public short y;
	}
}

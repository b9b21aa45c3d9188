/*
 * Console cursor size and a visibility flag held as a 32-bit integer.
 */
namespace CoreLib.Interop.Win32
{
	public struct CONSOLE_CURSOR_INFO
	{
		public int dwSize;
		public int bVisible;
	}
}

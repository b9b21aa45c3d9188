/*
 * Console buffer size, cursor position, text attributes, visible window rectangle and largest
 * possible window.
 */
namespace CoreLib.Interop.Win32
{
	public struct CONSOLE_SCREEN_BUFFER_INFO
	{
		public COORD dwSize;
		public COORD dwCursorPosition;
		public short wAttributes;
		public SMALL_RECT srWindow;
		public COORD dwMaximumWindowSize;
	}
}

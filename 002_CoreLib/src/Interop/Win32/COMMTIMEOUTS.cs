/*
 * Five serial-port timeout values, where each total-timeout pairs a per-byte multiplier with a
 * constant.
 */
namespace CoreLib.Interop.Win32
{
	public struct COMMTIMEOUTS
	{
		public int ReadIntervalTimeout;
		public int ReadTotalTimeoutMultiplier;
		public int ReadTotalTimeoutConstant;
		public int WriteTotalTimeoutMultiplier;
		public int WriteTotalTimeoutConstant;
	}
}

/*
 * Serial-port status: packed flag bits, then input and output queue byte counts.
 */
namespace CoreLib.Interop.Win32
{
	public struct COMSTAT
	{
		public int fBitFields;
		public int cbInQue;
		public int cbOutQue;
	}
}

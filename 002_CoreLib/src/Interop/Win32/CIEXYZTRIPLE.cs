/*
 * Groups red, green and blue CIEXYZ endpoints, nine integers laid out in order.
 */
namespace CoreLib.Interop.Win32
{
	public struct CIEXYZTRIPLE
	{
		public CIEXYZ ciexyzRed;
		public CIEXYZ ciexyzGreen;
		public CIEXYZ ciexyBlue;
	}
}

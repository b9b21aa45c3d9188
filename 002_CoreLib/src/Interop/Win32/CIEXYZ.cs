/*
 * Three integer X, Y and Z components of one CIE colour coordinate.
 */
namespace CoreLib.Interop.Win32
{
	public struct CIEXYZ
	{
		public int ciexyzX;
		public int ciexyzY;
		public int ciexyzZ;
	}
}

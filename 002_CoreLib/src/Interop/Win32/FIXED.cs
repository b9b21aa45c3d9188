/*
 * A fixed-point number: a fractional part, then an integer part Value.
 */
namespace CoreLib.Interop.Win32
{
	public struct FIXED
	{
		public short fract;
		public short Value;
	}
}

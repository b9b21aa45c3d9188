/*
 * Screen cell position as two shorts, X then Y, laid out in declared order for native calls.
 */
using System.Runtime.InteropServices;

namespace CoreLib
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Coord
	{
		public short X;
		public short Y;
	}
}

/*
 * Fixed 16-byte struct of four ints at offsets 0, 4, 8 and 12, in the order Left, Right, Top,
 * Bottom, so native code sees exactly that layout.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Vista
{
	[StructLayout(LayoutKind.Explicit, Size=16)]
	public struct MARGINS
	{
		[FieldOffset(0)]
		public int Left;
		[FieldOffset(4)]
		public int Right;
		[FieldOffset(8)]
		public int Top;
		[FieldOffset(12)]
		public int Bottom;

		[DebuggerHidden]
		public MARGINS(int left, int right, int top, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}
}

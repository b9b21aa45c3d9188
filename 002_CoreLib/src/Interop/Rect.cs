using System.Runtime.InteropServices;
using System.Diagnostics;

namespace CoreLib.Interop
{
	/// <summary>
	/// Sixteen bytes with fixed offsets, so it can be passed wherever a four-int rectangle of left,
	/// top, right, bottom is expected.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 16)]
	public struct RECT
	{
		/// <summary>
		/// X value of the upper left corner.
		/// </summary>
		[FieldOffset(0)]
		public int Left;

		/// <summary>
		/// Y value of the upper left corner.
		/// </summary>
		[FieldOffset(4)]
		public int Top;

		/// <summary>
		/// X value of the bottom right corner.
		/// </summary>
		[FieldOffset(8)]
		public int Right;

		/// <summary>
		/// Y value of the bottom right corner.
		/// </summary>
		[FieldOffset(12)]
		public int Bottom;

		[DebuggerHidden]
		public RECT(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}
}

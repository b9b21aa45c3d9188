/*
 * Extra text-drawing settings: tab length, margins and a count of drawn characters.
 */
namespace CoreLib.Interop.Win32
{
	public struct DRAWTEXTPARAMS
	{
		public int cbSize;
		public int iTabLength;
		public int iLeftMargin;
		public int iRightMargin;
		public int uiLengthDrawn;
	}
}

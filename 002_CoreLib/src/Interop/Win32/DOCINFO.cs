/*
 * Print-job document details: a size field followed by name and output strings.
 */
namespace CoreLib.Interop.Win32
{
	public struct DOCINFO
	{
		public int cbSize;
		public string lpszDocName;
		public string lpszOutput;
	}
}

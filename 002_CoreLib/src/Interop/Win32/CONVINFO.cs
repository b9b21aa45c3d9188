/*
 * Describes one conversation between two windows, with cb carrying the structure's byte size; the
 * nint handle fields follow the process pointer width.
 */
namespace CoreLib.Interop.Win32
{
	public struct CONVINFO
	{
		public int cb;
		public nint hUser;
		public nint hConvPartner;
		public nint hszSvcPartner;
		public nint hszServiceReq;
		public nint hszTopic;
		public nint hszItem;
		public int wFmt;
		public int wType;
		public int wStatus;
		public int wConvst;
		public int wLastError;
		public nint hConvList;
		public CONVCONTEXT ConvCtxt;
		public nint hwnd;
		public nint hwndPartner;
	}
}

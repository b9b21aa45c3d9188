/*
 * Exception details laid out inline: code, flags, record and address fields, a fixed array of 15
 * ints, then a nested CONTEXT.
 */
using System.Runtime.InteropServices;

namespace CoreLib.Interop.Win32
{
	public struct EXCEPTION_POINTERS
	{
		public int ExceptionCode;
		public int ExceptionFlags;
		public int pExceptionRecord;
		public int ExceptionAddress;
		public int NumberParameters;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
		public int[] ExceptionInformation;
		public CONTEXT ContextRecord;
	}
}

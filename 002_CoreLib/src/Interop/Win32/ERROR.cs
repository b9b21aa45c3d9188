/*
 * Named Win32 error codes, written in hexadecimal, for comparing against a returned or last-error
 * value. NO_ERROR is zero and marks success.
 */
namespace CoreLib.Interop.Win32
{
	public static class ERROR
	{
		public const int ERROR_ACCESS_DENIED = 0x0005;
		public const int ERROR_ALREADY_ASSIGNED = 0x0055;
		public const int ERROR_BAD_DEVICE = 0x04B0;
		public const int ERROR_BAD_NET_NAME = 0x0043;
		public const int ERROR_BAD_PROFILE = 0x04B6;
		public const int ERROR_BAD_PROVIDER = 0x04B4;
		public const int ERROR_BAD_USERNAME = 0x089A;
		public const int ERROR_BUSY = 0x00AA;
		public const int ERROR_CANNOT_OPEN_PROFILE = 0x04B5;
		public const int ERROR_CONNECTION_UNAVAIL = 0x04B1;
		public const int ERROR_DEVICE_IN_USE = 0x0964;
		/// <summary>
		/// 0x04B8 (1208) reports a network-specific error, whose details come from
		/// WNetGetLastError.
		/// </summary>
		public const int ERROR_EXTENDED_ERROR = 0x04B8;
		public const int ERROR_GEN_FAILURE = 0x001F;
		public const int ERROR_INVALID_ADDRESS = 0x01E7;
		public const int ERROR_INVALID_PARAMETER = 0x0057;
		public const int ERROR_INVALID_PASSWORD = 0x0056;
		/// <summary>
		/// 0x00EA (234) signals that the supplied buffer was too small to hold all the data.
		/// </summary>
		public const int ERROR_MORE_DATA = 0x00EA;
		public const int ERROR_NOT_CONNECTED = 0x08CA;
		public const int ERROR_NOT_ENOUGH_MEMORY = 0x0008;
		public const int ERROR_NOT_SUPPORTED = 0x0032;
		public const int ERROR_NO_NETWORK = 0x04C6;
		public const int ERROR_NO_NET_OR_BAD_PATH = 0x04B3;
		public const int ERROR_OPEN_FILES = 0x0961;
		public const int ERROR_UNEXP_NET_ERR = 0x003B;
		public const int NO_ERROR = 0;
	}
}

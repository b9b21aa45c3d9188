/*
 * Pairs a service's internal and display names with its status block.
 */
namespace CoreLib.Interop.Win32
{
	public struct ENUM_SERVICE_STATUS
	{
		public string lpServiceName;
		public string lpDisplayName;
		public SERVICE_STATUS ServiceStatus;
	}
}

/*
 * Six 32-bit integer fields for a critical-section record, kept in declared order.
 */
namespace CoreLib.Interop.Win32
{
	public struct CRITICAL_SECTION
	{
		public int pDebugInfo;
		public int LockCount;
		public int RecursionCount;
		public int pOwningThread;
		public int pLockSemaphore;
		public int Reserved;
	}
}

/*
 * Records which modifier keys a trigger requires: Ctrl, Shift and Alt map to indexes 0, 1 and 2 of
 * a ByteFlag.
 */
namespace CoreLib
{
	public class KeyTrigger
	{
		private ByteFlag requiredKeys;

		public KeyTrigger()
		{
		}

		public bool RequireCtrl
		{
			get => requiredKeys[0];
			set => requiredKeys[0] = value;
		}

		public bool RequireShift
		{
			get => requiredKeys[1];
			set => requiredKeys[1] = value;
		}

		public bool RequireAlt
		{
			get => requiredKeys[2];
			set => requiredKeys[2] = value;
		}
	}
}

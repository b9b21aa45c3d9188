using System;

namespace CoreLib
{
	/// <summary>
	/// Used to represent formatting after changes, differences.
	/// </summary>
	[Flags]
	public enum FormattingChange : byte
	{
		/// <summary>
		/// Bit flags that can be combined; None means no change.
		/// </summary>
		None = 0,
		SwitchOn = 1,
		SwitchOff = 2,
		FontChange = 4,
		ColorChange = 8,
		SizeChange = 0x10,
		Bold = 0x20,
		Italics = 0x40,
		Underline = 0x80
	}
}

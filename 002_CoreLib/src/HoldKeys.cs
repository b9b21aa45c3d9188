/*
 * Flags for held modifier keys; combine with |, e.g. Ctrl | Shift = 3.
 */
using System;

namespace CoreLib
{
	[Flags]
	public enum HoldKeys
	{
		Ctrl = 0x01,
		Shift = 2,
		Alt = 4
	}
}

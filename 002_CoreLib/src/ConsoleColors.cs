/*
 * Packs console attributes into one short: the low nibble is the foreground, the next nibble the
 * background, and the top bits add underline and reverse video.
 */
using System;

namespace CoreLib
{
	[Flags]
	public enum ConsoleColors : short
	{
		Black = 0x0,
		Blue = 0x1,
		Green = 0x2,
		Cyan = 0x3,
		Red = 0x4,
		Violet = 0x5,
		Yellow = 0x6,
		White = 0x7,
		Intensified = 0x8,

		Normal = 0x7,

		BlackBG = 0x00,
		BlueBG = 0x10,
		GreenBG = 0x20,
		CyanBG = 0x30,
		RedBG = 0x40,
		VioletBG = 0x50,
		YellowBG = 0x60,
		WhiteBG = 0x70,
		IntensifiedBG = 0x80,

		Underline = 0x4000,
		ReverseVideo = unchecked((short)0x8000),
		/// <summary>
		/// 0x80 | 0x4 = 0x84: red text on an intensified background.
		/// </summary>
		ErrorColor = IntensifiedBG | Red
	}
}

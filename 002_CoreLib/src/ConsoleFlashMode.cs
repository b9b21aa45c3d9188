/*
 * Names three console flashing modes: none, once, or until the user responds.
 */
namespace CoreLib
{
	public enum ConsoleFlashMode
	{
		NoFlashing,
		FlashOnce,
		FlashUntilResponse
	}
}

/*
 * Names the pixel color layouts: with alpha, plain RGB, two-color, and grayscale.
 */
namespace CoreLib.Graphics
{
	public enum ColorType
	{
		Argb,
		Rgb,
		DuoColor,
		Grayscale
	}
}

/*
 * Pixel layouts for experimental colour data: 8-bit gray, 24-bit RGB, 32-bit ARGB.
 */
namespace CoreLib.Graphics.Experimental
{
    public enum PixelType
    {
        Grayscale8bbp,
        Rgb24bpp,
        Argb32bbp
    }
}

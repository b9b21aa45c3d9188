/*
 * Colour spaces numbered 0 to 8, then HKS at 10, skipping 9.
 */
namespace CoreLib.Graphics.Photoshop
{
    public enum ColorSpace
    {
        RGB,
        HSB,
        CMYK,
        PANTONE,
        FOCOLTONE,
        TRUMATCH,
        TOYO,
        Lab,
        Grayscale,
        HKS = 10
    }
}

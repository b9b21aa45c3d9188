/*
 * Photoshop image colour modes; numbering jumps from CMYK (4) to MultiChannel (7).
 */
namespace CoreLib.Graphics.Photoshop
{
    public enum ColorMode
    {
        Monochrome,
        GrayScale,
        IndexedColor,
        RGB,
        CMYK,
        MultiChannel = 7,
        Duotone,
        LabColor
    }
}

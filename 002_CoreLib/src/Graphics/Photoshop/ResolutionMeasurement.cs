/*
 * Resolution units, with Unknown as 0, then per inch and per centimetre.
 */
namespace CoreLib.Graphics.Photoshop
{
    public enum ResolutionMeasurement
    {
        Unknown,
        PixelsPerInch,
        PixelsPerCentimeter
    }
}

/*
 * Length units, with Unknown as 0 and real units from 1 to 5.
 */
namespace CoreLib.Graphics.Photoshop
{
    public enum MeasurementUnit
    {
        Unknown,
        Inch,
        Centimeter,
        Points,
        Picas,
        Columns
    }
}

/*
 * Photoshop layer blend modes, each tagged with a four-character keyword.
 */
namespace CoreLib.Graphics.Photoshop
{
    public enum BlendMode
    {
        /// <summary>
        /// Every keyword is exactly four characters; shorter names such as "hue ", "sat ", "lum "
        /// and "mul " are padded with a trailing space.
        /// </summary>
        [Keyword("norm")]
        Normal,
        [Keyword("dark")]
        Darken,
        [Keyword("lite")]
        Lighten,
        [Keyword("hue ")]
        Hue,
        [Keyword("sat ")]
        Saturation,
        [Keyword("colr")]
        Color,
        [Keyword("lum ")]
        Luminosity,
        [Keyword("mul ")]
        Multiply,
        [Keyword("scrn")]
        Screen,
        [Keyword("diss")]
        Dissolve,
        [Keyword("over")]
        Overlay,
        [Keyword("hLit")]
        HardLight,
        [Keyword("sLit")]
        SoftLight,
        [Keyword("diff")]
        Difference
    }
}

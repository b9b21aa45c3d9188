/*
 * Common contract for RGB, ARGB and grayscale colour data: each reports its length and format,
 * converts to the others, and compares against all three.
 */
using CoreLib.Graphics.Photoshop;
using System;

namespace CoreLib.Graphics
{
    public interface IColorData : IEquatable<RgbData>, IEquatable<ArgbData>, IEquatable<GrayscaleData>
    {
        int DataLength { get; }
        ColorType ColorType { get; }
        System.Drawing.Imaging.PixelFormat Format { get; }

        ArgbData ToArgb();
        RgbData ToRgb();
        GrayscaleData ToGrayscale();
    }
}

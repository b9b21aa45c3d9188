/*
 * Holds one 32-bit ARGB pixel as four bytes laid out to overlay bitmap memory, and converts it to
 * the RGB and grayscale pixel types used by the same image code. Equality with another ArgbData
 * compares all four channels. Equality with RgbData or GrayscaleData is handed to that type's own
 * Equals, so the rules for matching across types live in one place.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Diagnostics;

namespace CoreLib.Graphics
{
    /// <summary>
    /// The explicit four-byte layout with B at offset 0 matches the BGRA byte order of 32bpp ARGB
    /// bitmap memory.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = DataSize)]
    public struct ArgbData : IColorData,
        IEquatable<RgbData>, IEquatable<ArgbData>, IEquatable<GrayscaleData>
    {
        /// <summary>
        /// Constants, so generic image code can read the size and format without an instance;
        /// DataSize also sets the struct size in its layout attribute.
        /// </summary>
        public const int DataSize = 4;
        public const PixelFormat PixelType = PixelFormat.Format32bppArgb;
        public const ColorType ColorFormat = ColorType.Argb;

        /// <summary>
        /// With B at the lowest byte and A at the highest, the four bytes read as a little-endian
        /// 32-bit word give 0xAARRGGBB.
        /// </summary>
        [FieldOffset(3)]
        public byte A;
        [FieldOffset(2)]
        public byte R;
        [FieldOffset(1)]
        public byte G;
        [FieldOffset(0)]
        public byte B;

        [DebuggerHidden]
        public ArgbData(byte A, byte R, byte G, byte B)
        {
            this.A = A;
            this.R = R;
            this.G = G;
            this.B = B;
        }

        [DebuggerHidden]
        public ArgbData ToArgb()
        {
            // A new value of the struct, so changes to the result never reach this pixel.
            return new ArgbData(A, R, G, B);
        }
        [DebuggerHidden]
        public RgbData ToRgb()
        {
            // Alpha is dropped.
            return new RgbData(R, G, B);
        }
        [DebuggerHidden]
        public GrayscaleData ToGrayscale()
        {
            // The gray weighting is done by the GrayscaleData constructor, not here.
            return new GrayscaleData(this);
        }

        public int DataLength { [DebuggerHidden] get { return DataSize; } }
        public PixelFormat Format { [DebuggerHidden] get { return PixelType; } }
        public ColorType ColorType { get { return ColorFormat; } }

        [DebuggerHidden]
        public override bool Equals(object obj)
        {
            // Only a boxed ArgbData can match; a boxed RgbData or GrayscaleData always gives
            // false.
            return obj is ArgbData && (ArgbData)obj == this;
        }
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Packs the channels in the same AARRGGBB order as memory, so two different pixels
            // never share a hash; for example A 255, R 1, G 2, B 3 gives 0xFF010203.
            return B | (G << 8) | (R << 16) | (A << 24);
        }
        [DebuggerHidden]
        public static bool operator ==(ArgbData first, ArgbData second)
        {
            return first.A == second.A && first.R == second.R && first.G == second.G && first.B == second.B;
        }
        [DebuggerHidden]
        public static bool operator !=(ArgbData first, ArgbData second)
        {
            return !(first == second);
        }
        [DebuggerHidden]
        public bool Equals(ArgbData other)
        {
            return this == other;
        }
        [DebuggerHidden]
        public bool Equals(RgbData other)
        {
            // Delegates to RgbData.Equals, so both types give the same answer for the same pair.
            return other.Equals(this);
        }
        [DebuggerHidden]
        public bool Equals(GrayscaleData other)
        {
            return other.Equals(this);
        }

        public override string ToString()
        {
            // Formats the numbers with the current culture.
            return string.Format(CultureInfo.CurrentCulture, "A: {0} R: {1} G: {2} B: {3}", A, R, G, B);
        }

        /// <summary>
        /// All four channels zero, alpha included.
        /// </summary>
        public static readonly ArgbData Transparent = new ArgbData(0, 0, 0, 0);
    }
}

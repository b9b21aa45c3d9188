/*
 * Stores a 24-bit color as three bytes laid out blue, green, red in memory, matching the byte
 * order of GDI+ Format24bppRgb pixels. It converts to and from ArgbData, GrayscaleData and
 * System.Drawing.Color. Equality compares only the three channels. Against ArgbData it also
 * requires full opacity, and against GrayscaleData every channel must equal the strength.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using drawing = System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;
using CoreLib.Io;

namespace CoreLib.Graphics
{
    /// <summary>
    /// Explicit offsets with Size 3 pack the struct into exactly three bytes with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = DataSize)]
    public struct RgbData : IColorData,
        IEquatable<RgbData>, IEquatable<ArgbData>, IEquatable<GrayscaleData>
    {
        #region Variables

        /// <summary>
        /// The number of bytes required to store this value.
        /// </summary>
        public const int DataSize = 3;
        public const PixelFormat PixelType = PixelFormat.Format24bppRgb;
        public const ColorType ColorFormat = ColorType.Rgb;

        /// <summary>
        /// R sits at the highest offset so that the memory order is B, G, R.
        /// </summary>
        [FieldOffset(2)]
        public byte R;
        [FieldOffset(1)]
        public byte G;
        [FieldOffset(0)]
        public byte B;

        #endregion
        #region Constructors

        /// <summary>
        /// true gives black (0, 0, 0) and false gives white (255, 255, 255).
        /// </summary>
        [DebuggerHidden]
        public RgbData(bool isOn)
            : this(isOn ? (byte)0 : (byte)255)
        { }
        [DebuggerHidden]
        public RgbData(byte grayscaleValue)
            : this(grayscaleValue, grayscaleValue, grayscaleValue)
        { }
        [DebuggerHidden]
        public RgbData(byte R, byte G, byte B)
        {
            this.R = R;
            this.G = G;
            this.B = B;
        }
        [DebuggerHidden]
        public RgbData(GrayscaleData value)
            : this(value.Strength)
        { }
        [DebuggerHidden]
        public RgbData(RgbData value)
            : this(value.R, value.G, value.B)
        { }

        #endregion
        #region To

        [DebuggerHidden]
        public ArgbData ToArgb()
        {
            // Alpha is set to 255, so the result is fully opaque.
            return new ArgbData(255, R, G, B);
        }
        [DebuggerHidden]
        public RgbData ToRgb()
        {
            return new RgbData(R, G, B);
        }
        [DebuggerHidden]
        public GrayscaleData ToGrayscale()
        {
            return new GrayscaleData(this);
        }
        [DebuggerHidden]
        public drawing.Color ToColor()
        {
            return drawing.Color.FromArgb(R, G, B);
        }
        [DebuggerHidden]
        public static RgbData ToData(drawing.Color color)
        {
            return new RgbData(color.R, color.G, color.B);
        }

        #endregion
        #region Standard

        public int DataLength { [DebuggerHidden] get { return DataSize; } }
        public PixelFormat Format { [DebuggerHidden] get { return PixelType; } }
        public ColorType ColorType { get { return ColorFormat; } }

        /// <summary>
        /// Consumes three bytes in R, G, B order, because C# evaluates arguments left to right.
        /// This is the reverse of the in-memory layout.
        /// </summary>
        public static RgbData Read(ByteReader stream)
        {
            return new RgbData(stream.ReadByte(), stream.ReadByte(), stream.ReadByte());
        }

        #endregion
        #region Equality

        [DebuggerHidden]
        public override bool Equals(object obj)
        {
            // Only a boxed RgbData can match here; a boxed ArgbData compares unequal even where
            // Equals(ArgbData) would return true.
            return obj is RgbData ? (RgbData)obj == this : false;
        }
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Packs the channels into the low 24 bits, so each distinct color gets a distinct
            // hash. Red (255, 0, 0) gives 255 and Blue (0, 0, 255) gives 16711680.
            return R | (G << 8) | (B << 16);
        }

        [DebuggerHidden]
        public static bool operator ==(RgbData first, RgbData second)
        {
            return first.R == second.R && first.G == second.G && first.B == second.B;
        }
        [DebuggerHidden]
        public static bool operator !=(RgbData first, RgbData second)
        {
            return !(first == second);
        }
        [DebuggerHidden]
        public static implicit operator drawing.Color(RgbData toConvert)
        {
            return drawing.Color.FromArgb(toConvert.R, toConvert.G, toConvert.B);
        }
        [DebuggerHidden]
        public static implicit operator RgbData(drawing.Color toConvert)
        {
            return new RgbData(toConvert.R, toConvert.G, toConvert.B);
        }
        /// <summary>
        /// Because the conversion is implicit, an ArgbData can be assigned to an RgbData directly;
        /// what happens to its alpha is decided by ArgbData.ToRgb.
        /// </summary>
        [DebuggerHidden]
        public static implicit operator RgbData(ArgbData toConvert)
        {
            return toConvert.ToRgb();
        }
        [DebuggerHidden]
        public static implicit operator ArgbData(RgbData toConvert)
        {
            return toConvert.ToArgb();
        }
        [DebuggerHidden]
        public bool Equals(RgbData other)
        {
            return this == other;
        }
        [DebuggerHidden]
        public bool Equals(ArgbData other)
        {
            // A partly transparent ArgbData never equals an RgbData, even when R, G and B are
            // identical.
            return R == other.R && G == other.G && B == other.B && other.A == 255;
        }
        [DebuggerHidden]
        public bool Equals(GrayscaleData other)
        {
            return R == other.Strength && G == other.Strength && B == other.Strength;
        }

        #endregion

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "R: {0} G: {1} B: {2}", R, G, B);
        }

        public static readonly RgbData Red = new RgbData(255, 0, 0);
        public static readonly RgbData Blue = new RgbData(0, 0, 255);
    }
}

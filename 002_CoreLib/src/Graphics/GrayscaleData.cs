/*
 * Holds a one-byte gray pixel value that converts to and from RGB, ARGB and System.Drawing colors,
 * reads and writes itself as a single byte, and compares equal to opaque colors whose three
 * channels match. Color input is reduced to a weighted sum of red, green and blue; output repeats
 * the gray level in every channel.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;

using CoreLib.Io;

namespace CoreLib.Graphics
{
	/// <summary>
	/// Explicit layout with Size 1 keeps the struct exactly one byte, matching DataSize and an
	/// 8-bit indexed pixel.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = DataSize)]
	public struct GrayscaleData : IColorData, IEquatable<RgbData>, IEquatable<ArgbData>, IEquatable<GrayscaleData>
	{
		public const int DataSize = 1;
		public const PixelFormat PixelType = PixelFormat.Format8bppIndexed;
		public const ColorType ColorFormat = ColorType.Grayscale;

		[FieldOffset(0)]
		public byte Strength;

		[DebuggerHidden]
		public GrayscaleData(byte data)
		{
			Strength = data;
		}

		[DebuggerHidden]
		public GrayscaleData(RgbData data)
		{
			// The weights add up to one and the cast truncates: pure red (255, 0, 0) gives 76.5,
			// stored as 76.
			Strength = (byte)(data.R * 0.30 + data.G * 0.59 + data.B * 0.11);
		}

		[DebuggerHidden]
		public GrayscaleData(ArgbData data)
		{
			Strength = (byte)(data.R * 0.30 + data.G * 0.59 + data.B * 0.11);
		}

		#region Conversion

		[DebuggerHidden]
		public ArgbData ToArgb()
		{
			// Alpha 255 makes the gray fully opaque.
			return new ArgbData(255, Strength, Strength, Strength);
		}

		[DebuggerHidden]
		public RgbData ToRgb()
		{
			return new RgbData(Strength, Strength, Strength);
		}

		[DebuggerHidden]
		public GrayscaleData ToGrayscale()
		{
			return new GrayscaleData(Strength);
		}

		[DebuggerHidden]
		public Color ToColor()
		{
			return Color.FromArgb(Strength, Strength, Strength);
		}

		[DebuggerHidden]
		public static GrayscaleData ToData(Color color)
		{
			return new GrayscaleData((byte)(color.R * 0.30 + color.G * 0.59 + color.B * 0.11));
		}

		#endregion Conversion

		#region IO

		public static GrayscaleData Read(ByteReader stream)
		{
			return new GrayscaleData(stream.ReadByte());
		}

		public void Write(BinaryStream stream)
		{
			stream.WriteByte(Strength);
		}

		#endregion IO

		public int DataLength
		{
			[DebuggerHidden]
			get { return DataSize; }
		}

		public PixelFormat Format
		{
			[DebuggerHidden]
			get { return PixelType; }
		}

		public ColorType ColorType
		{
			get { return ColorType.Grayscale; }
		}

		#region Static members

		/// <summary>
		/// Only a boxed GrayscaleData can match here; a boxed RgbData or ArgbData returns false
		/// even where the typed Equals overloads return true.
		/// </summary>
		[DebuggerHidden]
		public override bool Equals(object obj)
		{
			if (obj is GrayscaleData)
				return Strength == ((GrayscaleData)obj).Strength;
			return false;
		}

		[DebuggerHidden]
		public override int GetHashCode()
		{
			return Strength.GetHashCode();
		}

		[DebuggerHidden]
		public static bool operator ==(GrayscaleData first, GrayscaleData second)
		{
			return first.Strength == second.Strength;
		}

		[DebuggerHidden]
		public static bool operator !=(GrayscaleData first, GrayscaleData second)
		{
			return !(first.Strength == second.Strength);
		}

		/// <summary>
		/// The byte cast keeps only the low eight bits in an unchecked context, so 300 becomes 44.
		/// </summary>
		[DebuggerHidden]
		public static implicit operator GrayscaleData(int value)
		{
			return new GrayscaleData((byte)value);
		}

		[DebuggerHidden]
		public static implicit operator GrayscaleData(byte value)
		{
			return new GrayscaleData(value);
		}

		[DebuggerHidden]
		public static implicit operator int(GrayscaleData value)
		{
			return value.Strength;
		}

		[DebuggerHidden]
		public static implicit operator byte(GrayscaleData value)
		{
			return value.Strength;
		}
		#endregion Static members

		[DebuggerHidden]
		public bool Equals(RgbData other)
		{
			// Defers to RgbData's own Equals, called with this value.
			return other.Equals(this);
		}

		[DebuggerHidden]
		public bool Equals(ArgbData other)
		{
			// Matches only an opaque color with all three channels equal to Strength; any alpha
			// below 255 gives false.
			return Strength == other.R &&
				Strength == other.G &&
				Strength == other.B &&
				other.A == 255;
		}

		[DebuggerHidden]
		public bool Equals(GrayscaleData other)
		{
			return this == other;
		}

		public override string ToString()
		{
			return "Strength: " + Strength;
		}
	}
}

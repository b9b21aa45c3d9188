/*
 * Holds a four-byte blending range, read from a ByteReader one byte at a time in field order,
 * black pair then white pair; ToString prints the four bytes space-separated in that same order.
 */
using System.Runtime.InteropServices;

namespace CoreLib.Graphics.Photoshop
{
    [StructLayout(LayoutKind.Explicit, Size = 4)]
    public struct BlendingRange
    {
        [FieldOffset(0)]
        public byte BlackOne;
        [FieldOffset(1)]
        public byte BlackTwo;
        [FieldOffset(2)]
        public byte WhiteOne;
        [FieldOffset(3)]
        public byte WhiteTwo;

        public BlendingRange(Io.ByteReader stream)
        {
            BlackOne = stream.ReadByte();
            BlackTwo = stream.ReadByte();
            WhiteOne = stream.ReadByte();
            WhiteTwo = stream.ReadByte();
        }

        public override string ToString()
        {
            return BlackOne + " " + BlackTwo + " " + WhiteOne + " " + WhiteTwo;
        }
    }
}

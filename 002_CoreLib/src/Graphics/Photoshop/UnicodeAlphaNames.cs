/*
 * Reads strings until the block's Length is used up, keeps only the non-empty ones and writes each
 * kept name back in order. MeasureLength takes Length from ExtensionMethods.GetByteLength over
 * Names.
 */
using System.Collections.Generic;
using CoreLib.Io;

namespace CoreLib.Graphics.Photoshop
{
    public sealed class UnicodeAlphaNames : Resource
    {
        public const short ResourceId = 1045;
        public const string ResourceName = "Unicode Alpha Names";

        public override int MeasureLength()
        {
            return Length = ExtensionMethods.GetByteLength(Names);
        }
        public List<string> Names = new List<string>();

        public UnicodeAlphaNames(ByteReader stream) : base(stream)
        {
            // End offset of the block; strings are read until the position reaches it.
            int read = stream.Position + Length;
            while (stream.Position < read)
            {
                string name = stream.ReadString();
                // Empty strings are dropped here, so they are not written back.
                if (name.Length > 0) Names.Add(name);
            }
        }

        public override void WriteDataInternal(BinaryStream stream)
        {
            foreach (string name in Names) stream.WriteString(name);
        }
        public override string ToString() { return ResourceName; }
        public override short Id { get { return ResourceId; } }

    }
}

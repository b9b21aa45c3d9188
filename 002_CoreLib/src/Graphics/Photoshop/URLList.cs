/*
 * Parses a count followed by that many entries, each an ignored 32-bit field, an ID and a string,
 * and writes them back with zero in the ignored field. MeasureLength adds four bytes for the count
 * to each entry's Length, so every URL must be set before measuring.
 */
using System.Collections.Generic;
using CoreLib.Io;

namespace CoreLib.Graphics.Photoshop
{
    public sealed class URLList : Resource
    {
        public const short ResourceId = 1054;
        public const string ResourceName = "URL List";

        /// <summary>
        /// One list entry. The leading 32-bit field of each entry is read and discarded rather than
        /// stored.
        /// </summary>
        public struct URLEntry
        {
            public int ID;
            public string URL;

            public URLEntry(ByteReader stream)
            {
                // Discards the leading field; the writer puts zero in its place.
                stream.ReadInt32BigEndian();
                ID = stream.ReadInt32BigEndian();
                URL = stream.ReadString();
            }

            //must be called after URL has been written
            public int Length
            {
                // Two 32-bit fields, two bytes per character and four more bytes: a two-character
                // URL gives 4 + 4 + 4 + 4 = 16.
                get { return 4 + 4 + URL.Length * 2 + 4; }
            }
        }

        public List<URLEntry> URLs;
        public int Value;

        public URLList(ByteReader stream) : base(stream)
        {
            // The count is big-endian, as WriteInt32BigEndian writes it.
            int count = stream.ReadInt32BigEndian();
            URLs = new List<URLEntry>();
            // A zero count yields an empty list.
            for (int i = 0; i < count; i++) URLs.Add(new URLEntry(stream));
        }

        public override int MeasureLength()
        {
            // Four bytes for the entry count, so with no entries Length is 4.
            int length = 4;
            foreach (URLEntry url in URLs) length += url.Length;
            return Length = length;
        }
        public override void WriteDataInternal(BinaryStream stream)
        {
            stream.WriteInt32BigEndian(URLs.Count);
            foreach (URLEntry url in URLs)
            {
                stream.WriteInt32BigEndian(0);//unknown 4 bytes
                stream.WriteInt32BigEndian(url.ID);
                stream.WriteString(url.URL);
            }
        }

        public override string ToString() { return ResourceName; }
        public override short Id { get { return ResourceId; } }
    }
}

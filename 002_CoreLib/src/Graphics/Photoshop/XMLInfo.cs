/*
 * Loads the block's text into an XmlDocument after removing NUL characters, and measures Length
 * from the document's serialized text. A pad byte after an odd-length block is skipped on read.
 */
using System.Text;
using System.Xml;
using CoreLib.Io;

namespace CoreLib.Graphics.Photoshop
{
    public sealed class XMLInfo : Resource
    {
        public const short ResourceId = 1060;
        public const string ResourceName = "XML Info";

        public XmlDocument Document;

        public override int MeasureLength()
        {
            // Counts characters of the serialized document, not the bytes that were read.
            return Length = Document.OuterXml.Length;
        }

        public XMLInfo(ByteReader stream) : base(stream)
        {
            Document = new XmlDocument();
            // With no resolver, external references in the text are not fetched while loading.
            Document.XmlResolver = null;
            StringBuilder sb = new StringBuilder(stream.ReadPascalString(Length));
            for (int i = 0; i < sb.Length; i++)
            {
                if (sb[i] == '\0')
                {
                    sb.Remove(i, 1);
                    // Steps back so the character shifted into position i is checked too: "a\0\0b"
                    // becomes "ab".
                    i--;
                }
            }
            Document.LoadXml(sb.ToString());
            // Skips the pad byte after an odd-length block.
            if (Length % 2 == 1) stream.Position += 1;
        }

        public override string ToString() { return ResourceName; }
        public override short Id { get { return ResourceId; } }
    }
}

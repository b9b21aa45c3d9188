/*
 * Reads a resource made of text records, each an id byte and a big-endian length followed by text
 * read with that length, into a dictionary keyed by record id; GetInfo returns the text for an id.
 * Ids that match one of the public constants are kept under that id, any other id is stored under
 * 0, and texts for a repeated id are joined. The resource can only be read: MeasureLength and
 * WriteDataInternal throw NotSupportedException.
 */
using CoreLib.Io;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoreLib.Graphics.Photoshop
{
    public sealed class FileInfoResource : Resource
    {
        public const int Title = 0x05;
        public const int Urgency = 0x0A;
        public const int Categories = 0x0F;
        public const int SupplementaryCategories = 0x14;
        public const int Keywords = 0x19;
        public const int Instructions = 0x28;
        public const int DateCreated = 0x37;
        public const int Author = 0x50;
        public const int AuthorTitle = 0x55;
        public const int City = 0x5A;
        public const int Region = 0x5F;
        public const int Country = 0x65;
        public const int OrigTrans = 0x67;
        public const int Headline = 0x69;
        public const int Credit = 0x6E;
        public const int Source = 0x73;
        public const int Copyright = 0x74;
        public const int Caption = 0x78;
        public const int Writer = 0x7A;

        /// <summary>
        /// Maps each record id to its text. Key 0 collects the unknown ids, and none of the
        /// constants uses 0.
        /// </summary>
        Dictionary<int, string> data = new Dictionary<int, string>(7);

        public FileInfoResource(ByteReader stream) : base(stream)
        {
            //loop through from _stream.Position -> _stream.Position + 4 + Length - 1;

            // Move along to the length of the record (skip the uselsess PS parameters).
            int endPos = stream.Position + Length + Length % 2;
            // The end is fixed before the skip: Length plus one pad byte when Length is odd, so a
            // Length of 7 ends 8 bytes on. The nine skipped bytes are not parsed.
            stream.Position += 9;

            // A record can run past endPos. The assignment after the loop sets the position to
            // endPos in either case, so reading continues at the padded end of this resource.
            while (stream.Position < endPos)
            {
                byte recordId = stream.ReadByte();
                short len = stream.ReadInt16BigEndian();
                // Texts are stored as read: DateCreated and every other id keep their raw string
                // form, with no parsing into dates or lists.
                string text = stream.ReadPascalString(len);

                int value;

                // Each known id maps to itself and every other id maps to 0. GetInfo(0) therefore
                // returns the texts of all unrecognised records, joined by "; ".
                switch (recordId)
                {
                    case Title:
                        value = Title;
                        break;
                    case Urgency:
                        value = Urgency;
                        break;
                    case Categories:
                        value = Categories;
                        break;
                    case SupplementaryCategories:
                        value = SupplementaryCategories;
                        break;
                    case Keywords:
                        value = Keywords;
                        break;
                    case Instructions:
                        value = Instructions;
                        break;
                    case DateCreated:
                        value = DateCreated;
                        break;
                    case Author:
                        value = Author;
                        break;
                    case AuthorTitle:
                        value = AuthorTitle;
                        break;
                    case City:
                        value = City;
                        break;
                    case Region:
                        value = Region;
                        break;
                    case Country:
                        value = Country;
                        break;
                    case OrigTrans:
                        value = OrigTrans;
                        break;
                    case Headline:
                        value = Headline;
                        break;
                    case Credit:
                        value = Credit;
                        break;
                    case Source:
                        value = Source;
                        break;
                    case Photoshop.FileInfoResource.Copyright:
                        value = Photoshop.FileInfoResource.Copyright;
                        break;
                    case Caption:
                        value = Caption;
                        break;
                    case Writer:
                        value = Writer;
                        break;
                    default:
                        value = 0;
                        break;
                }

                // A repeated id, such as a second keyword or a second unknown id mapped to 0, is
                // joined to the text already stored.
                data[value] = data.ContainsKey(value) ? data[value] + "; " + text : text;

                // Two bytes follow each record's text; they are stepped over without being read.
                stream.Position += 2;
            }

            stream.Position = endPos;
        }

        public override int MeasureLength()
        {
            throw new NotSupportedException();
        }

        public override void WriteDataInternal(Io.BinaryStream stream)
        {
            throw new NotSupportedException();
        }

        public string GetInfo(int value)
        {
            // An id with no record gives an empty string rather than null.
            if (!data.ContainsKey(value))
                return "";

            return data[value];
        }

        public override short Id => 0x0404;

        public override string ToString()
        {
            return "FileInfo";
        }
    }
}

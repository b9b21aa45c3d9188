/*
 * Parses and writes a resource body that is a flat sequence of big-endian 16-bit values: the
 * constructor reads Length / 2 of them after the base class has read the header, and MeasureLength
 * and WriteDataInternal give back the same count.
 */
using System;
using CoreLib.Io;
using System.Collections.Generic;
using System.Drawing;

namespace CoreLib.Graphics.Photoshop
{
    /// <summary>
           /// Section 3)Field "Resources"
           /// 
           /// (File Formats Specification Version:16)
           /// </summary>
    public sealed class GroupLayerInformation : Resource
    {
        List<short> vals;

        public GroupLayerInformation(ByteReader stream):base(stream)
        {
            // An odd Length leaves its last byte unread here; a Length of 10 yields 5 values.
            var groups = Length / 2;
            vals = new List<short>(groups);
            for (int i = 0; i < groups; i++) {
                vals.Add(stream.ReadInt16BigEndian());
            }
        }

        public override int MeasureLength()
        {
            return Length = vals.Count * 2;
        }

        public override void WriteDataInternal(BinaryStream stream)
        {
            foreach (var item in vals) stream.WriteInt16BigEndian(item);
        }
       
        public override string ToString()
        {
            return "Group layer information";
        }

        public override short Id => 1026;
    }
}

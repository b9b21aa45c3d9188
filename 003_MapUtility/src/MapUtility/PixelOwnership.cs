using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using CoreLib;
using CoreLib.Io;

namespace MapUtility
{
    /// <summary>
    /// Stores the owner of a pixel and if necessary the owner of an neightbouring pixel aswell.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 5)]
    public struct PixelOwnership : IEquatable<PixelOwnership>, IComparable<PixelOwnership>, IStreamable
    {
        /// <summary>
        /// Bytes 0-1 hold the owner id; every pixel stores this, border or not.
        /// </summary>
        [FieldOffset(0)]
        public ushort ownerId;
        
        /// <summary>
        /// First bit (0)     .............. isBorder
        /// Second bit (1)     ............. isTypeOne
        /// </summary>
        [FieldOffset(2)]
        ByteFlag data;
        
        /// <summary>
        /// Offset 3 to overlap the byteflag field with the otherowner
        /// this is intentionally so that non border ownerships are only 3 bytes long
        /// </summary>
        [FieldOffset(3)]
        public ushort otherOwner;

        /// <summary>
        /// Non-border ownership: data is all zero, so IsBorder is false and only 3 bytes are
        /// written.
        /// </summary>
        public PixelOwnership(ushort ownerId)
            : this()
        {
            this.ownerId = ownerId;
        }

        /// <summary>
        /// Always produces a border ownership, so the 5-byte form is written and otherOwner is kept
        /// in equality and ordering.
        /// </summary>
        public PixelOwnership(ushort ownerId, bool isTypeOne, ushort otherOwner)
            : this()
        {
            this.ownerId = ownerId;
            IsTypeOne = isTypeOne;
            this.otherOwner = otherOwner;
            // IsBorder is set after otherOwner, because the high byte of otherOwner overlaps
            // nothing but the low byte shares offset 3 with nothing; data at offset 2 stays
            // separate, so the flag survives.
            IsBorder = true;
        }

        public bool IsBorder
        {
            [DebuggerHidden]
            get { return data[0]; }
            [DebuggerHidden]
            set { data[0] = value; }
        }

        public bool IsTypeOne
        {
            [DebuggerHidden]
            get { return data[1]; }
            [DebuggerHidden]
            set { data[1] = value; }
        }

        #region IEquatable Members

        [DebuggerHidden]
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            try
            {
                return Equals((PixelOwnership)obj);
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }

        [DebuggerHidden]
        public bool Equals(PixelOwnership other)
        {
            // otherOwner and IsTypeOne only count for border ownerships; two non-border values
            // with the same owner are equal whatever else is in memory.
            if(IsBorder && other.IsBorder)
                return otherOwner == other.otherOwner && IsTypeOne == other.IsTypeOne && ownerId == other.ownerId;
            else if(!IsBorder && !other.IsBorder)
                return ownerId == other.ownerId;
            else // other != this
                return false;
        }

        [DebuggerHidden]
        public static bool operator ==(PixelOwnership first, PixelOwnership second)
        {
            return first.Equals(second);
        }

        [DebuggerHidden]
        public static bool operator !=(PixelOwnership first, PixelOwnership second)
        {
            return !first.Equals(second);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Non-border values hash only the owner, as Equals compares only the owner for them.
            if (!IsBorder)
                return ownerId.GetHashCode();
            return ownerId.GetHashCode() ^ data.GetHashCode() ^ otherOwner.GetHashCode();
        }

        #endregion

        #region IComparable<PixelOwnership> Members

        /// <summary>
        /// Sorts by owner first, then non-border before border, then by neighbour id, then type
        /// zero before type one.
        /// </summary>
        public int CompareTo(PixelOwnership other)
        {
            if(ownerId != other.ownerId)
                return ownerId.CompareTo(other.ownerId);

            if(!IsBorder && other.IsBorder)
                return -1;
            if(IsBorder && !other.IsBorder)
                return 1;

            if(otherOwner != other.otherOwner)
                return otherOwner.CompareTo(other.otherOwner);

            if(IsTypeOne && !other.IsTypeOne)
                return 1;
            if(!IsTypeOne && other.IsTypeOne)
                return -1;

            return 0;
        }

        public static bool operator >(PixelOwnership first, PixelOwnership second)
        {
            return first.CompareTo(second) > 0;
        }

        public static bool operator <(PixelOwnership first, PixelOwnership second)
        {
            return first.CompareTo(second) < 0;
        }

        public static bool operator >=(PixelOwnership first, PixelOwnership second)
        {
            return first.CompareTo(second) >= 0;
        }

        public static bool operator <=(PixelOwnership first, PixelOwnership second)
        {
            return first.CompareTo(second) <= 0;
        }

        #endregion

        /// <summary>
        /// Gets ownershipdata in ushort format.
        /// 
        /// Top bit is set to value of IsLast
        /// 
        /// If this is a border ownership
        /// The next two bits are always set to 10
        /// 
        /// the next 7 bits are the position of the ownerId in the AdjacentsTable
        /// the next 6 bits are the position of the neighbour id in the Adjacents table of the primary id
        /// the last bit is set to the value of IsTypeOne
        /// </summary>
        /// <param name="ownerPos">the number of adjacentspositions in the Global table plus 4</param>
        /// <param name="IsLast">Should the ushort be flagged as the last one</param>
        /// <returns>the ushort representation</returns>
        public ushort ToUshortNewWay(int ownerPos, bool IsLast)
        {
            // Non-border code is the raw owner id, so ids must fit in 15 bits; bit 15 marks the
            // last entry.
            if(!IsBorder)
            {
                if(IsLast)
                    return (ushort)(ownerId | (1 << 15));
                return ownerId;
            }
            else
            {
                int pos = ownerPos + 4;
                // Index of the neighbour in the owner's adjacency list; if not found IndexOf gives
                // -1, and the shifted -1 sets every bit from 1 upward.
                int other = Global.AdjacentTable[ownerId].IndexOf(otherOwner);

                // Bits 15..14 = 01, with bit 15 added only when IsLast, so a border code is told
                // apart from an id by bit 14.
                int u = 1 << 14;
                
                if(IsTypeOne)
                    u |= 1;

                // pos must stay below 64 to keep out of bit 14; for example ownerPos 3 gives pos 7
                // and bits 0x0700.
                u |= pos << 8;

                // Neighbour index must stay below 128 to keep out of the pos bits; index 5 gives
                // 0x000A.
                u |= other << 1;

                if(IsLast)
                    u |= 1 << 15;

                return (ushort)u;
            }
        }
        
        public ushort ToUshortOldWay(int ownerPos, bool IsLast)
        {
            if(!IsBorder)
            {
                if(IsLast)
                    return (ushort)(ownerId | 1 << 15);
                return ownerId;
            }
            else
            {
                int pos = ownerPos + 4;
                int other = Global.AdjacentTable[ownerId].IndexOf(otherOwner);

                int u = 0;

                if(IsTypeOne)
                    u |= 1;

                // Old layout puts pos at bit 9, so pos must stay below 64 to keep clear of bit 15.
                u |= pos << 9;

                u |= other << 1;

                // Sets bits 5..8 to 1111, which overlaps the neighbour index field; index values
                // above 15 merge with this marker.
                u |= 15 << 5;

                if(IsLast)
                    u |= 1 << 15;

                return (ushort)u;
            }
        }

        #region IStreamable Members

        [DebuggerHidden]
        public void Write(BinaryStream stream)
        {
            stream.WriteUInt16(ownerId);
            // The flag byte is always written so the reader can tell whether two more bytes
            // follow.
            stream.WriteByte(data);
            if(IsBorder)
                stream.WriteUInt16(otherOwner);
        }

        [DebuggerHidden]
        public static PixelOwnership Read(ByteReader stream)
        {
            PixelOwnership po;
            po = new PixelOwnership();
            po.ownerId = stream.ReadUInt16();
            po.data = stream.ReadByte();

            // Reads the neighbour only when the flag says border, mirroring Write; Length gives
            // the same 3 or 5.
            if(po.IsBorder)
                po.otherOwner = stream.ReadUInt16();
            return po;
        }

        public int Length
        {
            [DebuggerHidden]
            get
            {
                if(IsBorder)
                    return 5;
                return 3;
            }
        }

        #endregion

        public override string ToString()
        {
            if(!IsBorder)
                return "Id: " + ownerId;
            return "Id: " + ownerId + " Type: " + (IsTypeOne ? 1 : 0) + " other: " + otherOwner;
        }
    }
}

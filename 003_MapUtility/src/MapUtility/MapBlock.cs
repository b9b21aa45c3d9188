/*
 * Holds one compressed map block as the level-5 root of a quadtree of Leaf nodes and converts
 * between its byte form and the tree. Decompress reads rawData front to back through a shared
 * Offset in a fixed order: the province entry list, one bit per node for the tree shape, each
 * leaf's owner index, then 6-bit grayscale colors. FinishedToRaw writes the same four sections in
 * the same order. DiscardData drops the tree, and Write emits rawData as it stands.
 */
using System;
using System.Collections.Generic;
using CoreLib;
using CoreLib.Io;
using CoreLib.Graphics;
using System.Collections;
using System.Windows;

namespace MapUtility
{
	public sealed class MapBlock : Leaf, IStreamable
	{
		#region variables
		/// <summary>
		/// Compressed bytes; Decompress reads them and FinishedToRaw replaces them.
		/// </summary>
		private byte[] rawData;
		public Lightmap wholeGrid;
		public List<PixelOwnership> ProvinceIds;
		/// <summary>
		/// Holds the leaves without children, in the order the tree bits were read, which is also
		/// the order owners and colors are stored in.
		/// </summary>
		private List<Leaf> DrawnLeaves;
		private bool decompressed = false;
		#endregion

		#region properties
		public ushort X { get; private set; }
		public ushort Y { get; private set; }

		#endregion

		#region ctor
		public MapBlock(ushort x, ushort y, Lightmap wholeGrid, byte[] rawData)
			: this(x, y, wholeGrid)
		{
			this.rawData = rawData;
		}
		/// <summary>
		/// The root is level 5, and its pixel position is the block grid position times the block
		/// size.
		/// </summary>
		public MapBlock(ushort x, ushort y, Lightmap wholeGrid)
			: base(5, (ushort)(x * Global.BlockWidth), (ushort)(y * Global.BlockHeight))
		{
			this.wholeGrid = wholeGrid;
			X = x;
			Y = y;
		}
		#endregion
		#region edit methods
		#region decompress
		public void Decompress()
		{
			// Repeat calls do nothing until DiscardData clears the flag.
			if (decompressed) return;
			int Offset = 0;

			DrawnLeaves = new List<Leaf>();
			decompressed = true;

			if (Settings.IdsAreNewWay)
				GetProvinceIdsNewWay(ref Offset);
			else
				GetProvinceIdsOldWay(ref Offset);
			GetLeaves(ref Offset);
			GetLeafOwnership(ref Offset);
			GetColors(ref Offset);
		}
		#endregion
		#region provinceIdGetting
		private void GetProvinceIdsNewWay(ref int Offset)
		{
			ProvinceIds = new List<PixelOwnership>();
			// get the province ids
			while (true)
			{
				// Each entry is a little-endian 16-bit value whose top bit marks the last entry.
				ushort p = (ushort)((rawData[Offset]) | (rawData[Offset + 1] << 8));

				ushort provID = (ushort)(p & 0x7FFF); // anything below 32768
				// if this is a new province

				if (provID < 3000)
				{
					ProvinceIds.Add(new PixelOwnership(provID));
				}
				else
				{
					// Example: 3077 (0x0C05) has isVertical set, takes entry 12 - 4 = 8 of this
					// list as its base, and looks up neighbour 2 of that province in the adjacency
					// table.
					bool isVertical = (((provID & 0x1)) != 0);
					int baseProvince = ((provID >> 8) & 0x3F);
					int neighbourIndex = ((provID >> 1) & 0x3F); // 6 high bits

					ushort baseID = ProvinceIds[baseProvince - 4].ownerId;
					ushort newID = Global.AdjacentTable[baseID, neighbourIndex];

					ProvinceIds.Add(new PixelOwnership(baseID, isVertical, newID));
				}
				Offset += 2;
				// break if we are at the end marker
				if ((p >> 15) != 0) break;
			}
		}

		private void GetProvinceIdsOldWay(ref int Offset)
		{
			ProvinceIds = new List<PixelOwnership>();
			// get the province ids
			while (true)
			{
				ushort p = (ushort)((rawData[Offset]) | (rawData[Offset + 1] << 8));

				ushort provID = (ushort)(p & 0x7FFF); // anything below 32768
				// if this is a new province

				if (provID < 1100)
				{
					ProvinceIds.Add(new PixelOwnership(provID));
				}
				else
				{
					bool isVertical = (((provID & 0x1)) != 0);
					// Uses the same layout with a 1100 threshold, a base index in bits 9 to 14,
					// and only four neighbour bits (1 to 4).
					int baseProvince = ((provID >> 9) & 0x3F);
					int neighbourIndex = ((provID >> 1) & 15); // 4 higher bits

					ushort baseID = ProvinceIds[baseProvince - 4].ownerId;
					ushort newID = Global.AdjacentTable[baseID, neighbourIndex];

					ProvinceIds.Add(new PixelOwnership(baseID, isVertical, newID));
				}
				Offset += 2;
				// break if we are at the end marker
				if ((p >> 15) != 0) break;
			}
		}
		#endregion
		#region leaf getting
		private void GetLeaves(ref int Offset)
		{
			int bitPosition = 0;
			// BitArray takes bits from the lowest bit of each byte first.
			byte[] leftOver = new byte[rawData.Length - Offset];
			System.Array.Copy(rawData, Offset, leftOver, 0, rawData.Length - Offset);
			var bits = new BitArray(leftOver);

			// executes our recursive function to find the leaves
			DoLeaf(this, ref bitPosition, bits, ref Offset);
		}

		private void DoLeaf(Leaf leaf, ref int bitIndex, BitArray bits, ref int Offset)
		{
			// Offset steps once per new byte touched, so afterwards it points past the last partly
			// used byte of the tree bits.
			if (bitIndex % 8 == 0)
				++Offset;

			// Each node has one bit, and a set bit means it splits into four. Children of a
			// level-1 node read no bit and are always leaves, which matches AppendNumbers writing
			// nothing below level 1.
			if (bits[bitIndex++]) // this leaf has children
			{
				if (leaf.Level == 1)
				{ // we've hit the bottom, so just make some final leaves
					for (int i = 0; i < 4; i++)
					{
						var c = new Leaf(leaf, i);
						leaf.AddChild(c);
						DrawnLeaves.Add(c);
					}
				}
				else
				{ // there's more to this, keep recursing
					for (int i = 0; i < 4; i++)
					{
						var c = new Leaf(leaf, i);
						leaf.AddChild(c);
						DoLeaf(c, ref bitIndex, bits, ref Offset);
					}
				}
			}
			else DrawnLeaves.Add(leaf); // this is a final leaf
		}
		#endregion
		#region color getting
		private void GetColors(ref int Offset)
		{
			// now, get the 6-bit colors of each leaf
			int count = HasChildren ? DrawnLeaves.Count : 1;
			int pos = 0;

			for (int i = 0; i < count; i++)
			{
				GrayscaleData color;
				// Four colors share three bytes; e.g. color 1 is the top two bits of the first
				// byte plus the low four bits of the second, and Offset moves on only after the
				// fourth color.
				switch (pos)
				{
					case 0:
						color = rawData[Offset] & 0x3F;
						break;
					case 1:
						color = ((rawData[Offset] >> 6) | (rawData[Offset + 1] << 2)) & 0x3F;
						break;
					case 2:
						color = ((rawData[Offset + 1] >> 4) | (rawData[Offset + 2] << 4)) & 0x3F;
						break;
					case 3:
						color = (rawData[Offset + 2] >> 2) & 0x3F;
						Offset += 3;
						break;
					default:
						throw new IndexOutOfRangeException("pos");
				}
				DrawnLeaves[i].GrayscaleColor = color;

				++pos;
				if (pos == 4) pos = 0;
			}
		}
		#endregion
		#region owner getting
		private void GetLeafOwnership(ref int Offset)
		{
			// One province needs no per-leaf data; otherwise each owner index is 1, 2, 4 or 8 bits
			// wide for up to 2, 4, 16 or more entries.
			if (ProvinceIds.Count == 1)
			{
				SetAllOwners(ProvinceIds[0]);
			}
			else if (ProvinceIds.Count == 2)
			{ // get single bits, 1 byte per 8 leaves, stored for each leaf
				GetBitOwnership(1, ref Offset);
			}
			else if (ProvinceIds.Count <= 4)
			{ // get dual bits, 1 byte per 4 leaves
				GetBitOwnership(2, ref Offset);
			}
			else if (ProvinceIds.Count <= 16)
			{ // get 4 bits, 1 byte per 2 leaves
				GetBitOwnership(4, ref Offset);
			}
			else
			{ // 1 byte per leaf
				GetBitOwnership(8, ref Offset);
			}
		}

		private void GetBitOwnership(int width, ref int Offset)
		{
			int pos = 0;
			for (int i = 0; i < DrawnLeaves.Count; i++)
			{
				// Indexes are packed from the lowest bit up, and a partly filled last byte is
				// stepped over at the end.
				DrawnLeaves[i].OwnerId = ProvinceIds[(rawData[Offset] >> pos) & ((1 << width) - 1)];
				pos += width;
				if ((pos) == 8)
				{
					pos = 0;
					Offset++;
				}
			}
			if (pos != 0) Offset++;
		}
		#endregion
		#region clean-up
		/// <summary>
		/// Keeps rawData, so a later Decompress rebuilds the same tree.
		/// </summary>
		public void DiscardData()
		{
			decompressed = false;
			Children = null;
			ProvinceIds = null;
			DrawnLeaves = null;
		}
		#endregion
		#region reserialise
		#region funcs
		public override string ToString()
		{
			return string.Format("X={0}, Y={1}, {2}", X, Y, base.ToString());
		}

		#endregion
		#endregion
		#endregion
		#region Writer
		/// <summary>
		/// Requires a decompressed tree; each section is rebuilt from the tree and ProvinceIds, and
		/// rawData is replaced.
		/// </summary>
		public void FinishedToRaw()
		{
			List<byte> newData = new List<byte>(50);
			if (Settings.IdsAreNewWay)
				WriteProvinceIdsNewWay(newData);
			else
				WriteProvinceIdsOldWay(newData);

			WriteQuadTree(newData);
			WriteOwnership(newData);
			WriteGrayscale(newData);

			rawData = newData.ToArray();
		}

		private void WriteProvinceIdsNewWay(List<byte> newData)
		{
			foreach (var ownership in ProvinceIds)
			{
				// Encodes each entry with the position of the first non-border entry that has the
				// same owner id.
				ushort val = ownership.ToUshortNewWay(ProvinceIds.FindIndex(pixel => pixel.ownerId == ownership.ownerId && !pixel.IsBorder), false);
				newData.Add((byte)(val & 0xFF));
				newData.Add((byte)((val >> 8) & 0xFF));
			}
			// Sets bit 15 of the last entry, the end marker the reader stops at.
			newData[newData.Count - 1] |= 0x80;
		}

		private void WriteProvinceIdsOldWay(List<byte> newData)
		{
			foreach (var ownership in ProvinceIds)
			{
				ushort val = ownership.ToUshortOldWay(ProvinceIds.FindIndex(pixel => pixel.ownerId == ownership.ownerId && !pixel.IsBorder), false);
				newData.Add((byte)(val & 0xFF));
				newData.Add((byte)((val >> 8) & 0xFF));
			}
			newData[newData.Count - 1] |= 0x80;
		}

		private void WriteQuadTree(List<byte> newData)
		{
			var numbers = new List<bool>(10);
			AppendNumbers(numbers);
			var bits = new BitArray(numbers.ToArray());
			int total = (bits.Count + 7) / 8;
			for (int i = 0; i < total; i++)
			{
				byte val = 0;
				// The last byte holds only the remaining bits; e.g. 13 bits give two bytes, the
				// second holding 5.
				int bitsInThisByte = (i == (total - 1) ? (bits.Count % 8 == 0 ? 8 : (bits.Count % 8)) : 8);
				for (int j = 0; j < bitsInThisByte; j++)
				{
					val |= (byte)((bits[i * 8 + j] ? 1 : 0) << j);
				}
				newData.Add(val);
			}
		}

		private void WriteOwnership(List<byte> newData)
		{
			// Mirrors GetLeafOwnership: a single province writes nothing, and 8, 4 or 2 indexes
			// per byte give widths of 1, 2 or 4 bits.
			if (ProvinceIds.Count == 1) return;
			List<int> ownerIdPositions = new List<int>(50);
			AppendOwnerIdInfo(ProvinceIds, ownerIdPositions);
			if (ProvinceIds.Count == 2)
			{
				WriteOwnerIdInfo(newData, ownerIdPositions, 8);
			}
			else if (ProvinceIds.Count <= 4)
			{
				WriteOwnerIdInfo(newData, ownerIdPositions, 4);
			}
			else if (ProvinceIds.Count <= 16)
			{
				WriteOwnerIdInfo(newData, ownerIdPositions, 2);
			}
			else
			{
				foreach (int ownerIdPosition in ownerIdPositions)
					newData.Add((byte)ownerIdPosition);
			}
		}

		private void WriteGrayscale(List<byte> newData)
		{
			var toAdd = new List<byte>(50);
			AppendColorInfo(toAdd);
			while (toAdd.Count % 4 != 0) toAdd.Add(0);

			for (int i = 0; i < toAdd.Count / 4; i++)
			{
				byte one = toAdd[i * 4];
				one |= (byte)((toAdd[i * 4 + 1] & 3) << 6);
				byte two = (byte)(toAdd[i * 4 + 1] >> 2);
				two |= (byte)((toAdd[i * 4 + 2] & (15)) << 4);
				byte three = (byte)(toAdd[i * 4 + 2] >> 4);
				three |= (byte)(toAdd[i * 4 + 3] << 2);

				newData.Add(one);
				newData.Add(two);
				newData.Add(three);
			}
		}

		private static void WriteOwnerIdInfo(List<byte> newData, List<int> ownerIdPositions, int numInByte)
		{
			// Example: 10 indexes at 4 per byte give 3 bytes, the last holding 2 indexes of 2 bits
			// each.
			int total = (ownerIdPositions.Count + numInByte - 1) / numInByte;
			int width = 8 / numInByte;
			int mask = (1 << width) - 1;
			for (int i = 0; i < total; i++)
			{
				byte val = 0;
				int indexesInThisByte = (i == (total - 1) ? (ownerIdPositions.Count % numInByte == 0 ? numInByte : (ownerIdPositions.Count % numInByte)) : numInByte);
				for (int j = 0; j < indexesInThisByte; j++)
				{
					val |= (byte)((ownerIdPositions[i * numInByte + j] & mask) << (j * width));
				}
				newData.Add(val);
			}
		}

		#endregion
		#region IStreamable Members

		public void Write(BinaryStream stream)
		{
			// Writes rawData as it stands, so tree edits appear only after FinishedToRaw.
			stream.WriteBytes(rawData);
		}

		public int StreamLength
		{
			get { return rawData.Length; }
		}

		#endregion
	}
}

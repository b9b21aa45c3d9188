using System.Collections.Generic;

using CoreLib.Io;

namespace CoreLib.Graphics.Photoshop
{
	public sealed class GridAndGuideInfo : Resource
	{
		public int GridCycleHoriz;
		public int GridCycleVert;
		public List<Guide> guides;

		public GridAndGuideInfo(ByteReader stream)
			: base(stream)
		{
			// Skips four bytes before the grid cycles; the writer emits the value 1 in that slot,
			// so the two stay sixteen header bytes long.
			stream.Position += 4;
			GridCycleHoriz = stream.ReadInt32BigEndian();
			GridCycleVert = stream.ReadInt32BigEndian();

			int count = stream.ReadInt32BigEndian();
			// A zero count leaves guides null rather than empty; MeasureLength and
			// WriteDataInternal both treat null as no guides.
			if (count == 0)
				return;
			else
				guides = new List<Guide>();

			for (int i = 0; i < count; i++)
			{
				guides.Add(new Guide(stream.ReadInt32BigEndian(), stream.ReadByte() == 1));
			}
			// Skips the pad byte after an odd-length block (an odd guide count).
			if (Length % 2 == 1) stream.Position += 1;
		}

		/// <summary>
		/// Must match what WriteDataInternal emits, or the resource length goes out of step with
		/// the data.
		/// </summary>
		public override int MeasureLength()
		{
			// Sixteen header bytes plus five per guide (four-byte location, one flag byte); three
			// guides measure 31.
			return Length = 16 + (guides != null ? 5 * guides.Count : 0);
		}

		public override void WriteDataInternal(BinaryStream stream)
		{
			stream.WriteInt32BigEndian(1);
			stream.WriteInt32BigEndian(GridCycleHoriz);
			stream.WriteInt32BigEndian(GridCycleVert);

			if (guides != null)
			{
				stream.WriteInt32BigEndian(guides.Count);
				foreach (Guide guide in guides)
				{
					stream.WriteInt32BigEndian(guide.location);
					stream.WriteBool(guide.DirectionIsHoriz);
				}
			}
			else
				stream.WriteInt32BigEndian(0);
			if (Length % 2 == 1) stream.WriteByte();
		}

		public override short Id
		{
			get { return 0x0408; }
		}

		public override string ToString()
		{
			return "Grid and guide information";
		}
	}

	public struct Guide
	{
		public int location { get; set; }
		public bool DirectionIsHoriz { get; set; }

		public Guide(int location, bool directionIsHoriz)
			: this()
		{
			this.location = location;
			this.DirectionIsHoriz = directionIsHoriz;
		}
	}
}

using System;
using System.Collections.Generic;
using CoreLib.Io;

namespace MapUtility
{
	/// <summary>
	/// Reads a table of which provinces touch each other from a file given by name.
	/// </summary>
	public sealed class AdjacentReader
	{
		#region Variables
		List<AdjacentProvinceInfo> Provinces = new List<AdjacentProvinceInfo>(3000);
		#endregion

		#region ctor
		/// <summary>
		/// Initializes a new instance of the <see cref="AdjacentReader"/> class.
		/// </summary>
		/// <param name="path">Path of the table file (adjacent.tbl).</param>
		public AdjacentReader(string path)
		{
			List<int> startingIndexes = new List<int>(3000);
			// start by getting the appropriate sections
			using (var stream = new ByteReader(path, true))
			{
				// find the different positions
				int last = 0;
				int i;
				// The file opens with ascending start offsets; the first value smaller than the
				// one before ends the list and is stepped back over so it is read again as data.
				while (!(((i = stream.ReadInt32())) < last))
				{
					startingIndexes.Add(i);
					last = i;
				}
				stream.Position -= 4;

				// go through each section
				for (int s = 0; s < startingIndexes.Count - 1; s++)
				{
					// calculate the number of items in this section
					int count = startingIndexes[s + 1] - startingIndexes[s];
					int current = 0;
					// Each section's index becomes the province id; the last offset only bounds
					// the one before, so n offsets give n - 1 provinces.
					Provinces.Add(new AdjacentProvinceInfo(s));

					// iterate over that range
					while (current < count)
					{
						// get the value of the item
						ushort id = (ushort)stream.ReadInt32();

						// skip over the adjacent coordinates
						stream.Position += 8;

						// increase the current amount of adjacent AdjacentProvinceInfo
						++current;
						// add this item to the section
						Provinces[s].AddConnection(id);
					}
					Provinces[s].Sort();
				}
			}
		}
		#endregion

		#region get
		/// <summary>
		/// Gets the adjacency info of the province with the specified provID.
		/// </summary>
		/// <param name="provID">Prov I.</param>
		public AdjacentProvinceInfo this[ushort provID]
		{
			// Linear search; returns null for an unknown id, which the two-index getter then
			// dereferences.
			get { return Provinces.Find(item => item.Id == provID); }
		}
		public ushort this[ushort provID, int index]
		{
			get { return this[provID][index]; }
		}
		#endregion
		public int NumProvinces { get { return Provinces.Count; } }
	}
}

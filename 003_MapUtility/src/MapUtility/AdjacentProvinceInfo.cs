using System;
using System.Collections.Generic;
using System.Linq;

namespace MapUtility
{
	/// <summary>
	/// The sorted, duplicate-free set of provinces bordering one province.
	/// </summary>
	public sealed class AdjacentProvinceInfo : IEnumerable<ushort>
	{
		#region Variables
		/// <summary>
		/// Gets the ID of the province that uses these values
		/// </summary>
		/// <value>The identifier.</value>
		public int Id { get; private set; }

		/// <summary>
		/// Holds the IDs of all connecting provinces
		/// </summary>
		List<ushort> ConnectedProvinces = new List<ushort>();
		#endregion

		#region ctor
		/// <summary>
		/// Initializes a new instance of the <see cref="AdjacentProvinceInfo"/> class.
		/// </summary>
		/// <param name="id">Who this instance owns.</param>
		public AdjacentProvinceInfo(int id) { Id = id; }
		#endregion

		#region functions

		/// <summary>
		/// Add the specified value of a connected province
		/// </summary>
		/// <param name="connectedProvince">Connected province.</param>
		public void AddConnection(ushort connectedProvince)
		{
			// Ignores repeats, so each neighbour is held once.
			if (!ConnectedProvinces.Contains(connectedProvince))
				ConnectedProvinces.Add(connectedProvince);
		}

		/// <summary>
		/// Sorts the connected provinces values.
		/// </summary>
		public void Sort()
		{
			// Subtraction cannot overflow here, since ushort values are widened to int.
			ConnectedProvinces.Sort((x, y) => x - y);
		}

		/// <summary>
		/// Gets the index of the specified province
		/// </summary>
		/// <returns>The index of the province, or -1 if no such province is adjacent to this one</returns>
		/// <param name="province">Province.</param>
		public int IndexOf(ushort province)
		{
			return ConnectedProvinces.IndexOf(province);
		}
		#endregion

		#region get
		/// <summary>
		/// Gets the id of the province at the specified index
		/// </summary>
		/// <returns>The province ID</returns>
		/// <param name="index">Index.</param>
		public ushort this[int index]
		{
			get { return ConnectedProvinces[index]; }
		}

		/// <summary>
		/// Gets the number of countries that connect to this one
		/// </summary>
		/// <value>The number of local connections.</value>
		public int NumConnections { get { return ConnectedProvinces.Count; } }
		#endregion

		#region Implementations
		// an IEnumerable wrapper so people can call our provinces
		#region IEnumerable<ushort> Members

		public IEnumerator<ushort> GetEnumerator()
		{
			return ConnectedProvinces.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ConnectedProvinces.GetEnumerator();
		}

		#endregion
		#endregion
	}
}

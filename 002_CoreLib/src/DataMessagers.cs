using System;

namespace CoreLib
{
	public interface IDataSetter
	{
		int NumColumns { get; }
		DataType[] DataTypes { get; }

		/// <summary>
		/// pos is a column index, presumably below NumColumns.
		/// </summary>
		void SetValue(int pos, object val);
		void SetValue(int pos, int value);
		void SetValue(int pos, float value);
		void SetValue(int pos, string value);
		InformationDemands Demands { get; }
		void SendDemands(string data, InformationDemands description);
		bool SkipHeader { get; }
	}
	/// <summary>
	/// Represents information demanded by the client from a data receiving object.
	/// </summary>
	[Flags]
	public enum InformationDemands
	{
		/// <summary>
		/// Flags; a client may ask for both lines at once.
		/// </summary>
		None = 0,
		FirstLine = 1,
		SecondLine = 2
	}
}

/*
 * Tags each column's value type, or Skip to pass over a column.
 */
namespace CoreLib
{
	public enum DataType
	{
		String,
		Int,
		Float,
		Skip
	}
}

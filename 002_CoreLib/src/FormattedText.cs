/*
 * FormattedText is a class with no fields, properties or methods.
 */
namespace CoreLib
{
	public class FormattedText
	{
		
	}
}

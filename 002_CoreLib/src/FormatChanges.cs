/*
 * Holds one public method, GetFormatting, whose body does nothing.
 */
namespace CoreLib
{
    public class FormatChanges
    {
        public void GetFormatting()
        { }
    }
}

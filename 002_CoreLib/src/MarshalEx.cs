/*
 * Returns the size that an IDefinedSize value reports through its DataSize property.
 */
namespace CoreLib
{
    public static class MarshalEx
    {
        public static int SizeOf(IDefinedSize value)
        {
            return value.DataSize;
        }
    }
}

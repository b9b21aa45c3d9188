namespace CoreLib
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// One byte to one char, Latin-1 style.
        /// </summary>
        public static char ToChar(this byte b)
        {
            return (char)b;
        }

        /// <summary>
        /// Keeps the low byte, so chars above 255 lose their high byte.
        /// </summary>
        public static byte ToByte(this char c)
        {
            return (byte)c;
        }

        /// <summary>
        /// Sets count bytes from start on to value.
        /// </summary>
        public static void SetValues(this byte[] array, byte value, int start, int count)
        {
            for (int i = start; i < start + count; i++)
                array[i] = value;
        }
    }
}

namespace CoreLib
{
    public static class Sounds
    {
        /// <summary>
        /// Windows-only P/Invoke into kernel32; the native argument order is frequency first, then
        /// duration.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "Beep")]
        private static extern int InternalBeep(int dwFreq, int dwDuration);

        /// <summary>
        /// Plays a tone through the system speaker.
        /// </summary>
        public static void Beep()
        {
            // Defaults to a 250 ms tone at 500 Hz.
            Beep(250);
        }
        /// <summary>
        /// Plays a tone through the system speaker.
        /// </summary>
        /// <param name="lengthInMilliseconds">The length of the beep, in milliseconds.</param>
        public static void Beep(int lengthInMilliseconds)
        {
            Beep(lengthInMilliseconds, 500);
        }
        /// <summary>
        /// Plays a tone through the system speaker.
        /// </summary>
        /// <param name="lengthInMilliseconds">The length of the beep, in milliseconds.</param>
        /// <param name="frequency">The frequency of the beep, in hertz.</param>
        public static void Beep(int lengthInMilliseconds, int frequency)
        {
            // Arguments are swapped here because the native call takes frequency before duration.
            InternalBeep(frequency, lengthInMilliseconds);
        }
    }
}

using System.Reflection;

namespace CoreLib
{
    public static class AssemblyEx
    {
        /// <summary>
        /// The version of the program that is running.
        /// </summary>
        public static string GetVersion()
        {
            return Assembly.GetEntryAssembly().GetName().Version.ToString();
        }
    }
}

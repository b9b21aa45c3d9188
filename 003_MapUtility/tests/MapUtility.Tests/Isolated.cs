using System;

namespace MapUtility.Tests
{
    /// <summary>
    /// MapUtility reads settings.txt, ids.csv and colorscales.csv once per AppDomain (static
    /// constructors), from the working directory as the program does. So each map runs in a fresh
    /// AppDomain started in its folder. The job must capture nothing (it crosses the domain).
    /// </summary>
    public sealed class Isolated : MarshalByRefObject
    {
        public static void Run(string dir, Action job)
        {
            Environment.CurrentDirectory = dir;
            var domain = AppDomain.CreateDomain(dir, null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var runner = (Isolated)domain.CreateInstanceAndUnwrap(typeof(Isolated).Assembly.FullName, typeof(Isolated).FullName);
                runner.Invoke(job);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public void Invoke(Action job)
        {
            try
            {
                job();
            }
            catch (Exception e)
            {
                // Assertion exceptions don't cross domains; their text does.
                throw new Exception(e.ToString());
            }
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Mod.Tests
{
    /// <summary>
    /// Each test as a game of its own: the test runs again in a process of its own, so the plugin starts
    /// there as it starts in a game, with nothing left from another test (the mod keeps its state in
    /// statics, as plugins do). The process is this assembly run by dotnet, with StartupHook running
    /// the one test, named in an environment variable, before the test SDK's empty Main.
    /// </summary>
    public static class OwnProcess
    {
        internal const string Variable = "MAPMAKER_TEST";

        /// <summary>
        /// Outside the test's own process, runs the calling test there and returns true (the caller then
        /// returns); inside it, returns false and the test goes on.
        /// </summary>
        public static bool Run(object test, [CallerMemberName] string method = null)
        {
            if (Environment.GetEnvironmentVariable(Variable) != null) return false;
            var dll = Path.Combine(LoadedPlugin.Folder, "Mod.Tests.dll");
            var host = Environment.ProcessPath is { } p && Path.GetFileNameWithoutExtension(p) == "dotnet" ? p : "dotnet";
            var start = new ProcessStartInfo(host) { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = LoadedPlugin.Folder };
            start.ArgumentList.Add("exec");
            start.ArgumentList.Add(dll);
            start.Environment["DOTNET_STARTUP_HOOKS"] = dll;
            start.Environment[Variable] = test.GetType().FullName + " " + method;
            using var run = System.Diagnostics.Process.Start(start);
            var output = run.StandardOutput.ReadToEndAsync();
            var error = run.StandardError.ReadToEnd();
            run.WaitForExit();
            if (run.ExitCode != 0)
                throw new Xunit.Sdk.XunitException(error + "\n--- the game's output, last lines:\n" + string.Join("\n", output.Result.Split('\n').TakeLast(40)));
            return true;
        }
    }
}

/// <summary>Runs the test named in OwnProcess.Variable when this assembly is started as a process (see OwnProcess).</summary>
internal static class StartupHook
{
    public static void Initialize()
    {
        var test = Environment.GetEnvironmentVariable(Mod.Tests.OwnProcess.Variable)?.Split(' ');
        if (test == null) return;
        try
        {
            var type = typeof(StartupHook).Assembly.GetType(test[0], true);
            type.GetMethod(test[1]).Invoke(Activator.CreateInstance(type), null);
            Environment.Exit(0);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e is TargetInvocationException t ? t.InnerException : e);
            Environment.Exit(1);
        }
    }
}

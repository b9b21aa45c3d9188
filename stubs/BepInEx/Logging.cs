// Plain stand-in for BepInEx's logging, written for this project with only the members the Map
// Maker mod calls. Not BepInEx itself. Each line goes to the console as "[Level:Source] text"
// and to the LogEvent listeners.
using System;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { Error = 2, Warning = 4, Info = 16 }

    public class LogEventArgs : EventArgs
    {
        public LogEventArgs(object data, LogLevel level, ManualLogSource source) { Data = data; Level = level; Source = source; }
        public object Data { get; }
        public LogLevel Level { get; }
        public ManualLogSource Source { get; }
        public override string ToString() => $"[{Level,-7}:{Source?.SourceName,10}] {Data}";
    }

    public static class Logger
    {
        /// <summary>Every line of every source.</summary>
        public static event EventHandler<LogEventArgs> LogEvent;
        /// <summary>Whether lines are also written to the console.</summary>
        public static bool ToConsole { get; set; } = true;

        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);

        internal static void Write(ManualLogSource source, LogLevel level, object data)
        {
            var e = new LogEventArgs(data, level, source);
            if (ToConsole) Console.WriteLine(e.ToString());
            LogEvent?.Invoke(source, e);
        }
    }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }

        public void Log(LogLevel level, object data) => Logger.Write(this, level, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }
}

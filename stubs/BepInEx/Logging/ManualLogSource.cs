// Stand-in for the BepInEx loader: a named log source that writes to the console.
using System;

namespace BepInEx.Logging
{
    /// <summary>
    /// Writes each message as one console line, the way the loader's console
    /// shows it: <c>[Info   :Source name] text</c>.
    /// </summary>
    public class ManualLogSource
    {
        private static readonly object ConsoleLock = new object();

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Write("Info", data);

        public void LogWarning(object data) => Write("Warning", data);

        public void LogError(object data) => Write("Error", data);

        public void LogDebug(object data) => Write("Debug", data);

        public void LogMessage(object data) => Write("Message", data);

        private void Write(string level, object data)
        {
            string line = $"[{level,-7}:{SourceName}] {data}";
            lock (ConsoleLock)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }
    }
}

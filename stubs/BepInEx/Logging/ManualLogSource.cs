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
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogInfo(object data) => Write("Info", data);

        public void LogWarning(object data) => Write("Warning", data);

        public void LogError(object data) => Write("Error", data);

        public void LogDebug(object data) => Write("Debug", data);

        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{_sourceName}] {data}");
    }
}

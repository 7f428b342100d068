// Stand-in for the BepInEx loader: a plug-in's plain text settings file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    /// <summary>
    /// Settings stored in a plain text file of <c>[Section]</c> headers and
    /// <c>Key = value</c> lines. The file is read when this is created and
    /// written whenever an entry is bound or an entry's value changes.
    /// </summary>
    public class ConfigFile
    {
        private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        private readonly object _lock = new object();
        private readonly BepInPlugin _ownerMetadata;
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        // Values read from the file whose entries are not bound (yet); they are
        // written back as they were so that saving does not lose them.
        private readonly Dictionary<ConfigDefinition, string> _unboundValues = new Dictionary<ConfigDefinition, string>();

        public ConfigFile(string configPath, bool saveOnInit)
            : this(configPath, saveOnInit, null)
        {
        }

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            if (configPath == null)
            {
                throw new ArgumentNullException(nameof(configPath));
            }

            ConfigFilePath = Path.GetFullPath(configPath);
            _ownerMetadata = ownerMetadata;

            if (File.Exists(ConfigFilePath))
            {
                Load();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>
        /// Returns the setting <paramref name="section"/>.<paramref name="key"/>,
        /// taking its value from the file when the file has one, and saves the file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(ConfigDefinition definition, T defaultValue, ConfigDescription description = null)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }
            if (!ConfigValueText.IsSupported(typeof(T)))
            {
                throw new ArgumentException($"Config values of type {typeof(T).Name} are not supported (use bool, int, float, double or string).", nameof(T));
            }

            lock (_lock)
            {
                if (_entries.TryGetValue(definition, out ConfigEntryBase existing))
                {
                    if (existing is ConfigEntry<T> typed)
                    {
                        return typed;
                    }

                    throw new ArgumentException($"Config setting {definition} is already bound with type {existing.SettingType.Name}, not {typeof(T).Name}.", nameof(T));
                }

                var entry = new ConfigEntry<T>(this, definition, defaultValue, description);
                if (_unboundValues.TryGetValue(definition, out string text))
                {
                    _unboundValues.Remove(definition);
                    try
                    {
                        entry.LoadSerializedValue(text);
                    }
                    catch (Exception e) when (e is FormatException || e is OverflowException)
                    {
                        Log.LogWarning($"Config setting {definition} in {ConfigFilePath} has the value \"{text}\", which is not a valid {typeof(T).Name}; using the default value.");
                    }
                }

                _entries.Add(definition, entry);
                Save();
                return entry;
            }
        }

        /// <summary>Writes every setting to the file, creating its directory when missing.</summary>
        public void Save()
        {
            lock (_lock)
            {
                string directory = Path.GetDirectoryName(ConfigFilePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.WriteAllText(ConfigFilePath, Render(), new UTF8Encoding(false));
            }
        }

        private void Load()
        {
            string section = null;
            int lineNumber = 0;
            foreach (string rawLine in File.ReadAllLines(ConfigFilePath))
            {
                lineNumber++;
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                int split = line.IndexOf('=');
                if (section == null || split <= 0)
                {
                    Log.LogWarning($"Ignoring line {lineNumber} of {ConfigFilePath}: \"{line}\"");
                    continue;
                }

                try
                {
                    var definition = new ConfigDefinition(section, line.Substring(0, split));
                    _unboundValues[definition] = line.Substring(split + 1).Trim();
                }
                catch (ArgumentException)
                {
                    Log.LogWarning($"Ignoring line {lineNumber} of {ConfigFilePath}: \"{line}\"");
                }
            }
        }

        private string Render()
        {
            var text = new StringBuilder();
            if (_ownerMetadata != null)
            {
                text.AppendLine($"## Settings file was created by plugin {_ownerMetadata.Name} v{_ownerMetadata.Version}");
                text.AppendLine($"## Plugin GUID: {_ownerMetadata.GUID}");
                text.AppendLine();
            }

            IEnumerable<string> sections = _entries.Keys
                .Concat(_unboundValues.Keys)
                .Select(d => d.Section)
                .Distinct()
                .OrderBy(s => s, StringComparer.Ordinal);

            foreach (string section in sections)
            {
                text.AppendLine($"[{section}]");
                text.AppendLine();

                foreach (ConfigEntryBase entry in _entries.Values
                    .Where(e => e.Definition.Section == section)
                    .OrderBy(e => e.Definition.Key, StringComparer.Ordinal))
                {
                    string description = entry.Description.Description;
                    if (description.Length > 0)
                    {
                        foreach (string descriptionLine in description.Replace("\r\n", "\n").Split('\n'))
                        {
                            text.AppendLine("## " + descriptionLine);
                        }
                    }

                    text.AppendLine($"# Setting type: {entry.SettingType.Name}");
                    text.AppendLine($"# Default value: {entry.SerializedDefaultValue}");
                    text.AppendLine($"{entry.Definition.Key} = {entry.GetSerializedValue()}");
                    text.AppendLine();
                }

                foreach (KeyValuePair<ConfigDefinition, string> unbound in _unboundValues
                    .Where(p => p.Key.Section == section)
                    .OrderBy(p => p.Key.Key, StringComparer.Ordinal))
                {
                    text.AppendLine($"{unbound.Key.Key} = {unbound.Value}");
                    text.AppendLine();
                }
            }

            return text.ToString();
        }
    }
}

// Stand-in for the BepInEx loader: the section and key that name a setting.
using System;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key)
        {
            Section = CheckName(section, nameof(section));
            Key = CheckName(key, nameof(key));
        }

        public string Section { get; }

        public string Key { get; }

        public bool Equals(ConfigDefinition other)
        {
            return other != null
                && string.Equals(Section, other.Section, StringComparison.Ordinal)
                && string.Equals(Key, other.Key, StringComparison.Ordinal);
        }

        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);

        public override int GetHashCode()
        {
            unchecked
            {
                return (Section.GetHashCode() * 397) ^ Key.GetHashCode();
            }
        }

        public override string ToString() => Section + "." + Key;

        // A name must survive a round trip through the file: it may not hold
        // the characters that mark sections, comments or the key/value split.
        private static string CheckName(string name, string parameter)
        {
            if (name == null)
            {
                throw new ArgumentNullException(parameter);
            }

            string trimmed = name.Trim();
            if (trimmed.Length == 0 || trimmed.IndexOfAny(new[] { '=', '\n', '\r', '[', ']', '#' }) >= 0)
            {
                throw new ArgumentException($"'{name}' cannot be used as a config section or key.", parameter);
            }

            return trimmed;
        }
    }
}

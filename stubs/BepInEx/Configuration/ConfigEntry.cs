// Stand-in for the BepInEx loader: one bound setting of a config file.
using System;
using System.Collections.Generic;

namespace BepInEx.Configuration
{
    /// <summary>What every setting has, whatever its value type.</summary>
    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            Description = description ?? ConfigDescription.Empty;
        }

        public ConfigFile ConfigFile { get; }

        public ConfigDefinition Definition { get; }

        public ConfigDescription Description { get; }

        public Type SettingType { get; }

        public abstract object DefaultValue { get; }

        public abstract object BoxedValue { get; }

        /// <summary>The value as the file holds it.</summary>
        public string GetSerializedValue() => ConfigValueText.Write(BoxedValue, SettingType);

        internal string SerializedDefaultValue => ConfigValueText.Write(DefaultValue, SettingType);

        /// <summary>Takes a value read from the file, without saving.</summary>
        internal abstract void LoadSerializedValue(string text);
    }

    /// <summary>A setting with a value of type <typeparamref name="T"/>.</summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly T _defaultValue;
        private T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), description)
        {
            _defaultValue = defaultValue;
            _value = defaultValue;
        }

        public override object DefaultValue => _defaultValue;

        public override object BoxedValue => _value;

        /// <summary>The current value; changing it saves the config file.</summary>
        public T Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }

                _value = value;
                ConfigFile.Save();
            }
        }

        internal override void LoadSerializedValue(string text)
        {
            _value = (T)ConfigValueText.Read(text, typeof(T));
        }
    }
}

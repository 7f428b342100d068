// Stand-in for the BepInEx loader: one bound setting of a config file.
namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T>
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, T value)
        {
            _file = file;
            _value = value;
        }

        /// <summary>The current value; setting it saves the config file.</summary>
        public T Value
        {
            get => _value;
            set
            {
                _value = value;
                _file.Save();
            }
        }
    }
}

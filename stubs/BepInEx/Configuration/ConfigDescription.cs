// Stand-in for the BepInEx loader: the text describing a setting.
namespace BepInEx.Configuration
{
    public sealed class ConfigDescription
    {
        public static readonly ConfigDescription Empty = new ConfigDescription(string.Empty);

        public ConfigDescription(string description)
        {
            Description = description ?? string.Empty;
        }

        public string Description { get; }
    }
}

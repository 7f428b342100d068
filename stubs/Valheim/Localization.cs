// Stand-in for the game's Localization ($key words, English only).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

public class Localization
{
    private static Localization m_instance;

    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public static Localization instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new Localization();
                m_instance.SetupLanguage("English");
            }
            return m_instance;
        }
    }

    /// <summary>
    /// Ignores the language and loads just three words.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupLanguage(string language)
    {
        AddWord("piece_container_open", "Open");
        AddWord("piece_container_empty", "Empty");
        AddWord("piece_container_items", "items");
    }

    private void AddWord(string key, string value)
    {
        m_translations[key] = value;
    }

    // Replaces each $key that has a word; leaves everything else as it is.
    public string Localize(string text)
    {
        // Unknown keys stay as $key here; the game shows them in brackets.
        return Regex.Replace(text, @"\$([A-Za-z0-9_]+)", match =>
            m_translations.TryGetValue(match.Groups[1].Value, out string word) ? word : match.Value);
    }
}

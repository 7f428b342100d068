// Stand-in for the game's Localization ($key words, English only).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

public class Localization
{
    private static readonly Regex s_token = new Regex(@"\$([A-Za-z0-9_]+)");
    private static Localization m_instance;

    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();
    private string m_language = "English";

    public static Localization instance
    {
        get
        {
            if (m_instance == null)
            {
                Initialize();
            }
            return m_instance;
        }
    }

    public static void Initialize()
    {
        if (m_instance == null)
        {
            m_instance = new Localization();
            m_instance.SetupLanguage("English");
        }
    }

    public string GetSelectedLanguage()
    {
        return m_language;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool SetupLanguage(string language)
    {
        m_language = language;
        m_translations.Clear();
        AddWord("piece_chest", "Chest");
        AddWord("piece_chest_wood", "Chest");
        AddWord("piece_container_open", "Open");
        AddWord("piece_container_empty", "Empty");
        AddWord("piece_container_items", "items");
        AddWord("inventory_takeall", "Take all");
        AddWord("inventory_stackall", "Stack all");
        AddWord("item_wood", "Wood");
        AddWord("item_stone", "Stone");
        return true;
    }

    private void AddWord(string key, string value)
    {
        m_translations[key] = value;
    }

    // Replaces each $key that has a word; leaves everything else as it is.
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text ?? string.Empty;
        }
        return s_token.Replace(text, match =>
            m_translations.TryGetValue(match.Groups[1].Value, out string word) ? word : match.Value);
    }
}

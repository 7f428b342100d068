/*
 * Turns user-entered names into display strings by trimming them, removing angle brackets and
 * capping them at MaxLength characters. Returns null when nothing usable remains.
 */
using System.Text;

namespace SmartContainerRouting.Core.Text;

public static class DisplayNameSanitizer
{
    public const int MaxLength = 32;

    public static string? Sanitize(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // Trimming happens before brackets are removed, so "  <a> " becomes "a", but " < a"
        // becomes " a" and keeps its inner space.
        var stripped = StripMarkupCharacters(value!.Trim());
        // Input made only of brackets, such as "<>", ends up empty here.
        if (stripped.Length == 0)
        {
            return null;
        }

        return stripped.Length <= MaxLength ? stripped : stripped.Substring(0, MaxLength);
    }

    private static string StripMarkupCharacters(string value)
    {
        var builder = new StringBuilder(value.Length);
        foreach (var character in value)
        {
            if (character is '<' or '>')
            {
                continue;
            }

            builder.Append(character);
        }

        return builder.ToString();
    }
}

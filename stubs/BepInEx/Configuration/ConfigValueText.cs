// Stand-in for the BepInEx loader: turns setting values into the text the
// config file holds, and back, with the invariant culture.
using System;
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration
{
    internal static class ConfigValueText
    {
        public static bool IsSupported(Type type)
        {
            return type == typeof(bool)
                || type == typeof(int)
                || type == typeof(float)
                || type == typeof(double)
                || type == typeof(string);
        }

        public static string Write(object value, Type type)
        {
            if (type == typeof(bool))
            {
                return (bool)value ? "true" : "false";
            }
            if (type == typeof(int))
            {
                return ((int)value).ToString(CultureInfo.InvariantCulture);
            }
            if (type == typeof(float))
            {
                return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            }
            if (type == typeof(double))
            {
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }
            if (type == typeof(string))
            {
                return Escape((string)value ?? string.Empty);
            }

            throw new NotSupportedException($"Config values of type {type} are not supported.");
        }

        /// <summary>Parses <paramref name="text"/>; throws FormatException when it is not a valid value.</summary>
        public static object Read(string text, Type type)
        {
            text = text.Trim();
            if (type == typeof(bool))
            {
                return bool.Parse(text);
            }
            if (type == typeof(int))
            {
                return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
            }
            if (type == typeof(float))
            {
                return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (type == typeof(double))
            {
                return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (type == typeof(string))
            {
                return Unescape(text);
            }

            throw new NotSupportedException($"Config values of type {type} are not supported.");
        }

        // A value sits on a single line, so line breaks (and the backslash
        // that marks them) are written as escapes.
        private static string Escape(string value)
        {
            return value
                .Replace("\\", "\\\\")
                .Replace("\n", "\\n")
                .Replace("\r", "\\r")
                .Replace("\t", "\\t");
        }

        private static string Unescape(string text)
        {
            var builder = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c != '\\' || i + 1 == text.Length)
                {
                    builder.Append(c);
                    continue;
                }

                char next = text[++i];
                switch (next)
                {
                    case 'n':
                        builder.Append('\n');
                        break;
                    case 'r':
                        builder.Append('\r');
                        break;
                    case 't':
                        builder.Append('\t');
                        break;
                    case '\\':
                        builder.Append('\\');
                        break;
                    default:
                        builder.Append('\\').Append(next);
                        break;
                }
            }

            return builder.ToString();
        }
    }
}

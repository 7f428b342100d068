/*
 * Joins text fields into one line and splits them again. Fields are separated by tabs, and a
 * percent sign, tab, carriage return or line feed inside a field is written as %25, %09, %0D or
 * %0A, so any name or item type survives the round trip.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SmartContainerRouting.Core.Model
{
    internal static class FieldText
    {
        public static string Join(IEnumerable<string> fields) => string.Join("\t", fields.Select(Escape));

        /// <summary>The fields of one line, or null when an escape is malformed.</summary>
        public static string[]? Split(string line)
        {
            var fields = line.Split('\t');
            for (var i = 0; i < fields.Length; i++)
            {
                var field = Unescape(fields[i]);
                if (field is null)
                {
                    return null;
                }

                fields[i] = field;
            }

            return fields;
        }

        private static string Escape(string field)
        {
            var builder = new StringBuilder(field.Length);
            foreach (var character in field)
            {
                switch (character)
                {
                    case '%': builder.Append("%25"); break;
                    case '\t': builder.Append("%09"); break;
                    case '\r': builder.Append("%0D"); break;
                    case '\n': builder.Append("%0A"); break;
                    default: builder.Append(character); break;
                }
            }

            return builder.ToString();
        }

        private static string? Unescape(string field)
        {
            var builder = new StringBuilder(field.Length);
            for (var i = 0; i < field.Length; i++)
            {
                if (field[i] != '%')
                {
                    builder.Append(field[i]);
                    continue;
                }

                var code = i + 2 < field.Length ? field.Substring(i + 1, 2) : string.Empty;
                switch (code)
                {
                    case "25": builder.Append('%'); break;
                    case "09": builder.Append('\t'); break;
                    case "0D": builder.Append('\r'); break;
                    case "0A": builder.Append('\n'); break;
                    default: return null;
                }

                i += 2;
            }

            return builder.ToString();
        }
    }
}

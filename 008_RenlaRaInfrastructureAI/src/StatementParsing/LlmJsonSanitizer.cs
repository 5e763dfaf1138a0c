using System.Text;

namespace RenlaRa.Infrastructure.AI.StatementParsing;

/// <summary>
/// Turns the almost-JSON language models write into JSON System.Text.Json reads: markdown code
/// fences, // and /* */ comments and trailing commas are removed, typographic quotes outside
/// strings become plain ones, and bare NaN / undefined values become null. Text inside strings is
/// left alone.
/// </summary>
internal static class LlmJsonSanitizer
{
    public static string Sanitize(string text)
    {
        var source = text.Trim()
            .Replace("```json", string.Empty, StringComparison.OrdinalIgnoreCase)
            .Replace("```", string.Empty);
        var output = new StringBuilder(source.Length);
        var inString = false;
        var curlyString = false;

        for (var i = 0; i < source.Length; i++)
        {
            var c = source[i];

            if (inString)
            {
                if (curlyString && c is '\u201C' or '\u201D')
                {
                    output.Append('"');
                    inString = false;
                    continue;
                }
                output.Append(c);
                if (c == '\\' && i + 1 < source.Length)
                    output.Append(source[++i]);
                else if (c == '"')
                    inString = false;
                continue;
            }

            switch (c)
            {
                case '"' or '\u201C' or '\u201D':
                    output.Append('"');
                    inString = true;
                    curlyString = c != '"';
                    break;
                case '/' when i + 1 < source.Length && source[i + 1] == '/':
                    while (i < source.Length && source[i] != '\n')
                        i++;
                    break;
                case '/' when i + 1 < source.Length && source[i + 1] == '*':
                    var end = source.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? source.Length : end + 1;
                    break;
                case ',' when NextSignificant(source, i + 1) is '}' or ']':
                    break;
                default:
                    if (StartsWithWord(source, i, "NaN"))
                    {
                        output.Append("null");
                        i += 2;
                    }
                    else if (StartsWithWord(source, i, "undefined"))
                    {
                        output.Append("null");
                        i += 8;
                    }
                    else
                    {
                        output.Append(c);
                    }
                    break;
            }
        }

        return output.ToString();
    }

    private static char NextSignificant(string s, int from)
    {
        for (var i = from; i < s.Length; i++)
        {
            if (!char.IsWhiteSpace(s[i]))
                return s[i];
        }
        return '\0';
    }

    private static bool StartsWithWord(string s, int at, string word)
        => string.CompareOrdinal(s, at, word, 0, word.Length) == 0
           && (at == 0 || !char.IsLetterOrDigit(s[at - 1]))
           && (at + word.Length >= s.Length || !char.IsLetterOrDigit(s[at + word.Length]));
}

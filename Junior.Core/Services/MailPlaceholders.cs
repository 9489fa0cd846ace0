/*
 * Names the {{Token}} placeholders used in mail templates, detects HTML templates, and substitutes
 * token values, optionally HTML-escaped.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace Junior.Core.Services;

public static partial class MailPlaceholders
{
    public const string Nev = "Nev";
    public const string Vizsgazo = "Vizsgazo";
    public const string Kepviselo = "Kepviselo";
    public const string Nyelv = "Nyelv";
    public const string VizsgaDatum = "VizsgaDatum";
    public const string Helyszin = "Helyszin";
    public const string HelyszinCim = "HelyszinCim";
    public const string Letszam = "Letszam";
    public const string VizsgaKezdes = "VizsgaKezdes";
    public const string VizsgaVege = "VizsgaVege";
    public const string Azonosito = "Azonosito";
    public const string Osszeg = "Osszeg";

    /// <summary>
    /// Only the first non-whitespace character is checked, so any template beginning with "&lt;"
    /// counts as HTML.
    /// </summary>
    public static bool LooksHtml(string? template) =>
        template != null && template.TrimStart().StartsWith('<');

    /// <summary>
    /// Allows spaces inside the braces and letters, digits or underscores in the name, so "{{ nev
    /// }}" is a match.
    /// </summary>
    [GeneratedRegex(@"\{\{\s*([\p{L}\p{N}_]+)\s*\}\}")]
    private static partial Regex TokenRegex();

    /// <summary>
    /// Null or empty text is returned as it is. Each token is looked up by a case-insensitive
    /// linear scan of the keys, and the first matching key in enumeration order wins. An unmatched
    /// token is left verbatim, and a null value becomes empty. With htmlEncode, "Hi {{ nev }}" and
    /// Nev = "A &amp; B" gives "Hi A &amp;amp; B", while the template itself is never escaped.
    /// </summary>
    public static string Apply(string? text, IReadOnlyDictionary<string, string?> values, bool htmlEncode = false)
    {
        if (string.IsNullOrEmpty(text)) return text!;
        return TokenRegex().Replace(text, m =>
        {
            var token = m.Groups[1].Value;
            foreach (var (key, value) in values)
            {
                if (!string.Equals(key, token, StringComparison.OrdinalIgnoreCase))
                    continue;
                return htmlEncode ? HtmlEscape(value) : value ?? "";
            }

            return m.Value;
        });
    }

    private static string HtmlEscape(string? value)
    {
        if (string.IsNullOrEmpty(value)) return "";
        // When there is nothing to escape, the input string is returned without building a new
        // one.
        if (value.AsSpan().IndexOfAny("<>&\"'") < 0)
            return value;

        // The 16 extra characters leave room for a few entities before the builder has to grow.
        var sb = new StringBuilder(value.Length + 16);
        foreach (var c in value)
        {
            switch (c)
            {
                case '&': sb.Append("&amp;"); break;
                case '<': sb.Append("&lt;"); break;
                case '>': sb.Append("&gt;"); break;
                case '"': sb.Append("&quot;"); break;
                case '\'': sb.Append("&#39;"); break;
                default: sb.Append(c); break;
            }
        }

        return sb.ToString();
    }
}

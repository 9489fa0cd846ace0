/*
 * Pulls one calendar day out of a free-text search query and returns it with the rest of the text.
 * Dash, dot or slash-separated dates such as "2024. 05. 07." are tried first. Compact eight-digit
 * dates such as 20240507 are tried only if no separated date was accepted. The first date that
 * passes the range checks in ToDate is removed, and leftover whitespace is collapsed.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Junior.Core.Services;

/// <summary>Extracts an optional exam-date (day) filter from a candidate-search query.</summary>
public static class BeosztasSearchQuery
{
    /// <summary>
    /// The digit lookarounds keep a date from matching inside a longer run of digits, and the
    /// optional trailing dot takes in the closing dot of the "2024.05.07." style.
    /// </summary>
    private static readonly Regex Separated = new(
        @"(?<!\d)(\d{4})\s*[.\-/]\s*(\d{1,2})\s*[.\-/]\s*(\d{1,2})\s*\.?(?!\d)",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    private static readonly Regex Compact = new(
        @"(?<!\d)(\d{4})(\d{2})(\d{2})(?!\d)",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    private static readonly Regex Whitespace = new(@"\s+", RegexOptions.Compiled);

    /// <summary>Parses <paramref name="input"/> into the day filter and the remaining free-text.</summary>
    public static (string? Text, DateOnly? Date) Parse(string? input)
    {
        var text = input?.Trim();
        if (string.IsNullOrEmpty(text))
            return (null, null);

        DateOnly? found = null;

        // Only the first valid match is replaced, by a space so the words on either side stay
        // apart. Later matches and invalid ones stay in the text, so "20240231" (day 31 is past
        // February's 29 days in 2024) remains as search text.
        string Strip(Regex re) => re.Replace(text!, m =>
        {
            if (found != null) return m.Value;
            var d = ToDate(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value);
            if (d == null) return m.Value;
            found = d;
            return " ";
        });
        text = Strip(Separated);
        if (found == null)
            text = Strip(Compact);

        var cleaned = Whitespace.Replace(text, " ").Trim();
        return (cleaned.Length == 0 ? null : cleaned, found);
    }

    private static DateOnly? ToDate(string year, string month, string day)
    {
        var y = int.Parse(year, CultureInfo.InvariantCulture);
        var m = int.Parse(month, CultureInfo.InvariantCulture);
        var d = int.Parse(day, CultureInfo.InvariantCulture);
        // The upper bound follows the current UTC year, so the accepted range moves over time.
        if (y < 1900 || y > DateTime.UtcNow.Year + 1) return null;
        if (m is < 1 or > 12) return null;
        if (d is < 1 || d > DateTime.DaysInMonth(y, m)) return null;
        return new DateOnly(y, m, d);
    }
}

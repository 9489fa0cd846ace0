using System.Globalization;
using System.Text.RegularExpressions;

namespace Junior.Core.Services;

/// <summary>
/// Beosztás-kijelölő kereső szöveg szétválasztása: az esetleges dátumrészt (HU `2026. 08. 05.` vagy
/// ISO `2026-08-05`, illetve kompakt `20260805`) DateOnly-vá vonja ki, a szöveges részt (pl. `teszt3`)
/// hagyja meg branch-szűrésnek. Érvénytelen dátum esetén a rész szövegként marad.
/// </summary>
public static class BeosztasSearchQuery
{
    // Év=4 jegy, hó/nap=1-2 jegy, elválasztó: `.`, `-` vagy `/`, opcionális záró pont.
    private static readonly Regex Separated = new(@"(?<!\d)(\d{4})\s*[.\-/]\s*(\d{1,2})\s*[.\-/]\s*(\d{1,2})\s*\.?(?!\d)", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// Tried only when no separated date was valid, so "2026-08-05 20260806" yields the first and
    /// keeps the digits as text.
    /// </summary>
    private static readonly Regex Compact = new(@"(?<!\d)(\d{4})(\d{2})(\d{2})(?!\d)", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    private static readonly Regex Whitespace = new(@"\s+", RegexOptions.Compiled);

    public static (string? Text, DateOnly? Date) Parse(string? input)
    {
        var text = input?.Trim();
        if (string.IsNullOrEmpty(text)) return (null, null);

        DateOnly? found = null;
        // Előbb az elválasztós alak, ha az nem ad dátumot: kompakt `20260805`. Csak az első érvényes dátum számít.
        text = Separated.Replace(text, m => found.HasValue ? m.Value : (found = ToDate(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value)) is { } d ? " " : m.Value);
        if (found is null)
        {
            text = Compact.Replace(text, m => found.HasValue ? m.Value : (found = ToDate(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value)) is { } d ? " " : m.Value);
        }

        // Removing a date leaves a space, so runs of whitespace are collapsed here; "teszt3 2026.
        // 08. 05." gives "teszt3".
        var rest = Whitespace.Replace(text, " ").Trim();
        return (rest.Length == 0 ? null : rest, found);
    }

    private static DateOnly? ToDate(string year, string month, string day)
    {
        int y = int.Parse(year, CultureInfo.InvariantCulture);
        int m = int.Parse(month, CultureInfo.InvariantCulture);
        int d = int.Parse(day, CultureInfo.InvariantCulture);
        // The upper year bound moves with the current UTC year, so the same input can be rejected
        // now and accepted a year later.
        if (y < 1900 || y > DateTime.UtcNow.Year + 1) return null;
        if (m is < 1 or > 12) return null;
        // DaysInMonth handles leap years: "20280229" is valid, "20260229" is not.
        if (d < 1 || d > DateTime.DaysInMonth(y, m)) return null;
        return new DateOnly(y, m, d);
    }
}

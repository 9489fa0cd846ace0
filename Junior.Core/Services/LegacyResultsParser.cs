using System.Text.RegularExpressions;

namespace Junior.Core.Services;

/// <summary>
/// Reads the first two percentages ("&lt;n&gt; %") from a legacy result-list cell. Pure.
/// </summary>
public static class LegacyResultsParser
{
    private static readonly Regex PercentRx = new(@"(\d{1,3})\s*%", RegexOptions.Compiled);

    public static (double? Width, double? ShowUp)? Parse(string html)
    {
        var m = PercentRx.Matches(html);
        // With fewer than two percentages the result is null. Otherwise the first is Width and the
        // second ShowUp, e.g. "45 % … 80 %" gives (45, 80).
        if (m.Count < 2) return null;
        double? w = double.TryParse(m[0].Groups[1].Value, out var wv) ? wv : null;
        double? s = double.TryParse(m[1].Groups[1].Value, out var sv) ? sv : null;
        return (w, s);
    }
}

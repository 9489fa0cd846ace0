/*
 * Turns a spreadsheet, given as rows of cell values, into customer import rows plus per-row
 * warnings, or an error when no header is found. Parse first scans up to the first 30 rows for a
 * row whose cells carry the code, name and address titles, and records their column indices. It
 * then reads every later row through Cell and Text. Rows with a missing or bad code, a missing
 * name, or a code already seen are skipped with a warning, and the first occurrence of a code
 * wins.
 */
using System.Globalization;
using Junior.Core.Contracts;

namespace Junior.Core.Services;

/// <summary>
/// Parses the "Serpa partners" customer-export sheet into import rows.
/// Header cells are anchored by visible title (exact match), so column
/// order is irrelevant, names with commas/semicolons are safe, and
/// dynamically added columns are ignored.
/// </summary>
public static class SerpaCustomerExportParser
{
    /// <summary>
    /// Either Error is set and Rows is empty, or Error is null and Rows and Warnings hold the
    /// outcome.
    /// </summary>
    public sealed class Result
    {
        public string? Error { get; set; }
        public List<SerpaCustomerImportRowDto> Rows { get; } = new();
        public List<string> Warnings { get; } = new();
    }

    public const int MaxCodeLength = 15;
    private const int HeaderSearchRows = 30;

    public static Result Parse(IReadOnlyList<IReadOnlyList<object?>> sheet)
    {
        var result = new Result();

        // ---- 1. locate the header row (anchored by title) ----
        int headerIdx = -1, cCode = -1, cName = -1, cAddr = -1, cMail = -1, cTax = -1;
        for (int r = 0; r < Math.Min(sheet.Count, HeaderSearchRows) && headerIdx < 0; r++)
        {
            var row = sheet[r];
            int code = -1, name = -1, addr = -1, mail = -1, tax = -1;
            for (int c = 0; c < row.Count; c++)
            {
                var t = Text(row[c]);
                if (t is null) continue;
                // Titles are compared case-insensitively in full, except the address title, which
                // matches by prefix, and only its first occurrence counts.
                if (Is(t, "Código")) code = c;
                else if (Is(t, "Nombre")) name = c;
                else if (addr < 0 && t.StartsWith("Cím", StringComparison.OrdinalIgnoreCase)) addr = c;
                else if (Is(t, "E-Mail") || Is(t, "E-mail")) mail = c;
                else if (Is(t, "NIF/VAT")) tax = c;
            }
            // E-mail and tax columns are optional, so their indices may stay -1; Cell then yields
            // null for them.
            if (code >= 0 && name >= 0 && addr >= 0)
            {
                // Setting headerIdx ends the outer loop, so the first qualifying row wins.
                headerIdx = r; cCode = code; cName = name; cAddr = addr; cMail = mail; cTax = tax;
            }
        }
        if (headerIdx < 0)
        {
            result.Error = "not_a_customer_export";
            return result;
        }

        // ---- 2. data rows until the feedback footer ----
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (int r = headerIdx + 1; r < sheet.Count; r++)
        {
            var row = sheet[r];
            int sourceRow = r + 1; // spreadsheet-relative (1-based)
            var code = Cell(row, cCode);
            var name = Cell(row, cName);

            if (code is null && name is null) continue; // decorative/blank
            if (code is null)
            {
                result.Warnings.Add($"{sourceRow}. sor: hiányzó ügyfélkód — kihagyva.");
                continue;
            }
            // For example, a 16-character code or "AB 12" is rejected, because the limit is 15
            // characters and whitespace is not allowed.
            if (code.Length > MaxCodeLength || code.Any(char.IsWhiteSpace))
            {
                result.Warnings.Add($"{sourceRow}. sor: érvénytelen ügyfélkód („{code}”) — kihagyva.");
                continue;
            }
            if (name is null)
            {
                result.Warnings.Add($"{sourceRow}. sor ({code}): hiányzó név — kihagyva.");
                continue;
            }
            // HashSet.Add returns false for a code already added, ignoring case, so "ab1" after
            // "AB1" counts as a duplicate.
            if (!seen.Add(code))
            {
                result.Warnings.Add($"{sourceRow}. sor: a(z) {code} kód többször szerepel — csak az első előfordulás számít.");
                continue;
            }

            result.Rows.Add(new SerpaCustomerImportRowDto
            {
                SourceRow = sourceRow,
                Code = code,
                Name = name,
                Zip = Cell(row, cAddr),
                City = Cell(row, cAddr + 1),
                Address = Cell(row, cAddr + 2),
                TaxNumber = Cell(row, cTax),
                Email = FirstEmail(Cell(row, cMail))
            });
        }
        return result;
    }

    private static bool Is(string header, string title) =>
        string.Equals(header, title, StringComparison.OrdinalIgnoreCase);

    private static string? Cell(IReadOnlyList<object?> row, int col)
    {
        // Negative indices stand for absent optional columns.
        if (col < 0 || col >= row.Count) return null;
        return Text(row[col]);
    }

    private static string? Text(object? v)
    {
        var s = v switch
        {
            null => null,
            string str => str,
            // Whole-valued decimals render without a fraction (codes/ZIPs
            // arrive as doubles); other decimals keep their own format.
            double d when d == Math.Floor(d) && Math.Abs(d) < 1e15 => ((long)d).ToString(CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => v.ToString()
        };
        s = s?.Trim();
        // Blank or whitespace-only cells become null, which is how the caller detects missing
        // values.
        return string.IsNullOrEmpty(s) ? null : s;
    }

    private static string? FirstEmail(string? s) => s?
        .Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .FirstOrDefault();
}

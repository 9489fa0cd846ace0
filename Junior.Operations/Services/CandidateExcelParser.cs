/*
 * Reads an uploaded candidate workbook into per-row results with validation messages. Parse opens
 * the first worksheet and treats its first used row as the header. MapColumns then matches each
 * header cell, after Normalize, against the HeaderMap aliases to find a column for every field. If
 * the file cannot be opened, is empty, or lacks a column for a required field, the problem goes
 * into FileErrors and no rows are read. Otherwise each row up to the last used one goes through
 * ParseRow, which skips blank rows, trims text, parses the birth date and records missing or
 * invalid values in that row's Errors.
 */
using System.Globalization;
using System.Text;
using ClosedXML.Excel;

namespace Junior.Operations.Services;

public sealed class ParsedCandidateRow
{
    public int RowNumber { get; set; }
    public string? Name { get; set; }
    public DateTime? BirthDate { get; set; }
    public string? BirthDateRaw { get; set; }
    public string? Zip { get; set; }
    public string? City { get; set; }
    public string? Address { get; set; }
    public string? ParentName { get; set; }
    public string? ParentEmail { get; set; }
    public string? ParentPhone { get; set; }
    /// <summary>
    /// Each failed check adds its own message, so one row can carry several errors, and an empty
    /// list makes the row valid.
    /// </summary>
    public List<string> Errors { get; } = new();
    public bool IsValid => Errors.Count == 0;
}

public sealed class ExcelParseResult
{
    public bool HasFileError => FileErrors.Count > 0;
    public List<string> FileErrors { get; } = new();
    public List<ParsedCandidateRow> Rows { get; } = new();
    public int ValidCount => Rows.Count(r => r.IsValid);
    public int InvalidCount => Rows.Count(r => !r.IsValid);
    /// <summary>
    /// Saving needs a readable file with all required columns, at least one data row, and no row
    /// with errors, so a single bad row blocks the whole upload.
    /// </summary>
    public bool CanSave => !HasFileError && Rows.Count > 0 && InvalidCount == 0;
}

public sealed class CandidateExcelParser : ICandidateExcelParser
{
    /// <summary>
    /// Order matters in both matching passes, because the first field to claim a column keeps it.
    /// For "Törvényes képviselő e-mail címe", which normalises to "torvenyeskepviseloemailcime", no
    /// alias matches exactly. In the substring pass, parentEmail comes before parentName and claims
    /// it, so parentName's "kepviselo" alias cannot grab it.
    /// </summary>
    private static readonly (string Field, string[] Aliases)[] HeaderMap =
    [
        ("name", ["nev", "name", "tanulo", "diak", "vizsgazo", "jelentkezo"]),
        ("birth", ["szuletesidatum", "szuletesido", "szuldatum", "szuletes", "birthdate", "birthday", "dob"]),
        ("zip", ["iranyitoszam", "irsz", "irszam", "zip", "postcode", "iranyito"]),
        ("city", ["varos", "city", "telepules"]),
        ("address", ["lakcim", "cim", "address", "utca", "cimutcahazszam"]),
        ("parentEmail", ["torvenyeskepviseloemail", "kepviseloemail", "gondviseloemail", "szuloemail", "parentemail"]),
        ("parentPhone", ["torvenyeskepviselotelefon", "kepviselotelefon", "gondviselotelefon", "szulotelefon", "parentphone"]),
        ("parentName", ["torvenyeskepviseloneve", "kepviseloneve", "torvenyeskepviselo", "kepviselo", "gondviseloneve", "gondviselo", "szuloneve", "szulo", "parentname", "guardian"]),
    ];

    /// <summary>
    /// Lists every field in HeaderMap, so any unmapped field stops the parse. FieldLabels must hold
    /// a label for each entry, since the missing-column message looks them up by key.
    /// </summary>
    private static readonly string[] RequiredFields =
    [
        "name", "birth", "zip", "city", "address", "parentName", "parentPhone", "parentEmail",
    ];

    private static readonly Dictionary<string, string> FieldLabels = new()
    {
        ["name"] = "Név",
        ["birth"] = "Születési dátum",
        ["zip"] = "Irányítószám",
        ["city"] = "Város",
        ["address"] = "Lakcím",
        ["parentName"] = "Törvényes képviselő neve",
        ["parentPhone"] = "Törvényes képviselő telefon",
        ["parentEmail"] = "Törvényes képviselő e-mail",
    };

    // Date formats the candidate is most likely to use, in order of preference.
    private static readonly string[] DateFormats =
    [
        "yyyy-MM-dd", "yyyy.MM.dd", "yyyy.MM.dd.", "yyyy/MM/dd",
        "dd/MM/yyyy", "dd.MM.yyyy", "d.M.yyyy",
    ];

    public ExcelParseResult Parse(Stream xlsx)
    {
        var result = new ExcelParseResult();

        // Declared outside the try so the using block below disposes the workbook only once
        // opening succeeded. A stream that is not a readable workbook becomes a file error instead
        // of an exception.
        XLWorkbook wb;
        try
        {
            wb = new XLWorkbook(xlsx);
        }
        catch (Exception ex)
        {
            result.FileErrors.Add("A fájl nem olvasható Excel-munkafüzetként: " + ex.Message);
            return result;
        }

        using (wb)
        {
            var ws = wb.Worksheets.FirstOrDefault();
            var header = ws?.FirstRowUsed();
            // A null LastRowUsed covers a sheet with no used cells. A header-only sheet passes
            // this check and is caught after the loop.
            if (ws is null || header is null || ws.LastRowUsed() is null)
            {
                result.FileErrors.Add("A munkafüzet üres.");
                return result;
            }

            var columns = MapColumns(header);

            var missing = RequiredFields.Where(f => !columns.ContainsKey(f)).Select(f => FieldLabels[f]).ToList();
            if (missing.Count > 0)
            {
                result.FileErrors.Add(
                    "Hiányzó vagy fel nem ismert oszlop(ok): "
                    + string.Join(", ", missing)
                    + ". Elvárt fejlécek: Név, Születési dátum, Irányítószám, Város, Lakcím, Törvényes képviselő neve, Törvényes képviselő telefon, Törvényes képviselő e-mail.");
                return result;
            }

            // Every row between the header and the last used row is scanned, including blank ones
            // in between, which ParseRow drops by returning null.
            var firstData = header.RowNumber() + 1;
            var lastData = ws.LastRowUsed()!.RowNumber();
            for (var r = firstData; r <= lastData; r++)
            {
                var row = ws.Row(r);
                var parsed = ParseRow(row, columns);
                if (parsed is not null) result.Rows.Add(parsed);
            }

            if (result.Rows.Count == 0)
                result.FileErrors.Add("A fájl nem tartalmaz adatsorokat (csak fejlécet).");
        }

        return result;
    }

    /// <summary>Maps each known field to its column number via normalised header names.</summary>
    private static Dictionary<string, int> MapColumns(IXLRow headerRow)
    {
        var headers = headerRow.CellsUsed()
            .Select(c => (Col: c.Address.ColumnNumber, Name: Normalize(c.GetString())))
            .Where(x => x.Name.Length > 0)
            .ToList();

        var map = new Dictionary<string, int>();
        var usedCols = new HashSet<int>();

        // Pass 1: exact alias matches — these always win, so a generic alias can
        // never grab the column that a specific one (e.g. "szulo") should have.
        foreach (var (field, aliases) in HeaderMap)
        {
            var hit = headers.FirstOrDefault(x => !usedCols.Contains(x.Col) && aliases.Contains(x.Name));
            // Column numbers are 1-based, so the default tuple's Col of 0 means no header matched.
            if (hit.Col != 0)
            {
                map[field] = hit.Col;
                usedCols.Add(hit.Col);
            }
        }

        // Pass 2: substring fallback for headers the exact list missed
        // (e.g. "Kiskorú tanuló neve"). Limited to aliases of 4+ chars so the
        // short generic ones ("cim", "zip", "dob") can never grab an
        // unrelated column by substring.
        foreach (var (field, aliases) in HeaderMap)
        {
            if (map.ContainsKey(field)) continue;

            // Example: "Diák teljes neve" normalises to "diakteljesneve", has no exact alias, and
            // contains the 4-letter "diak", so it becomes the name column.
            var hit = headers.FirstOrDefault(x =>
                !usedCols.Contains(x.Col) && aliases.Any(a => a.Length >= 4 && x.Name.Contains(a)));
            if (hit.Col != 0)
            {
                map[field] = hit.Col;
                usedCols.Add(hit.Col);
            }
        }

        return map;
    }

    /// <summary>Reads one data row. Returns null for a fully blank row.</summary>
    private static ParsedCandidateRow? ParseRow(IXLRow row, Dictionary<string, int> columns)
    {
        // Returns null both for an unmapped field and for a cell that is empty after trimming, so
        // later checks need only a null test.
        string? GetText(string field)
        {
            if (!columns.TryGetValue(field, out var col)) return null;
            var text = row.Cell(col).GetString().Trim();
            return text.Length > 0 ? text : null;
        }

        var name = GetText("name");
        var zip = GetText("zip");
        var city = GetText("city");
        var address = GetText("address");
        var parentName = GetText("parentName");
        var parentEmail = GetText("parentEmail");
        var parentPhone = GetText("parentPhone");

        // Keeps the cell itself, not just its text, so ParseBirthDate can read a genuine Excel
        // date before falling back to the string.
        var birthCell = columns.TryGetValue("birth", out var birthCol) ? row.Cell(birthCol) : null;
        var birthRaw = birthCell?.GetString().Trim();

        // Only a row with every field empty is skipped. A row with any single value is kept and
        // reported with errors for the rest.
        if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(zip) && string.IsNullOrEmpty(city) &&
            string.IsNullOrEmpty(address) && string.IsNullOrEmpty(birthRaw) &&
            string.IsNullOrEmpty(parentName) && string.IsNullOrEmpty(parentEmail) && string.IsNullOrEmpty(parentPhone))
        {
            return null;
        }

        var parsed = new ParsedCandidateRow
        {
            RowNumber = row.RowNumber(),
            Name = name,
            Zip = zip,
            City = city,
            Address = address,
            ParentName = parentName,
            ParentEmail = parentEmail,
            ParentPhone = parentPhone,
            BirthDateRaw = birthRaw,
        };

        if (string.IsNullOrWhiteSpace(name)) parsed.Errors.Add("Hiányzó név");

        // BirthDateRaw keeps the original text so the error message can quote what failed to
        // parse.
        parsed.BirthDate = ParseBirthDate(birthCell, birthRaw);
        if (parsed.BirthDate is null)
        {
            parsed.Errors.Add(string.IsNullOrWhiteSpace(birthRaw)
                ? "Hiányzó születési dátum"
                : $"Értelmezhetetlen születési dátum: „{birthRaw}”");
        }

        if (string.IsNullOrWhiteSpace(zip)) parsed.Errors.Add("Hiányzó irányítószám");
        if (string.IsNullOrWhiteSpace(city)) parsed.Errors.Add("Hiányzó város");
        if (string.IsNullOrWhiteSpace(address)) parsed.Errors.Add("Hiányzó lakcím");
        if (string.IsNullOrWhiteSpace(parentName)) parsed.Errors.Add("Hiányzó törvényes képviselő neve");
        if (string.IsNullOrWhiteSpace(parentPhone)) parsed.Errors.Add("Hiányzó törvényes képviselő telefonszáma");

        if (string.IsNullOrWhiteSpace(parentEmail))
            parsed.Errors.Add("Hiányzó törvényes képviselő e-mail címe");
        else if (!IsValidEmail(parentEmail))
            parsed.Errors.Add($"Érvénytelen törvényes képviselői e-mail: „{parentEmail}”");

        return parsed;
    }

    private static DateTime? ParseBirthDate(IXLCell? cell, string? raw)
    {
        // A cell already typed as a date is returned directly, and if reading it throws, the text
        // path below is tried.
        if (cell is not null && cell.DataType == XLDataType.DateTime)
        {
            try { return cell.GetDateTime(); } catch { /* fall through to text parsing */ }
        }

        if (string.IsNullOrWhiteSpace(raw)) return null;
        var hu = CultureInfo.GetCultureInfo("hu-HU");

        // Tries the explicit DateFormats list, then general Hungarian parsing, invariant parsing
        // and finally a numeric serial, and the first success wins. A value in a listed format is
        // therefore read by that format before looser rules can reinterpret it.
        if (DateTime.TryParseExact(raw, DateFormats, hu, DateTimeStyles.None, out var exact))
            return exact;

        if (DateTime.TryParse(raw, hu, DateTimeStyles.None, out var loose))
            return loose;

        if (DateTime.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.None, out var inv))
            return inv;

        // Excel serial date stored as text.
        if (double.TryParse(raw, NumberStyles.Any, CultureInfo.InvariantCulture, out var serial) && serial is > 0 and < 100000)
        {
            // Only numbers strictly between 0 and 100000 reach here as serial day numbers, and a
            // conversion failure leaves the date unparsed.
            try { return DateTime.FromOADate(serial); } catch { /* not a date */ }
        }

        return null;
    }

    private static bool IsValidEmail(string email)
    {
        // Requires exactly one '@' that is not the first character, a domain part that contains a
        // dot but neither starts nor ends with one, and no spaces anywhere.
        var at = email.IndexOf('@');
        if (at <= 0 || at != email.LastIndexOf('@')) return false;
        var domain = email[(at + 1)..];
        return domain.Contains('.') && !domain.StartsWith('.') && !domain.EndsWith('.') && !email.Contains(' ');
    }

    /// <summary>
    /// Lower-cases, strips diacritics and non-alphanumerics so header matching
    /// tolerates "Név", "név", "Törvényes képviselő e-mail" etc.
    /// </summary>
    private static string Normalize(string s)
    {
        // Lower-casing happens before FormD decomposition, which splits letters such as "ő" into a
        // base letter plus a non-spacing mark. Dropping the marks and every non-alphanumeric turns
        // "Törvényes képviselő e-mail" into "torvenyeskepviseloemail", an exact parentEmail alias.
        var lower = s.Trim().ToLowerInvariant().Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder(lower.Length);
        foreach (var ch in lower)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.NonSpacingMark) continue;
            if (char.IsLetterOrDigit(ch)) sb.Append(ch);
        }
        return sb.ToString();
    }
}

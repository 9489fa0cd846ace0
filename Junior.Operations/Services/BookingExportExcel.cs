/*
 * Builds an in-memory .xlsx export of booking rows: one worksheet with a styled header row taken
 * from the Columns table, one data row per BookingExportRowDto, an auto-filter over the filled
 * range and a frozen header. Values flattens each DTO into an array in the same order as Columns.
 * SetCell then writes each value according to that column's Kind, with status codes translated
 * through StatusLabel and BatchLabel. FileName supplies a timestamped download name to go with
 * ContentType.
 */
using ClosedXML.Excel;
using Junior.Core.Contracts;

namespace Junior.Operations.Services;

public static class BookingExportExcel
{
    public const string ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

    // Format-type column spec: header label, display width, How to format cells.
    private enum Kind { Text, Date, Time, Int, Pct, Bool }

    /// <summary>
    /// Order matters here. Build pairs entry c with element c of the array from Values, so adding,
    /// removing or moving a column needs the same change in Values.
    /// </summary>
    private static readonly (string Label, double Width, Kind Kind)[] Columns =
    [
        ("Azonosító", 18, Kind.Text),
        ("Vizsgázó", 24, Kind.Text),
        ("Születési dátum", 15, Kind.Date),
        ("Telefon", 15, Kind.Text),
        ("E-mail", 26, Kind.Text),
        ("Iskola", 24, Kind.Text),
        ("Iskola címe", 30, Kind.Text),
        ("Vizsga dátuma", 14, Kind.Date),
        ("Nyelv", 12, Kind.Text),
        ("Helyszín", 22, Kind.Text),
        ("Csoport", 9, Kind.Text),
        ("Szóbeli időpontja", 15, Kind.Time),
        ("Írásbeli pont", 11, Kind.Int),
        ("Írásbeli %", 10, Kind.Pct),
        ("Szóbeli pont", 11, Kind.Int),
        ("Szóbeli %", 10, Kind.Pct),
        ("Megjelent", 10, Kind.Bool),
        ("Halasztott", 10, Kind.Bool),
        ("Jelentkezés státusza", 16, Kind.Text),
        ("Köteg", 18, Kind.Text),
        ("Fizetési státusz", 15, Kind.Text),
    ];

    /// <summary>
    /// Formats the given local time as year, month and day, an underscore, then hours and minutes,
    /// so exports made in different minutes get distinct names.
    /// </summary>
    public static string FileName(DateTime nowLocal) =>
        $"jelentkezesek_{nowLocal:yyyyMMdd_HHmm}.xlsx";

    public static byte[] Build(IReadOnlyList<BookingExportRowDto> rows)
    {
        using var wb = new XLWorkbook();
        var ws = wb.Worksheets.Add("Jelentkezések");

        // Header
        for (var c = 0; c < Columns.Length; c++)
        {
            var (label, width, _) = Columns[c];
            var cell = ws.Cell(1, c + 1);
            cell.Value = label;
            cell.Style.Font.Bold = true;
            cell.Style.Fill.BackgroundColor = XLColor.FromHtml("#E9ECEF");
            cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
            ws.Column(c + 1).Width = width;
        }

        // Data
        var r = 2;
        // Data starts on row 2 under the header, and after the loop r is one past the last written
        // row.
        foreach (var b in rows)
        {
            var values = Values(b);
            for (var c = 0; c < Columns.Length; c++)
            {
                var cell = ws.Cell(r, c + 1);
                SetCell(cell, Columns[c].Kind, values[c]);
            }
            r++;
        }

        // With no rows, r stays 2, so lastRow is 1 and the filter covers only the header. With 3
        // rows, r ends at 5 and the range spans rows 1 to 4.
        var lastRow = Math.Max(1, r - 1);
        var range = ws.Range(1, 1, lastRow, Columns.Length);
        range.SetAutoFilter();
        ws.SheetView.FreezeRows(1);

        using var ms = new MemoryStream();
        wb.SaveAs(ms);
        return ms.ToArray();
    }

    private static object?[] Values(BookingExportRowDto b) =>
    [
        b.Reference,
        b.Name,
        b.BirthDate,
        b.Phone,
        b.Email,
        b.SchoolName,
        b.SchoolAddress,
        b.ExamDate,
        b.Language,
        b.Venue,
        b.GroupCode,
        b.OrlTime,
        b.WriPoint,
        b.WriPercent,
        b.OrlPoint,
        b.OrlPercent,
        b.Completed,
        b.WasPostponed,
        StatusLabel(b.Status),
        b.BatchReference,
        BatchLabel(b.BatchStatus),
    ];

    /// <summary>
    /// If the value lacks the type its Kind expects, for example a null date, no case matches and
    /// the cell is left empty.
    /// </summary>
    private static void SetCell(IXLCell cell, Kind kind, object? value)
    {
        switch (kind)
        {
            case Kind.Date when value is DateTime d:
                cell.Value = d; // date type
                cell.Style.DateFormat.Format = "yyyy-mm-dd";
                break;
            case Kind.Time when value is DateTime t:
                cell.Value = t; // date+time type
                cell.Style.DateFormat.Format = "yyyy-mm-dd HH:mm";
                break;
            case Kind.Int when value is int i:
                cell.Value = i;
                break;
            // Percentages arrive on a 0–100 scale and the "0%" format multiplies by 100, so 75 is
            // stored as 0.75 and shown as 75%.
            case Kind.Pct when value is double p:
                cell.Value = p / 100.0;
                cell.Style.NumberFormat.Format = "0%";
                break;
            // False writes an empty string, so only true values show in the column.
            case Kind.Bool when value is bool b:
                cell.Value = b ? "Igen" : "";
                break;
            case Kind.Text:
                cell.Value = value as string ?? "";
                break;
        }
    }

    /// <summary>
    /// Unknown codes pass through unchanged and null becomes an empty string, and BatchLabel
    /// follows the same rule.
    /// </summary>
    private static string StatusLabel(string? status) => status switch
    {
        "registered" => "beérkezett",
        "approved" => "jóváhagyva",
        "postponed" => "halasztva",
        "cancelled" => "lemondva",
        _ => status ?? "",
    };

    private static string BatchLabel(string? status) => status switch
    {
        "pending_payment" => "fizetésre vár",
        "paid" => "fizetve",
        "underpaid" => "alulfizetve",
        "overpaid" => "túlfizetve",
        "mismatch" => "eltérés",
        "refund_owed" => "visszatérítendő",
        "cancelled" => "lemondva",
        _ => status ?? "",
    };
}

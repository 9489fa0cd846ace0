/*
 * Builds a blank candidate-upload workbook whose single sheet holds a styled header row from
 * Columns, each header with a cell note. The birth-date column gets a date format, the header row
 * is frozen, and the first data cell is selected.
 */
using System.IO;
using ClosedXML.Excel;

namespace Junior.Operations.Services;

public static class CandidateExcelTemplate
{
    public const string FileName = "csoportos-jelentkezes-sablon.xlsx";
    public const string ContentType =
        "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

    // Header label → required? → display width.
    private static readonly (string Label, bool Required, double Width)[] Columns =
    [
        ("Név", true, 24),
        ("Születési dátum", true, 16),
        ("Irányítószám", true, 12),
        ("Város", true, 18),
        ("Lakcím", true, 32),
        ("Törvényes képviselő neve", true, 26),
        ("Törvényes képviselő telefon", true, 22),
        ("Törvényes képviselő e-mail", true, 28),
    ];

    /// <summary>
    /// Blank candidate-upload workbook with the headers the parser expects,
    /// styled like the registration export.
    /// </summary>
    public static byte[] Build()
    {
        using var wb = new XLWorkbook();

        var data = wb.Worksheets.Add("Vizsgázók");

        // Each label normalises to an exact alias in CandidateExcelParser's HeaderMap, so renaming
        // one here can stop uploads from mapping that column.
        for (var c = 0; c < Columns.Length; c++)
        {
            var (label, required, width) = Columns[c];
            var cell = data.Cell(1, c + 1);
            cell.Value = label;
            cell.Style.Font.Bold = true;
            cell.Style.Fill.BackgroundColor = XLColor.FromHtml("#E9ECEF");
            cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
            // Every entry in Columns is marked required, so each header gets the required note.
            cell.GetComment().AddText(required ? "Kötelező mező." : "Nem kötelező mező.");
            data.Column(c + 1).Width = width;
        }

        // Dates entered in the birth-date column are shown as yyyy-mm-dd.
        data.Column(2).Style.NumberFormat.Format = "yyyy-mm-dd";

        data.SheetView.FreezeRows(1);
        // Selects the first data cell, so the workbook opens ready for entry directly under the
        // header.
        data.Cell(2, 1).SetActive();

        using var ms = new MemoryStream();
        wb.SaveAs(ms);
        return ms.ToArray();
    }
}

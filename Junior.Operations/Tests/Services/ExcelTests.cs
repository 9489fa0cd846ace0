/*
 * Checks the booking export workbook and the candidate import parser using ClosedXML. The export
 * test builds one row, reads the produced bytes back as a workbook, and checks headers, cell
 * types, formats and translated text. The parser tests feed it the blank template, workbooks made
 * by the Workbook helper, or bytes that are not a workbook at all. They check the parsed rows,
 * per-row errors and file-level errors, which all come back in the result instead of as
 * exceptions.
 */
using ClosedXML.Excel;
using Junior.Core.Contracts;
using Junior.Operations.Services;

namespace Junior.Operations.Tests.Services;

public sealed class ExcelTests
{
    [Fact]
    public void Booking_export_writes_one_typed_column_per_header()
    {
        var row = new BookingExportRowDto
        {
            Reference = "JR-1", Name = "Kovács Anna", BirthDate = new DateTime(2012, 3, 4), ExamDate = new DateTime(2026, 8, 5),
            OrlTime = new DateTime(2026, 8, 5, 10, 40, 0), WriPoint = 42, WriPercent = 87.5, Completed = true,
            Status = "approved", BatchStatus = "mystery",
        };

        using var wb = new XLWorkbook(new MemoryStream(BookingExportExcel.Build([row])));
        var ws = wb.Worksheet("Jelentkezések");

        // The name keeps the time only to the minute, and seconds are dropped, not rounded:
        // 09:30:59 gives 0930.
        Assert.Equal("jelentkezesek_20260805_0930.xlsx", BookingExportExcel.FileName(new DateTime(2026, 8, 5, 9, 30, 59)));
        // Twenty-one header cells, one per exported column.
        Assert.Equal(21, ws.Row(1).CellsUsed().Count());
        Assert.Equal("Születési dátum", ws.Cell(1, 3).GetString());
        // The birth date is stored as a real date value, not as text.
        Assert.Equal(new DateTime(2012, 3, 4), ws.Cell(2, 3).GetDateTime());
        // Column 12 holds OrlTime and carries a date-and-time format.
        Assert.Equal("yyyy-mm-dd HH:mm", ws.Cell(2, 12).Style.DateFormat.Format);
        Assert.Equal(42, ws.Cell(2, 13).GetDouble());
        // WriPercent 87.5 is stored as the fraction 0.875.
        Assert.Equal(0.875, ws.Cell(2, 14).GetDouble());
        // Column 15 gets no value from this row and stays empty.
        Assert.True(ws.Cell(2, 15).IsEmpty());
        // Completed true is written as "Igen", and column 18 comes out as an empty string.
        Assert.Equal(("Igen", ""), (ws.Cell(2, 17).GetString(), ws.Cell(2, 18).GetString()));
        // Known status "approved" is translated, while the unknown "mystery" batch status passes
        // through unchanged.
        Assert.Equal(("jóváhagyva", "mystery"), (ws.Cell(2, 19).GetString(), ws.Cell(2, 21).GetString()));
        Assert.NotNull(ws.AutoFilter);
    }

    [Fact]
    public void The_blank_template_is_recognised_by_the_parser()
    {
        // The template holds only the header row, so it parses with no data rows and cannot be
        // saved.
        var result = new CandidateExcelParser().Parse(new MemoryStream(CandidateExcelTemplate.Build()));

        Assert.Equal(["A fájl nem tartalmaz adatsorokat (csak fejlécet)."], result.FileErrors);
        Assert.False(result.CanSave);
    }

    /// <summary>
    /// Each inner array becomes one sheet row starting at row 1. DateTime cells stay dates, null
    /// becomes blank and everything else is written as text. The stream is saved before the
    /// workbook is disposed and rewound to 0, so the parser reads from the start.
    /// </summary>
    private static MemoryStream Workbook(params object?[][] rows)
    {
        using var wb = new XLWorkbook();
        var ws = wb.Worksheets.Add("Lap");
        for (var r = 0; r < rows.Length; r++)
            for (var c = 0; c < rows[r].Length; c++)
                ws.Cell(r + 1, c + 1).Value = rows[r][c] switch
                {
                    DateTime d => d,
                    null => Blank.Value,
                    var v => v.ToString(),
                };
        var ms = new MemoryStream();
        wb.SaveAs(ms);
        ms.Position = 0;
        return ms;
    }

    /// <summary>
    /// The eight column titles the parser expects, in the order used by most tests here.
    /// </summary>
    private static readonly object?[] Headers =
        ["Név", "Születési dátum", "Irányítószám", "Város", "Lakcím", "Törvényes képviselő neve", "Törvényes képviselő telefon", "Törvényes képviselő e-mail"];

    [Fact]
    public void Filled_workbook_is_read_into_rows()
    {
        // The empty middle row is skipped, and RowNumber keeps sheet numbering: header at 1, data
        // at 2, blank at 3, data at 4.
        var result = new CandidateExcelParser().Parse(Workbook(Headers,
            ["Kovács Anna", new DateTime(2012, 3, 4), "1051", "Budapest", "Fő u. 1", "Kovács Béla", "+36 1 234", "bela@pelda.hu"],
            [],
            ["Nagy Péter", "2011.05.06.", "7621", "Pécs", "Tér 2", "Nagy Éva", "+36 72 111", "eva@pelda.hu"]));

        Assert.True(result.CanSave);
        Assert.Equal([2, 4], result.Rows.Select(r => r.RowNumber));
        Assert.Equal(new DateTime(2012, 3, 4), result.Rows[0].BirthDate);
        // The text "2011.05.06." is parsed as 6 May 2011.
        Assert.Equal(new DateTime(2011, 5, 6), result.Rows[1].BirthDate);
        Assert.Equal(("Nagy Éva", "eva@pelda.hu"), (result.Rows[1].ParentName, result.Rows[1].ParentEmail));
    }

    [Fact]
    public void Header_aliases_map_columns_in_any_order()
    {
        // Alias headers in a shuffled order still map to the right fields.
        var result = new CandidateExcelParser().Parse(Workbook(
            ["Szülő e-mail", "Kiskorú tanuló neve", "DOB", "Irsz", "Település", "Cím", "Gondviselő", "Szülő telefon"],
            ["szulo@pelda.hu", "Kiss Ádám", "03/04/2010", "1011", "Budapest", "Úri u. 5", "Kiss Ottó", "+36 30 1"]));

        var row = Assert.Single(result.Rows);
        Assert.Empty(row.Errors);
        Assert.Equal(("Kiss Ádám", "Kiss Ottó", "szulo@pelda.hu"), (row.Name, row.ParentName, row.ParentEmail));
        // "03/04/2010" is read day first, giving 3 April 2010.
        Assert.Equal(new DateTime(2010, 4, 3), row.BirthDate);
    }

    [Fact]
    public void One_bad_row_blocks_the_whole_file()
    {
        // The second row has three problems: an unreadable date, a missing phone (null becomes a
        // blank cell) and an e-mail with two @ signs.
        var result = new CandidateExcelParser().Parse(Workbook(Headers,
            ["Kovács Anna", "2012-03-04", "1051", "Budapest", "Fő u. 1", "Kovács Béla", "+36 1 234", "bela@pelda.hu"],
            ["Hibás Hanna", "tavasz", "1051", "Budapest", "Fő u. 2", "Hibás Hugó", null, "hugo@@pelda.hu"]));

        // One valid and one invalid row; a single invalid row is enough to make CanSave false.
        Assert.Equal((1, 1), (result.ValidCount, result.InvalidCount));
        Assert.False(result.CanSave);
        // Row errors are listed in column order.
        Assert.Equal(
            ["Értelmezhetetlen születési dátum: „tavasz”", "Hiányzó törvényes képviselő telefonszáma", "Érvénytelen törvényes képviselői e-mail: „hugo@@pelda.hu”"],
            result.Rows[1].Errors);
    }

    [Fact]
    public void File_level_errors_are_reported_not_thrown()
    {
        var parser = new CandidateExcelParser();

        // Text bytes that are not a workbook must come back as a file error instead of an
        // exception.
        var notWorkbook = parser.Parse(new MemoryStream("név;dátum"u8.ToArray()));
        // No rows at all produces an empty sheet.
        var empty = parser.Parse(Workbook());
        var missing = parser.Parse(Workbook(["Név", "Születési dátum", "Város"], ["Kovács Anna", "2012-03-04", "Pécs"]));

        Assert.StartsWith("A fájl nem olvasható Excel-munkafüzetként", Assert.Single(notWorkbook.FileErrors));
        Assert.Equal(["A munkafüzet üres."], empty.FileErrors);
        // Missing columns are named in the expected column order.
        Assert.StartsWith("Hiányzó vagy fel nem ismert oszlop(ok): Irányítószám, Lakcím, Törvényes képviselő neve", Assert.Single(missing.FileErrors));
        Assert.Empty(missing.Rows);
    }
}

using ClosedXML.Excel;
using Junior.Core.Contracts;
using Junior.Core.Services;

namespace Junior.Finance.Services;

/// <summary>
/// Renders a persisted Serpa export as the Serpa import workbook: sheets
/// "Szamla", "Ugyfel" and "UgyfelElerhetoseg" with the import template's
/// exact Hungarian column headers. The column set is fixed by the import
/// template and must not be renamed. Pure and side-effect free apart from
/// returning the xlsx bytes — callers decide how to deliver them.
/// </summary>
public static class SerpaWorkbookWriter
{
    public const string ContentType =
        "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

    /// <summary>
    /// The export id keeps file names apart when two exports are created on the same day.
    /// </summary>
    public static string FileName(SerpaExportDto export) =>
        $"serpa_szamla_feltoltes_{export.CreatedAt:yyyyMMdd}_{export.ExportId}.xlsx";

    /// <summary>
    /// Writes the export's invoices and new-customer rows.
    /// </summary>
    public static byte[] Build(SerpaExportDto export)
    {
        using var wb = new XLWorkbook();

        // ---- Sheet 1: invoices, one row per student.
        // Nettó egységár is derived from the gross amount via
        // SerpaInvoiceFormat.NetFromGross.
        var szamla = wb.Worksheets.Add("Szamla");
        WriteHeader(szamla, SzamlaHeaders);
        int r = 2;
        foreach (var inv in export.Invoices)
        {
            // Every row takes the series from the export, not from the invoice.
            szamla.Cell(r, 1).Value = export.Sorozat;
            szamla.Cell(r, 2).Value = inv.CustomerCode;
            szamla.Cell(r, 3).Value = "Normál";                       // Számla típus
            szamla.Cell(r, 4).Value = "Átutalás";                     // Fizetési mód
            szamla.Cell(r, 5).Value = 1;                              // Bankszámla kód
            szamla.Cell(r, 6).Value = inv.InvoiceDate.ToDateTime(TimeOnly.MinValue);      // Számla kelte
            szamla.Cell(r, 7).Value = inv.PerformanceDate.ToDateTime(TimeOnly.MinValue);  // Teljesítés kelte
            // The gross amount is converted to net before writing, because this column holds the
            // net unit price.
            szamla.Cell(r, 8).Value = SerpaInvoiceFormat.NetFromGross(inv.GrossAmount);   // Nettó egységár
            szamla.Cell(r, 9).Value = inv.PerformanceDate.ToDateTime(TimeOnly.MinValue);  // Esedékesség kelte
            szamla.Cell(r, 10).Value = inv.PerformanceDate.ToDateTime(TimeOnly.MinValue); // Áfa kelte
            szamla.Cell(r, 11).Value = inv.PerformanceDate.ToDateTime(TimeOnly.MinValue); // Könyvelés kelte
            // Column 12 (Számlázás alapja) is left empty, and so is column 21 at the end of the
            // header list.
            szamla.Cell(r, 13).Value = "Junior vizsga";               // Szöveg
            szamla.Cell(r, 14).Value = "Normál";                      // Áfa analitika1
            szamla.Cell(r, 15).Value = "Normál";                      // Áfa analitika2
            // The VAT rate is fixed at 27 for every row.
            szamla.Cell(r, 16).Value = SerpaInvoiceFormat.VatPercent; // Áfa %
            szamla.Cell(r, 17).Value = 92143;                         // Árbevétel főkönyvi szám
            szamla.Cell(r, 18).Value = 4671;                          // Áfa főkönyvi szám
            szamla.Cell(r, 19).Value = 3111;                          // Elszámolási főkönyvi szám
            szamla.Cell(r, 20).Value = 1;                             // Mennyiség
            r++;
        }

        // Format the date cells as yyyy.mm.dd so Serpa parses them
        // deterministically regardless of culture settings.
        FormatDates(szamla, [6, 7, 9, 10, 11], export.Invoices.Count);
        szamla.Columns(1, SzamlaHeaders.Length).AdjustToContents();

        // ---- Sheet 2: new customers only.
        var ugyfel = wb.Worksheets.Add("Ugyfel");
        WriteHeader(ugyfel, UgyfelHeaders);
        r = 2;
        foreach (var c in export.NewCustomers)
        {
            ugyfel.Cell(r, 1).Value = c.Code;
            ugyfel.Cell(r, 2).Value = c.Name;
            // Missing address parts and tax numbers are written as empty strings, so the cells
            // still exist. Column 8 (EU adószám) is never written.
            ugyfel.Cell(r, 3).Value = c.Zip ?? "";
            ugyfel.Cell(r, 4).Value = c.City ?? "";
            ugyfel.Cell(r, 5).Value = c.Address ?? "";
            ugyfel.Cell(r, 6).Value = 1;                 // Belföldi vevő
            ugyfel.Cell(r, 7).Value = c.TaxNumber ?? "";
            r++;
        }
        ugyfel.Columns(1, UgyfelHeaders.Length).AdjustToContents();

        // ---- Sheet 3: customer contact methods — "Hivatali e-mail" for every
        // new customer that has an official e-mail, keyed by the same
        // customer code as in Sheet 2.
        var elerhetoseg = wb.Worksheets.Add("UgyfelElerhetoseg");
        WriteHeader(elerhetoseg, ElerhetosegHeaders);
        r = 2;
        // Customers with a blank or whitespace-only e-mail get no contact row. This sheet can have
        // fewer rows than the Ugyfel sheet.
        foreach (var c in export.NewCustomers.Where(c => !string.IsNullOrWhiteSpace(c.Email)))
        {
            elerhetoseg.Cell(r, 1).Value = c.Code;
            elerhetoseg.Cell(r, 2).Value = "Hivatali e-mail";
            elerhetoseg.Cell(r, 3).Value = c.Email;
            r++;
        }
        elerhetoseg.Columns(1, ElerhetosegHeaders.Length).AdjustToContents();

        using var ms = new MemoryStream();
        wb.SaveAs(ms);
        return ms.ToArray();
    }

    private static void WriteHeader(IXLWorksheet ws, string[] headers)
    {
        for (int i = 0; i < headers.Length; i++)
            ws.Cell(1, i + 1).Value = headers[i];

        // Bold freeze-pane header row.
        ws.Row(1).Style.Font.SetBold();
        // Only the header row is frozen. Data starts at row 2, which is why every writer loop
        // begins with r = 2.
        ws.SheetView.FreezeRows(1);
    }

    private static void FormatDates(IXLWorksheet ws, int[] columns, int rowCount)
    {
        foreach (var col in columns)
            ws.Range(2, col, Math.Max(2, rowCount + 1), col).Style.DateFormat.Format = "yyyy.mm.dd";
    }

    /// <summary>Szamla sheet headers, in template order.</summary>
    private static readonly string[] SzamlaHeaders =
    [
        "Sorozat", "Ügyfél kód", "Számla típus", "Fizetési mód", "Bankszámla kód",
        "Számla kelte", "Teljesítés kelte", "Nettó egységár", "Esedékesség kelte",
        "Áfa kelte", "Könyvelés kelte", "Számlázás alapja", "Szöveg",
        "Áfa analitika1", "Áfa analitika2", "Áfa %", "Árbevétel főkönyvi szám",
        "Áfa főkönyvi szám", "Elszámolási főkönyvi szám", "Mennyiség",
        "Besorolási szám kód",
    ];

    /// <summary>Ugyfel sheet headers, in template order.</summary>
    private static readonly string[] UgyfelHeaders =
    [
        "Ügyfél kód", "Név", "Irányítószám", "Helység", "Cím", "Belföldi vevő",
        "Adószám", "EU adószám",
    ];

    /// <summary>UgyfelElerhetoseg sheet headers, in template order.</summary>
    private static readonly string[] ElerhetosegHeaders =
    [
        "Ügyfél kód", "Elérhetőség típus", "Elérhetőség",
    ];
}

/*
 * Builds one SERPA export in memory, runs it through SerpaWorkbookWriter.Build and reopens the
 * bytes with ClosedXML to check the file name, the three sheets and selected cells of each.
 */
using ClosedXML.Excel;
using Junior.Core.Contracts;
using Junior.Finance.Services;

namespace Junior.Finance.Tests;

public sealed class SerpaWorkbookWriterTests
{
    [Fact]
    public void Workbook_holds_invoices_new_customers_and_their_e_mails()
    {
        var export = new SerpaExportDto
        {
            ExportId = 7,
            CreatedAt = new DateTime(2026, 9, 1, 10, 0, 0),
            Sorozat = "JR26",
            Invoices =
            [
                new SerpaInvoiceRowDto { CustomerCode = "1001", InvoiceDate = new DateOnly(2026, 9, 1), PerformanceDate = new DateOnly(2026, 8, 5), GrossAmount = 12700 },
                new SerpaInvoiceRowDto { CustomerCode = "1002", InvoiceDate = new DateOnly(2026, 9, 1), PerformanceDate = new DateOnly(2026, 8, 5), GrossAmount = 19990 },
            ],
            NewCustomers =
            [
                new SerpaCustomerRowDto { Code = "1001", Name = "Kovács Kft", Zip = "1051", City = "Budapest", Address = "Fő u. 1", TaxNumber = "12345678-2-41", Email = "szamla@kovacs.hu" },
                new SerpaCustomerRowDto { Code = "1002", Name = "Nagy Anna", Email = " " },
            ],
        };

        using var wb = new XLWorkbook(new MemoryStream(SerpaWorkbookWriter.Build(export)));

        // The name joins the export date as yyyyMMdd with ExportId 7.
        Assert.Equal("serpa_szamla_feltoltes_20260901_7.xlsx", SerpaWorkbookWriter.FileName(export));
        Assert.Equal(["Szamla", "Ugyfel", "UgyfelElerhetoseg"], wb.Worksheets.Select(w => w.Name));
        var szamla = wb.Worksheet("Szamla");
        Assert.Equal("Nettó egységár", szamla.Cell(1, 8).GetString());
        Assert.Equal(("JR26", "1001"), (szamla.Cell(2, 1).GetString(), szamla.Cell(2, 2).GetString()));
        // Column 7 holds the PerformanceDate, not the InvoiceDate.
        Assert.Equal(new DateTime(2026, 8, 5), szamla.Cell(2, 7).GetDateTime());
        Assert.Equal("yyyy.mm.dd", szamla.Cell(3, 6).Style.DateFormat.Format);
        // The net unit price is the gross divided by 1.27 at the 27 rate in column 16: 12700 /
        // 1.27 = 10000, and 19990 / 1.27 = 15740.157…, rounded to 15740.16.
        Assert.Equal(10000m, (decimal)szamla.Cell(2, 8).GetDouble());
        Assert.Equal(15740.16m, (decimal)szamla.Cell(3, 8).GetDouble());
        Assert.Equal(27, szamla.Cell(2, 16).GetDouble());
        var ugyfel = wb.Worksheet("Ugyfel");
        Assert.Equal(("Kovács Kft", "12345678-2-41"), (ugyfel.Cell(2, 2).GetString(), ugyfel.Cell(2, 7).GetString()));
        // Nagy Anna has only a name and a blank e-mail, so this cell of her row is empty.
        Assert.Equal("", ugyfel.Cell(3, 3).GetString());
        var contacts = wb.Worksheet("UgyfelElerhetoseg");
        Assert.Equal(["1001", "Hivatali e-mail", "szamla@kovacs.hu"], contacts.Row(2).Cells(1, 3).Select(c => c.GetString()));
        // The e-mail of 1002 is whitespace only, so it gets no contact row and row 3 stays empty.
        Assert.True(contacts.Row(3).IsEmpty());
    }
}

namespace Junior.Core.Contracts;

/// <summary>One bank statement line as the datarouter imports it.</summary>
public sealed class BankTransactionImportRow
{
    public DateTime BookedDate { get; set; }
    public int Amount { get; set; }
    public string? CounterpartyName { get; set; }
    public string? CounterpartyAccount { get; set; }
    public string Narrative { get; set; } = "";
    public string TransactionType { get; set; } = "";
    public string? ExtractedName { get; set; }
    public string? ExtractedReference { get; set; }
    public DateOnly? ExtractedDob { get; set; }
    public string RowHash { get; set; } = "";
}

/// <summary>A customer read from the Serpa partner export; SourceRow is the sheet's 1-based row.</summary>
public sealed class SerpaCustomerImportRowDto
{
    public int SourceRow { get; set; }
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Zip { get; set; }
    public string? City { get; set; }
    public string? Address { get; set; }
    public string? TaxNumber { get; set; }
    public string? Email { get; set; }
}

/// <summary>A Serpa customer as stored.</summary>
public sealed class SerpaCustomerRowDto
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Zip { get; set; }
    public string? City { get; set; }
    public string? Address { get; set; }
    public string? TaxNumber { get; set; }
    public string? Email { get; set; }
}

/// <summary>An incoming customer classified as new, matched or conflict.</summary>
public sealed class SerpaCustomerImportItemDto
{
    public SerpaCustomerImportRowDto Row { get; set; } = new();
    public string Kind { get; set; } = "";
    public SerpaCustomerRowDto? Existing { get; set; }
    public string? DuplicateOfCode { get; set; }
}

/// <summary>A persisted Serpa export: its invoices and the customers it introduces.</summary>
public sealed class SerpaExportDto
{
    public int ExportId { get; set; }
    public DateTime CreatedAt { get; set; }
    public string Sorozat { get; set; } = "";
    public List<SerpaInvoiceRowDto> Invoices { get; set; } = [];
    public List<SerpaCustomerRowDto> NewCustomers { get; set; } = [];
}

public sealed class SerpaInvoiceRowDto
{
    public string CustomerCode { get; set; } = "";
    public DateOnly InvoiceDate { get; set; }
    public DateOnly PerformanceDate { get; set; }
    public int GrossAmount { get; set; }
}

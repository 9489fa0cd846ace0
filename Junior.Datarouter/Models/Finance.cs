/*
 * Payment and billing entities built around registration batches. A batch gathers bookings under
 * one reference and declared amount, with billing details and an optional teacher. A bank
 * transaction can point to the batch it was matched to. Invoices point to a batch and optionally
 * to a SerpaExport, which also lists new SerpaCustomer rows. Teacher access codes link to the
 * batch that used them, and RegistrationPortalState holds the open flags for the two ways of
 * registering.
 */
namespace Junior.Datarouter.Models;

/// <summary>One registration (a teacher's group or an individual), paid as one amount.</summary>
public class RegistrationBatch
{
    public int BatchId { get; set; }
    public string? Reference { get; set; }
    public string? Status { get; set; }
    /// <summary>
    /// The amount is an int like Exam.Price, so amounts are whole units.
    /// </summary>
    public int? DeclaredAmount { get; set; }
    public DateTime? PaidAt { get; set; }
    public string? BillingMode { get; set; }
    public string? BillingName { get; set; }
    public string? BillingZip { get; set; }
    public string? BillingCity { get; set; }
    public string? BillingAddress { get; set; }
    public string? BillingTaxNumber { get; set; }
    public int? TeacherId { get; set; }
    public Teacher? Teacher { get; set; }
    public ICollection<Booking> Bookings { get; set; } = new List<Booking>();
}

public class BankTransaction
{
    public int BankTransactionId { get; set; }
    public string? Status { get; set; }
    public string? RowHash { get; set; }
    public string? ExtractedReference { get; set; }
    /// <summary>
    /// A null MatchedBatchId means the transaction is tied to no batch.
    /// </summary>
    public int? MatchedBatchId { get; set; }
    public RegistrationBatch? MatchedBatch { get; set; }
}

public class Invoice
{
    public int InvoiceId { get; set; }
    public string? Direction { get; set; }
    public string? Status { get; set; }
    public string? InvoiceNumber { get; set; }
    public string? CustomerCode { get; set; }
    public int? BatchId { get; set; }
    public RegistrationBatch? Batch { get; set; }
    /// <summary>
    /// A null SerpaExportId means the invoice is in no export.
    /// </summary>
    public int? SerpaExportId { get; set; }
    public SerpaExport? Export { get; set; }
}

public class SerpaCustomer
{
    public int SerpaCustomerId { get; set; }
    public string? Code { get; set; }
    public string? Source { get; set; }
    public int? SerpaExportId { get; set; }
    public SerpaExport? Export { get; set; }
}

public class SerpaExport
{
    public int SerpaExportId { get; set; }
    public string? Sorozat { get; set; }
    public ICollection<Invoice> Invoices { get; set; } = new List<Invoice>();
    public ICollection<SerpaCustomer> NewCustomers { get; set; } = new List<SerpaCustomer>();
}

/// <summary>A teacher's registration access code, stored as a hash; used once by a batch.</summary>
public class TeacherAccessCode
{
    public int TeacherAccessCodeId { get; set; }
    public string? CodeHash { get; set; }
    public int TeacherId { get; set; }
    public Teacher? Teacher { get; set; }
    public int? UsedByBatchId { get; set; }
    public RegistrationBatch? UsedByBatch { get; set; }
    /// <summary>
    /// Computed from UsedByBatchId, so a code is marked used by setting that id; there is no
    /// separate flag to keep in step.
    /// </summary>
    public bool IsUsed => UsedByBatchId != null;
}

public class RegistrationPortalState
{
    public int RegistrationPortalStateId { get; set; }
    /// <summary>
    /// IndividualOpen and GroupOpen are independent, so either kind of registration can be open
    /// alone.
    /// </summary>
    public bool IndividualOpen { get; set; }
    public bool GroupOpen { get; set; }
    /// <summary>
    /// UpdatedAt is non-nullable and holds DateTime.MinValue until set.
    /// </summary>
    public DateTime UpdatedAt { get; set; }
}

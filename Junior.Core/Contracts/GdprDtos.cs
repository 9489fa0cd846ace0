/*
 * Contracts for handling GDPR requests about a candidate: the request an operator sends, a short
 * summary and an event history of the data subject, the full export with parent, bookings, payment
 * batches and consents, and the result of anonymization. All are plain property bags. Lists start
 * empty and required strings start as "", so an export object never holds null in those members.
 */
namespace Junior.Core.Contracts;

/// <summary>A GDPR export or anonymization request, with the identity check and the request note.</summary>
public sealed class GdprActionRequest
{
    /// <summary>
    /// A request that omits IdentityVerified deserializes as false, so it reads as unverified.
    /// </summary>
    public bool IdentityVerified { get; set; }
    public string? Note { get; set; }
}

public sealed class GdprSubjectSummaryDto
{
    public int CandidateId { get; set; }
    public string Name { get; set; } = "";
    public DateTime? BirthDate { get; set; }
    public string? Email { get; set; }
    public string? SchoolName { get; set; }
    public bool HasParent { get; set; }
    public DateTime? AnonymizedAt { get; set; }
}

public sealed class GdprSubjectEventDto
{
    public string Action { get; set; } = "";
    public DateTime AtUtc { get; set; }
    public string? Actor { get; set; }
    public string? Context { get; set; }
}

/// <summary>Everything the system holds on one candidate, as the export hands it over.</summary>
public sealed class GdprSubjectExportDto
{
    public DateTime GeneratedAtUtc { get; set; }
    public int CandidateId { get; set; }
    public string Name { get; set; } = "";
    public DateTime? BirthDate { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? PostCode { get; set; }
    public string? City { get; set; }
    public string? Address { get; set; }
    public string? Note { get; set; }
    public string? SchoolName { get; set; }
    public DateTime? AnonymizedAt { get; set; }
    /// <summary>
    /// Parent is the only nested object that can be null; the three lists below always exist, even
    /// when they are empty.
    /// </summary>
    public GdprParentDto? Parent { get; set; }
    public List<GdprBookingDto> Bookings { get; set; } = [];
    public List<GdprBatchDto> Batches { get; set; } = [];
    public List<GdprConsentDto> Consents { get; set; } = [];
}

public sealed class GdprParentDto
{
    public string? Name { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? PostCode { get; set; }
    public string? City { get; set; }
    public string? Address { get; set; }
    public string? Relationship { get; set; }
    public string? IdNumber { get; set; }
    public DateTime? AnonymizedAt { get; set; }
}

public sealed class GdprBookingDto
{
    public string? Reference { get; set; }
    public string? ExamLanguage { get; set; }
    public DateTime? ExamDate { get; set; }
    public string? Status { get; set; }
}

public sealed class GdprBatchDto
{
    public string? Reference { get; set; }
    public string? Status { get; set; }
    /// <summary>
    /// DeclaredAmount and PaidAt are nullable, so a batch that has no declared amount or payment
    /// yet can still be exported.
    /// </summary>
    public int? DeclaredAmount { get; set; }
    public DateTime? PaidAt { get; set; }
    public string? BillingName { get; set; }
}

public sealed class GdprConsentDto
{
    public string? ConsentType { get; set; }
    public bool Granted { get; set; }
    public string? PolicyVersion { get; set; }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// The consent's IP address is kept as the string it was recorded with.
    /// </summary>
    public string? IpAddress { get; set; }
}

public sealed class GdprAnonymizeResultDto
{
    public int CandidateId { get; set; }
    /// <summary>
    /// The candidate, the parent and the already-anonymized case are reported as three separate
    /// flags, all false by default, so a caller must read each one.
    /// </summary>
    public bool CandidateAnonymized { get; set; }
    public bool ParentAnonymized { get; set; }
    public bool AlreadyAnonymized { get; set; }
    public DateTime? AnonymizedAt { get; set; }
}

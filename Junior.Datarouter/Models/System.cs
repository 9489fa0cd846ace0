/*
 * Entities for system records: per-document print offsets keyed by a string, audit rows of actor,
 * action and target, key/value runtime settings, consents linked optionally to a registration
 * batch, and published legal document versions.
 */
namespace Junior.Datarouter.Models;

/// <summary>Hardware margin offsets of one printed document type.</summary>
public class PrintLayout
{
    public int PrintLayoutId { get; set; }
    public string Key { get; set; } = "";
    public string? DisplayName { get; set; }
    /// <summary>
    /// Both offsets are doubles, so fractions of a millimetre can be stored.
    /// </summary>
    public double OffsetXmm { get; set; }
    public double OffsetYmm { get; set; }
    public double? LineFactor { get; set; }
    public DateTime UpdatedAt { get; set; }
}

public class AuditLog
{
    public int AuditLogId { get; set; }
    public DateTime TimestampUtc { get; set; }
    /// <summary>
    /// Actor can be null, since the acting-user header read in Program may be absent from a
    /// request.
    /// </summary>
    public string? Actor { get; set; }
    public string Action { get; set; } = "";
    public string? TargetType { get; set; }
    /// <summary>
    /// TargetId is a string, so ids of any key type can be logged.
    /// </summary>
    public string? TargetId { get; set; }
    public string? Context { get; set; }
}

/// <summary>A runtime key/value setting.</summary>
public class RuntimeSetting
{
    /// <summary>
    /// Key is the only identifying field; there is no numeric id.
    /// </summary>
    public string Key { get; set; } = "";
    public string? Value { get; set; }
}

/// <summary>A consent given (or refused) at registration, with the policy version accepted.</summary>
public class Consent
{
    public int ConsentId { get; set; }
    public string? ConsentType { get; set; }
    public bool Granted { get; set; }
    public string? PolicyVersion { get; set; }
    public string? SubjectName { get; set; }
    public string? SubjectEmail { get; set; }
    public string? IpAddress { get; set; }
    public string? UserAgent { get; set; }
    public DateTime CreatedAt { get; set; }
    public int? RegistrationBatchId { get; set; }
    public RegistrationBatch? RegistrationBatch { get; set; }
}

/// <summary>One published version of a legal document; (DocumentKey, Version) is unique.</summary>
public class LegalDocumentVersion
{
    public int LegalDocumentVersionId { get; set; }
    public string DocumentKey { get; set; } = "";
    public int Version { get; set; }
    public string Title { get; set; } = "";
    public string Body { get; set; } = "";
    public DateTime PublishedAt { get; set; }
    public string? PublishedBy { get; set; }
}

/*
 * Contracts for outgoing mail. Mail rules tie a trigger event to a recipient, subject, body and
 * attachment, and exist in a read form and an editable form. A message is enqueued into the outbox
 * with its attachments carried inline as bytes. The outbox monitor returns summary counters, a
 * filtered list and a single message's detail, and a separate request turns sending on or off.
 */
namespace Junior.Core.Contracts;

/// <summary>A mail rule: which event sends what to whom.</summary>
public sealed class MailRuleDto
{
    public int Id { get; set; }
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public string? TriggerEvent { get; set; }
    public string? Recipient { get; set; }
    public string? AttachmentType { get; set; }
    public bool IsEnabled { get; set; }
    /// <summary>
    /// IsSystem and UpdatedAt appear only on this read form. MailRuleSaveDto has no field for
    /// either, so a save request cannot carry them.
    /// </summary>
    public bool IsSystem { get; set; }
    public string? Subject { get; set; }
    public string? Body { get; set; }
    public string? AttachmentName { get; set; }
    public DateTime UpdatedAt { get; set; }
}

/// <summary>The editable fields of a mail rule.</summary>
public sealed class MailRuleSaveDto
{
    /// <summary>
    /// The save body has no Id, so the rule it updates has to be identified outside this object.
    /// Every text field is nullable, which lets a request omit any of them.
    /// </summary>
    public string? Key { get; set; }
    public string? Name { get; set; }
    public string? TriggerEvent { get; set; }
    public string? Recipient { get; set; }
    public string? AttachmentType { get; set; }
    public bool IsEnabled { get; set; }
    public string? Subject { get; set; }
    public string? Body { get; set; }
    public string? AttachmentName { get; set; }
}

/// <summary>One message to put into the outbox.</summary>
public sealed class EnqueueEmailItemDto
{
    public string? RuleKey { get; set; }
    /// <summary>
    /// To, Subject and Body default to "" rather than null, while RuleKey is nullable, so a message
    /// can be enqueued without naming a rule.
    /// </summary>
    public string To { get; set; } = "";
    public string? ToName { get; set; }
    public string Subject { get; set; } = "";
    public string Body { get; set; } = "";
    public bool IsHtml { get; set; }
    public List<EmailOutboxAttachmentDto> Attachments { get; set; } = [];
}

public sealed class EmailOutboxAttachmentDto
{
    public string FileName { get; set; } = "";
    public string ContentType { get; set; } = "";
    /// <summary>
    /// The whole attachment is held in memory as one byte array. The default is an empty array, not
    /// null.
    /// </summary>
    public byte[] Content { get; set; } = [];
}

/// <summary>The outbox monitor: the summary cards and the filtered list, newest first.</summary>
public sealed class EmailOutboxMonitorDto
{
    public EmailOutboxSummaryDto Summary { get; set; } = new();
    public List<EmailOutboxLogItemDto> Items { get; set; } = [];
    /// <summary>
    /// TotalMatching is kept apart from Items, so the count of all matching messages can be larger
    /// than the number of rows returned in Items.
    /// </summary>
    public int TotalMatching { get; set; }
}

public sealed class EmailOutboxSummaryDto
{
    public int Pending { get; set; }
    public int Retrying { get; set; }
    public int Stuck { get; set; }
    public int SentLast24h { get; set; }
    public DateTime? OldestPendingAt { get; set; }
    public bool SendingPaused { get; set; }
}

/// <summary>One outbox message in the list; Status is pending, retrying, stuck or sent.</summary>
public sealed class EmailOutboxLogItemDto
{
    public int Id { get; set; }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Status is a free string; the allowed values in the summary are not enforced by this type.
    /// </summary>
    public string Status { get; set; } = "";
    public int AttemptCount { get; set; }
    public string To { get; set; } = "";
    public string? ToName { get; set; }
    public string Subject { get; set; } = "";
    /// <summary>
    /// Only attachment names are listed here, not their content, which keeps the list rows small.
    /// </summary>
    public List<string> AttachmentNames { get; set; } = [];
    public string? LastError { get; set; }
    public string? RuleKey { get; set; }
}

public sealed class EmailOutboxDetailDto
{
    public string To { get; set; } = "";
    public string Subject { get; set; } = "";
    public string? RuleKey { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? SentAt { get; set; }
    public List<string> AttachmentNames { get; set; } = [];
    /// <summary>
    /// IsHtml tells whether Body is HTML or plain text.
    /// </summary>
    public bool IsHtml { get; set; }
    public string Body { get; set; } = "";
}

public sealed class EmailPauseRequest
{
    /// <summary>
    /// The request has only this flag: true pauses sending and false resumes it.
    /// </summary>
    public bool Paused { get; set; }
}

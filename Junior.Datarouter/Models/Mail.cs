namespace Junior.Datarouter.Models;

public class MailRule
{
    public int MailRuleId { get; set; }
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public string? TriggerEvent { get; set; }
    public string? Recipient { get; set; }
    public string? AttachmentType { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsSystem { get; set; }
    public string? Subject { get; set; }
    public string? Body { get; set; }
    public string? AttachmentName { get; set; }
    public DateTime UpdatedAt { get; set; }
}

/// <summary>
/// A queued message. Its status follows from the row: sent once SentAt is set, stuck when
/// AttemptCount reached the sender's limit, retrying after a failed attempt, else pending.
/// </summary>
public class EmailOutbox
{
    public int EmailOutboxId { get; set; }
    public string? RuleKey { get; set; }
    public string To { get; set; } = "";
    public string? ToName { get; set; }
    public string Subject { get; set; } = "";
    public string Body { get; set; } = "";
    public bool IsHtml { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? SentAt { get; set; }
    public int AttemptCount { get; set; }
    public string? LastError { get; set; }
    public ICollection<EmailOutboxAttachment> Attachments { get; set; } = new List<EmailOutboxAttachment>();
}

public class EmailOutboxAttachment
{
    public int EmailOutboxAttachmentId { get; set; }
    public int EmailOutboxId { get; set; }
    public EmailOutbox? EmailOutbox { get; set; }
    public string FileName { get; set; } = "";
    public string? ContentType { get; set; }
    /// <summary>May be emptied once the message is sent; the file name stays.</summary>
    public byte[]? Content { get; set; }
}

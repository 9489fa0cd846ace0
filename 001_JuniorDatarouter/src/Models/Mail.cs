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

public class EmailOutbox
{
    public int EmailOutboxId { get; set; }
    public string? RuleKey { get; set; }
    public string To { get; set; } = "";
    public DateTime? SentAt { get; set; }
    public ICollection<EmailOutboxAttachment> Attachments { get; set; } = new List<EmailOutboxAttachment>();
}

public class EmailOutboxAttachment
{
    public int EmailOutboxAttachmentId { get; set; }
    public int EmailOutboxId { get; set; }
    public EmailOutbox? EmailOutbox { get; set; }
    public string FileName { get; set; } = "";
    public string? ContentType { get; set; }
}

using System.Collections.Generic;

namespace Junior.Core.Email;

/// <summary>
/// Represents an outbound email message to be sent via an <see cref="IEmailSender"/> implementation.
/// </summary>
public sealed class EmailMessage
{
    /// <summary>
    /// The recipient's email address.
    /// </summary>
    public required string To { get; init; }

    /// <summary>
    /// The recipient's display name.
    /// </summary>
    public string? ToName { get; init; }

    /// <summary>
    /// Subject line of the email.
    /// </summary>
    public required string Subject { get; init; }

    /// <summary>
    /// Body of the email. Interpreted according to <see cref="IsHtml"/>.
    /// </summary>
    public required string Body { get; init; }

    /// <summary>
    /// Optional file attachments.
    /// </summary>
    public IReadOnlyList<EmailAttachment> Attachments { get; init; } = [];

    /// <summary>
    /// When true, <see cref="Body"/> is treated as HTML; otherwise it is plain text.
    /// </summary>
    public bool IsHtml { get; init; }
}

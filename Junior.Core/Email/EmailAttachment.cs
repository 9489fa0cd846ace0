namespace Junior.Core.Email;

/// <summary>
/// Represents a file attachment to an outbound email message.
/// </summary>
/// <param name="FileName">The file name presented to the recipient (e.g. "report.pdf").</param>
/// <param name="Content">The raw file bytes.</param>
/// <param name="ContentType">MIME content-type of the file; defaults to application/octet-stream.</param>
public sealed record EmailAttachment(
    string FileName,
    byte[] Content,
    string ContentType = "application/octet-stream");

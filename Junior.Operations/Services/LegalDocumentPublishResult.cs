using Junior.Core.Contracts;

namespace Junior.Operations.Services;

/// <summary>
/// Result of a legal-document publish attempt. Carries the
/// hydrated detail record on success, the API's error message on failure.
/// </summary>
public sealed record LegalDocumentPublishResult(LegalDocumentDto? Document, string? Error);

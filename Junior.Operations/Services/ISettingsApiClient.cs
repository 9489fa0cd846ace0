/*
 * Declares the calls behind the settings screens: reading and publishing versions of legal
 * documents, and viewing the e-mail outbox with its retry, cancel and pause actions.
 */
using Junior.Core.Contracts;

namespace Junior.Operations.Services;

/// <summary>The legal documents and the e-mail outbox, as the settings screens use them.</summary>
public interface ISettingsApiClient
{
    Task<List<LegalDocumentDto>> GetLegalDocumentsAsync();
    Task<List<LegalDocumentDto>> GetLegalDocumentVersionsAsync(string key);
    /// <summary>
    /// Publishing returns a result instead of throwing, so a refusal such as a stale version can be
    /// shown to the user.
    /// </summary>
    Task<LegalDocumentPublishResult> PublishLegalDocumentAsync(string key, LegalDocumentSaveDto document);

    Task<EmailOutboxMonitorDto> GetEmailOutboxAsync(string? status, string? q, string? ruleKey,
        DateTime? from, DateTime? to, int take);
    Task<EmailOutboxDetailDto?> GetEmailOutboxDetailAsync(int id);
    /// <summary>
    /// The bool results tell whether the server accepted the action.
    /// </summary>
    Task<bool> RetryEmailOutboxAsync(int id);
    Task<bool> CancelEmailOutboxAsync(int id);
    Task<bool> SetEmailSendingPausedAsync(bool paused);
}

using System.Net;
using System.Net.Http.Json;
using Junior.Core.Auth;
using Junior.Core.Contracts;
using Microsoft.AspNetCore.Components.Authorization;

namespace Junior.Operations.Services;

/// <summary>
/// <see cref="ISettingsApiClient"/>: the e-mail outbox through Junior.Settings (Settings:BaseUrl),
/// the legal documents from the datarouter. Every call names the signed-in user in
/// X-Acting-User, so the audit rows say who read or cancelled a message.
/// </summary>
public sealed class SettingsApiClient(HttpClient settings, IHttpClientFactory clients, AuthenticationStateProvider auth)
    : ISettingsApiClient
{
    /// <summary>The named client of the datarouter, which also serves <see cref="IJuniorApiClient"/>.</summary>
    public const string DatarouterClient = "datarouter";

    private HttpClient Datarouter => clients.CreateClient(DatarouterClient);

    public async Task<List<LegalDocumentDto>> GetLegalDocumentsAsync() =>
        await ReadAsync<List<LegalDocumentDto>>(Datarouter, "/api/legal-documents") ?? [];

    public async Task<List<LegalDocumentDto>> GetLegalDocumentVersionsAsync(string key) =>
        await ReadAsync<List<LegalDocumentDto>>(Datarouter, $"/api/legal-documents/{Uri.EscapeDataString(key)}/versions") ?? [];

    /// <summary>The published document, or the error code of the refusal (stale_version, missing_title, …).</summary>
    public async Task<LegalDocumentPublishResult> PublishLegalDocumentAsync(string key, LegalDocumentSaveDto document)
    {
        using var response = await SendAsync(Datarouter, HttpMethod.Post,
            $"/api/legal-documents/{Uri.EscapeDataString(key)}/versions", JsonContent.Create(document));
        return response.IsSuccessStatusCode
            ? new LegalDocumentPublishResult(await response.Content.ReadFromJsonAsync<LegalDocumentDto>(), null)
            : new LegalDocumentPublishResult(null, await ApiErrors.MessageAsync(response));
    }

    public async Task<EmailOutboxMonitorDto> GetEmailOutboxAsync(string? status, string? q, string? ruleKey,
        DateTime? from, DateTime? to, int take)
    {
        var query = new List<string> { $"take={take}" };
        if (!string.IsNullOrWhiteSpace(status)) query.Add("status=" + Uri.EscapeDataString(status));
        if (!string.IsNullOrWhiteSpace(q)) query.Add("q=" + Uri.EscapeDataString(q));
        if (!string.IsNullOrWhiteSpace(ruleKey)) query.Add("ruleKey=" + Uri.EscapeDataString(ruleKey));
        if (from.HasValue) query.Add($"from={from:yyyy-MM-dd}");
        if (to.HasValue) query.Add($"to={to:yyyy-MM-dd}");
        return await ReadAsync<EmailOutboxMonitorDto>(settings, "/api/system/email-outbox?" + string.Join('&', query)) ?? new();
    }

    public Task<EmailOutboxDetailDto?> GetEmailOutboxDetailAsync(int id) =>
        ReadAsync<EmailOutboxDetailDto>(settings, $"/api/system/email-outbox/{id}");

    public Task<bool> RetryEmailOutboxAsync(int id) =>
        OkAsync(HttpMethod.Post, $"/api/system/email-outbox/{id}/retry", null);

    public Task<bool> CancelEmailOutboxAsync(int id) =>
        OkAsync(HttpMethod.Delete, $"/api/system/email-outbox/{id}", null);

    public Task<bool> SetEmailSendingPausedAsync(bool paused) =>
        OkAsync(HttpMethod.Post, "/api/system/email-outbox/pause", JsonContent.Create(new EmailPauseRequest { Paused = paused }));

    /// <summary>The body of a successful GET, null for 404; any other refusal throws with its message.</summary>
    private async Task<T?> ReadAsync<T>(HttpClient http, string url)
    {
        using var response = await SendAsync(http, HttpMethod.Get, url, null);
        if (response.StatusCode == HttpStatusCode.NotFound) return default;
        await ApiErrors.EnsureOkAsync(response);
        return await response.Content.ReadFromJsonAsync<T>();
    }

    /// <summary>Retry, cancel and pause answer true or false; only a transport failure throws.</summary>
    private async Task<bool> OkAsync(HttpMethod method, string url, HttpContent? content)
    {
        using var response = await SendAsync(settings, method, url, content);
        return response.IsSuccessStatusCode;
    }

    private async Task<HttpResponseMessage> SendAsync(HttpClient http, HttpMethod method, string url, HttpContent? content)
    {
        var request = new HttpRequestMessage(method, url) { Content = content };
        var user = (await auth.GetAuthenticationStateAsync()).User.Identity;
        if (user is { IsAuthenticated: true, Name: { Length: > 0 } name })
            request.Headers.Add(ActingUserForwardingHandler.HeaderName, name);
        return await http.SendAsync(request);
    }
}

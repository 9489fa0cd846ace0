using System.Net;
using System.Net.Http.Json;
using Junior.Core.Contracts;

namespace Junior.Settings.Services;

/// <summary>
/// Proxies the outgoing mail queue of the datarouter module; every call throws
/// InvalidOperationException when no datarouter target is configured.
/// </summary>
public sealed class EmailOutboxService
{
	private const string DatarouterModule = "datarouter";

	private readonly IHttpClientFactory httpFactory;

	private readonly ModuleDirectory directory;

	public EmailOutboxService(IHttpClientFactory httpFactory, ModuleDirectory directory)
	{
		this.httpFactory = httpFactory;
		this.directory = directory;
	}

	public async Task<EmailOutboxMonitorDto> GetMonitorAsync(
			string? status,
			string? q,
			string? ruleKey,
			DateTime? from,
			DateTime? to,
			int take,
			CancellationToken ct)
	{
		// Only non-blank filters are sent; take is always sent, so the remote side never has to
		// default it.
		List<string> q2 = [];
		if (!string.IsNullOrWhiteSpace(value: status))
			q2.Add(item: "status=" + Uri.EscapeDataString(stringToEscape: status));
		if (!string.IsNullOrWhiteSpace(value: q))
			q2.Add(item: "q=" + Uri.EscapeDataString(stringToEscape: q));
		if (!string.IsNullOrWhiteSpace(value: ruleKey))
			q2.Add(item: "ruleKey=" + Uri.EscapeDataString(stringToEscape: ruleKey));
		// Dates go out as day only, so from=2024-03-05 14:30 is sent as from=2024-03-05 and the
		// time of day is dropped.
		if (from.HasValue)
			q2.Add(item: $"from={from:yyyy-MM-dd}");
		if (to.HasValue)
			q2.Add(item: $"to={to:yyyy-MM-dd}");
		q2.Add(item: $"take={take}");

		EmailOutboxMonitorDto? dto = await Client().GetFromJsonAsync<EmailOutboxMonitorDto>(
				requestUri: "/api/email-outbox/monitor?" + string.Join(separator: '&',
						values: q2), cancellationToken: ct);
		// An empty body yields an empty monitor rather than null, so callers never need a null
		// check.
		return dto ?? new();
	}

	public async Task<EmailOutboxDetailDto?> GetDetailAsync(int id, CancellationToken ct)
	{
		using HttpResponseMessage resp = await Client().GetAsync(
				requestUri: $"/api/email-outbox/{id}/detail", cancellationToken: ct);

		// A missing message maps to null; any other non-success status throws.
		if (resp.StatusCode == HttpStatusCode.NotFound)
			return null;
		resp.EnsureSuccessStatusCode();

		EmailOutboxDetailDto? detail =
				await resp.Content.ReadFromJsonAsync<EmailOutboxDetailDto>(
						cancellationToken: ct);
		return detail;
	}

	public async Task<bool> RetryAsync(int id, CancellationToken ct)
	{
		using HttpResponseMessage resp = await Client().PostAsync(
				requestUri: $"/api/email-outbox/{id}/retry", content: null,
				cancellationToken: ct);
		// Retry, cancel and pause report success only as a bool and never throw on an HTTP error
		// status.
		return resp.IsSuccessStatusCode;
	}

	public async Task<bool> CancelAsync(int id, CancellationToken ct)
	{
		using HttpResponseMessage resp = await Client().DeleteAsync(
				requestUri: $"/api/email-outbox/{id}", cancellationToken: ct);
		return resp.IsSuccessStatusCode;
	}

	public async Task<bool> SetPausedAsync(bool paused, CancellationToken ct)
	{
		using HttpResponseMessage resp = await Client().PostAsJsonAsync(
				requestUri: "/api/email-outbox/pause", value: new EmailPauseRequest {
						Paused = paused}, cancellationToken: ct);
		return resp.IsSuccessStatusCode;
	}

	private HttpClient Client()
	{
		ModuleTarget? target = directory.Find(name: DatarouterModule);
		if (target is null)
			throw new InvalidOperationException(
					message: "Datarouter module target is not configured.");
		return httpFactory.CreateClient(
				name: ModuleDirectory.ClientName(module: target.Name));
	}
}

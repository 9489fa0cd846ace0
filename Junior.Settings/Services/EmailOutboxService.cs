/*
 * Wraps the datarouter module's email-outbox HTTP API: a filtered monitor query, per-message
 * detail, retry, cancel and a global pause switch. Every call gets its HttpClient from Client(),
 * which looks up the datarouter entry in ModuleDirectory and throws if it is absent. A missing
 * configuration therefore surfaces on the first call, not at construction. Reads turn 404 into
 * null, and actions report success as a bool.
 */
using System.Net;
using System.Net.Http.Json;
using Junior.Core.Contracts;

namespace Junior.Settings.Services;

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
		// Only the filters that are set become query parameters, but take is always sent; status
		// "x y" with take 50 gives "status=x%20y&take=50".
		List<string> query = [];
		if (!string.IsNullOrWhiteSpace(status))
			query.Add("status=" + Uri.EscapeDataString(status));
		if (!string.IsNullOrWhiteSpace(q))
			query.Add("q=" + Uri.EscapeDataString(q));
		if (!string.IsNullOrWhiteSpace(ruleKey))
			query.Add("ruleKey=" + Uri.EscapeDataString(ruleKey));
		// Dates are sent as day only, so any time part of from or to is dropped.
		if (from.HasValue)
			query.Add($"from={from:yyyy-MM-dd}");
		if (to.HasValue)
			query.Add($"to={to:yyyy-MM-dd}");
		query.Add($"take={take}");

		EmailOutboxMonitorDto? dto = await Client().GetFromJsonAsync<EmailOutboxMonitorDto>(
				"/api/email-outbox/monitor?" + string.Join('&', query), ct);
		// A JSON null body yields an empty DTO instead of null.
		return dto ?? new();
	}

	public async Task<EmailOutboxDetailDto?> GetDetailAsync(int id, CancellationToken ct)
	{
		using HttpResponseMessage resp = await Client().GetAsync($"/api/email-outbox/{id}/detail", ct);

		// A missing message is reported as null, and any other non-success status throws
		// HttpRequestException.
		if (resp.StatusCode == HttpStatusCode.NotFound)
			return null;
		resp.EnsureSuccessStatusCode();

		return await resp.Content.ReadFromJsonAsync<EmailOutboxDetailDto>(ct);
	}

	public async Task<bool> RetryAsync(int id, CancellationToken ct)
	{
		using HttpResponseMessage resp = await Client().PostAsync(
				$"/api/email-outbox/{id}/retry", content: null, ct);
		// Failures come back as false rather than thrown, and the response body is ignored.
		return resp.IsSuccessStatusCode;
	}

	public async Task<bool> CancelAsync(int id, CancellationToken ct)
	{
		using HttpResponseMessage resp = await Client().DeleteAsync($"/api/email-outbox/{id}", ct);
		return resp.IsSuccessStatusCode;
	}

	public async Task<bool> SetPausedAsync(bool paused, CancellationToken ct)
	{
		using HttpResponseMessage resp = await Client().PostAsJsonAsync(
				"/api/email-outbox/pause", new EmailPauseRequest { Paused = paused }, ct);
		return resp.IsSuccessStatusCode;
	}

	private HttpClient Client()
	{
		ModuleTarget? target = directory.Find(DatarouterModule);
		if (target is null)
			throw new InvalidOperationException("Datarouter module target is not configured.");
		return httpFactory.CreateClient(ModuleDirectory.ClientName(target.Name));
	}
}

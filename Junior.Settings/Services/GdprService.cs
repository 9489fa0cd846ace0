/*
 * Client for the datarouter module's GDPR subject endpoints: search, preview, event history,
 * export and anonymize. Unlike the email-outbox and mail-rule services, Client() returns null when
 * the module is not configured, and each method then returns an empty list or null instead of
 * throwing. The two POST actions pass a 400 response through ThrowIfRejectedAsync, so its error
 * text reaches the caller as GdprRequestRejectedException; a 404 becomes null.
 */
using System.Net;
using System.Net.Http.Json;
using Junior.Core.Contracts;

namespace Junior.Settings.Services;

public sealed class GdprService
{
	private const string Module = "datarouter";

	private readonly IHttpClientFactory httpFactory;

	private readonly ModuleDirectory directory;

	public GdprService(IHttpClientFactory httpFactory, ModuleDirectory directory)
	{
		this.httpFactory = httpFactory;
		this.directory = directory;
	}

	public async Task<List<GdprSubjectSummaryDto>> SearchAsync(
			string? q,
			CancellationToken ct)
	{
		HttpClient? http = Client();
		if (http is null)
			return [];
		// A null q is sent as an empty q= parameter, so the key is always present.
		return await http.GetFromJsonAsync<List<GdprSubjectSummaryDto>>(
				"/api/gdpr/subjects?q=" + Uri.EscapeDataString(q ?? ""), ct) ?? [];
	}

	public async Task<GdprSubjectExportDto?> PreviewAsync(int id, CancellationToken ct)
	{
		HttpClient? http = Client();
		if (http is null)
			return null;
		using HttpResponseMessage resp = await http.GetAsync($"/api/gdpr/subjects/{id}", ct);

		if (resp.StatusCode == HttpStatusCode.NotFound)
			return null;
		resp.EnsureSuccessStatusCode();

		return await resp.Content.ReadFromJsonAsync<GdprSubjectExportDto>(ct);
	}

	public async Task<List<GdprSubjectEventDto>> HistoryAsync(int id, CancellationToken ct)
	{
		HttpClient? http = Client();
		if (http is null)
			return [];
		return await http.GetFromJsonAsync<List<GdprSubjectEventDto>>(
				$"/api/gdpr/subjects/{id}/history", ct) ?? [];
	}

	public async Task<GdprSubjectExportDto?> ExportAsync(
			int id,
			GdprActionRequest req,
			CancellationToken ct)
	{
		HttpClient? http = Client();
		if (http is null)
			return null;

		using HttpResponseMessage resp = await http.PostAsJsonAsync(
				$"/api/gdpr/subjects/{id}/export", req, ct);
		// The 404 check comes first and the 400 check runs before EnsureSuccessStatusCode, so a
		// rejection throws the specific exception rather than HttpRequestException.
		if (resp.StatusCode == HttpStatusCode.NotFound)
			return null;
		await ThrowIfRejectedAsync(resp, ct);
		resp.EnsureSuccessStatusCode();

		return await resp.Content.ReadFromJsonAsync<GdprSubjectExportDto>(ct);
	}

	public async Task<GdprAnonymizeResultDto?> AnonymizeAsync(
			int id,
			GdprActionRequest req,
			CancellationToken ct)
	{
		HttpClient? http = Client();
		if (http is null)
			return null;

		using HttpResponseMessage resp = await http.PostAsJsonAsync(
				$"/api/gdpr/subjects/{id}/anonymize", req, ct);
		if (resp.StatusCode == HttpStatusCode.NotFound)
			return null;
		await ThrowIfRejectedAsync(resp, ct);
		resp.EnsureSuccessStatusCode();

		return await resp.Content.ReadFromJsonAsync<GdprAnonymizeResultDto>(ct);
	}

	private static async Task ThrowIfRejectedAsync(
			HttpResponseMessage resp,
			CancellationToken ct)
	{
		if (resp.StatusCode != HttpStatusCode.BadRequest)
			return;

		// The body is read as a single Error field, and if it deserializes to null a fixed default
		// message is used.
		GdprGateError? error = await resp.Content.ReadFromJsonAsync<GdprGateError>(ct);
		throw new GdprRequestRejectedException(error?.Error ?? "A kérés elutasítva.");
	}

	private HttpClient? Client()
	{
		ModuleTarget? target = directory.Find(Module);
		return target is null
				? null
				: httpFactory.CreateClient(ModuleDirectory.ClientName(target.Name));
	}

	/// <summary>
	/// Shape of the 400 response body.
	/// </summary>
	private sealed record GdprGateError(string Error);
}

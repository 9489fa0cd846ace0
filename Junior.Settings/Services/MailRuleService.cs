/*
 * CRUD client for the datarouter module's mail rules. It resolves its HttpClient on every call and
 * throws InvalidOperationException when the module is not configured. Create and update return
 * null when the server rejects the input with 400, and update also returns null on 404. Any other
 * failure status throws, while delete reports success as a bool.
 */
using System.Net;
using System.Net.Http.Json;
using Junior.Core.Contracts;

namespace Junior.Settings.Services;

public sealed class MailRuleService
{
	private const string DatarouterModule = "datarouter";

	private readonly IHttpClientFactory httpFactory;

	private readonly ModuleDirectory directory;

	public MailRuleService(IHttpClientFactory httpFactory, ModuleDirectory directory)
	{
		this.httpFactory = httpFactory;
		this.directory = directory;
	}

	public async Task<List<MailRuleDto>> ListAsync(CancellationToken ct)
	{
		// A JSON null body is turned into an empty list.
		return await Client().GetFromJsonAsync<List<MailRuleDto>>("/api/mail-rules", ct) ?? [];
	}

	public async Task<MailRuleDto?> CreateAsync(MailRuleSaveDto dto, CancellationToken ct)
	{
		using HttpResponseMessage resp = await Client().PostAsJsonAsync("/api/mail-rules", dto, ct);

		if (resp.StatusCode == HttpStatusCode.BadRequest)
			return null;
		resp.EnsureSuccessStatusCode();

		return await resp.Content.ReadFromJsonAsync<MailRuleDto>(ct);
	}

	public async Task<MailRuleDto?> UpdateAsync(
			int id,
			MailRuleSaveDto dto,
			CancellationToken ct)
	{
		using HttpResponseMessage resp = await Client().PutAsJsonAsync($"/api/mail-rules/{id}", dto, ct);

		// Callers cannot tell a validation rejection from a missing rule, because both give null.
		if (resp.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.NotFound)
			return null;
		resp.EnsureSuccessStatusCode();

		return await resp.Content.ReadFromJsonAsync<MailRuleDto>(ct);
	}

	public async Task<bool> DeleteAsync(int id, CancellationToken ct)
	{
		using HttpResponseMessage resp = await Client().DeleteAsync($"/api/mail-rules/{id}", ct);
		// Any non-success status, including 404, gives false.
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

using System.Net;
using System.Net.Http.Json;
using Junior.Core.Contracts;

namespace Junior.Settings.Services;

/// <summary>
/// CRUD for mail routing rules on the datarouter module; throws InvalidOperationException when that
/// target is not configured.
/// </summary>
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
		List<MailRuleDto>? rules = await Client().GetFromJsonAsync<List<MailRuleDto>>(
				requestUri: "/api/mail-rules", cancellationToken: ct);
		return rules ?? [];
	}

	public async Task<MailRuleDto?> CreateAsync(MailRuleSaveDto dto, CancellationToken ct)
	{
		using HttpResponseMessage resp = await Client().PostAsJsonAsync(
				requestUri: "/api/mail-rules", value: dto, cancellationToken: ct);

		// A BadRequest is treated as a validation failure and returned as null, so callers cannot
		// tell it from an empty body.
		if (resp.StatusCode == HttpStatusCode.BadRequest)
			return null;
		resp.EnsureSuccessStatusCode();

		MailRuleDto? rule = await resp.Content.ReadFromJsonAsync<MailRuleDto>(
				cancellationToken: ct);
		return rule;
	}

	public async Task<MailRuleDto?> UpdateAsync(
			int id,
			MailRuleSaveDto dto,
			CancellationToken ct)
	{
		using HttpResponseMessage resp = await Client().PutAsJsonAsync(
				requestUri: $"/api/mail-rules/{id}", value: dto, cancellationToken: ct);

		// Validation failures and unknown ids both map to null here.
		if (resp.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.NotFound)
			return null;
		resp.EnsureSuccessStatusCode();

		MailRuleDto? rule = await resp.Content.ReadFromJsonAsync<MailRuleDto>(
				cancellationToken: ct);
		return rule;
	}

	public async Task<bool> DeleteAsync(int id, CancellationToken ct)
	{
		using HttpResponseMessage resp = await Client().DeleteAsync(
				requestUri: $"/api/mail-rules/{id}", cancellationToken: ct);
		// Any non-success status, including NotFound, returns false.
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

/*
 * Reads and writes rate-limit and security-policy settings on whichever module the caller names,
 * through that module's /api/runtime-config endpoints. An unknown module gives null rather than an
 * exception. A known module that answers with an error status makes the call throw.
 */
using System.Net.Http.Json;
using Junior.Core.Contracts;

namespace Junior.Settings.Services;

public sealed class RuntimeConfigService
{
	private readonly IHttpClientFactory httpFactory;

	private readonly ModuleDirectory directory;

	public RuntimeConfigService(IHttpClientFactory httpFactory, ModuleDirectory directory)
	{
		this.httpFactory = httpFactory;
		this.directory = directory;
	}

	public async Task<RateLimitConfigDto?> GetRateLimitsAsync(
			string module,
			CancellationToken ct)
	{
		HttpClient? http = ClientFor(module);
		if (http is null)
			return null;
		RateLimitConfigDto? dto = await http.GetFromJsonAsync<RateLimitConfigDto>(
				"/api/runtime-config/rate-limits", ct);
		// A JSON null body yields a default DTO, so a configured module never gets null here.
		return dto ?? new();
	}

	public async Task<RateLimitConfigDto?> SetRateLimitsAsync(
			string module,
			RateLimitConfigDto dto,
			CancellationToken ct)
	{
		HttpClient? http = ClientFor(module);
		if (http is null)
			return null;

		using HttpResponseMessage resp = await http.PutAsJsonAsync(
				"/api/runtime-config/rate-limits", dto, ct);
		resp.EnsureSuccessStatusCode();

		// An explicit Content-Length of 0 returns the submitted dto unchanged, while a body of
		// unknown length is still parsed as JSON.
		RateLimitConfigDto? updated = resp.Content.Headers.ContentLength == 0
				? null
				: await resp.Content.ReadFromJsonAsync<RateLimitConfigDto>(ct);
		return updated ?? dto;
	}

	public async Task<SecurityPolicyDto?> GetSecurityPolicyAsync(
			string module,
			CancellationToken ct)
	{
		HttpClient? http = ClientFor(module);
		if (http is null)
			return null;
		return await http.GetFromJsonAsync<SecurityPolicyDto>(
				"/api/runtime-config/security-policy", ct) ?? new();
	}

	public async Task<SecurityPolicyDto?> SetSecurityPolicyAsync(
			string module,
			SecurityPolicyDto dto,
			CancellationToken ct)
	{
		HttpClient? http = ClientFor(module);
		if (http is null)
			return null;

		using HttpResponseMessage resp = await http.PutAsJsonAsync(
				"/api/runtime-config/security-policy", dto, ct);
		resp.EnsureSuccessStatusCode();

		// Same empty-body rule as for rate limits: a zero-length reply falls back to the dto that
		// was sent.
		SecurityPolicyDto? updated = resp.Content.Headers.ContentLength == 0
				? null
				: await resp.Content.ReadFromJsonAsync<SecurityPolicyDto>(ct);
		return updated ?? dto;
	}

	private HttpClient? ClientFor(string module)
	{
		ModuleTarget? target = directory.Find(module);
		// The module name comes from the caller, and the lookup ignores case through
		// ModuleDirectory.Find.
		return target is null
				? null
				: httpFactory.CreateClient(ModuleDirectory.ClientName(target.Name));
	}
}

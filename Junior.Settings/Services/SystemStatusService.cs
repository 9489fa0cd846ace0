/*
 * Builds a system-wide health snapshot by probing each configured module's /healthz in parallel.
 * The results are listed after a fixed entry for this settings process itself. HTTP, JSON and
 * cancellation failures are recorded per module instead of thrown, so one unreachable module does
 * not fail the whole check.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using Junior.Core.Contracts;

namespace Junior.Settings.Services;

public sealed class SystemStatusService
{
	/// <summary>
	/// Captured once per process, no later than the first use of this type, and reported as this
	/// process's start time.
	/// </summary>
	private static readonly DateTime StartedAtUtc = DateTime.UtcNow;

	private readonly IHttpClientFactory httpFactory;

	private readonly ModuleDirectory directory;

	public SystemStatusService(IHttpClientFactory httpFactory, ModuleDirectory directory)
	{
		this.httpFactory = httpFactory;
		this.directory = directory;
	}

	public async Task<SystemStatusDto> CheckAsync(CancellationToken ct)
	{
		Task<ModuleStatusDto>[] probes = directory.Targets.Select(t => ProbeAsync(t, ct)).ToArray();
		// The probes run concurrently, and WhenAll returns the results in the same order as
		// directory.Targets.
		ModuleStatusDto[] statuses = await Task.WhenAll(probes);

		SystemStatusDto dto = new() {
				CheckedAtUtc = DateTime.UtcNow
		};
		dto.Modules.Add(Self());
		dto.Modules.AddRange(statuses);
		return dto;
	}

	private async Task<ModuleStatusDto> ProbeAsync(ModuleTarget target, CancellationToken ct)
	{
		ModuleStatusDto status = new() {
				Name = target.Name
		};
		HttpClient http = httpFactory.CreateClient(ModuleDirectory.ClientName(target.Name));
		Stopwatch watch = Stopwatch.StartNew();
		try
		{
			using HttpResponseMessage response = await http.GetAsync("/healthz", ct);
			watch.Stop();
			status.LatencyMs = (int)watch.ElapsedMilliseconds;
			// A non-success status records the code, for example "HTTP 503", but the latency is
			// still kept.
			if (!response.IsSuccessStatusCode)
			{
				status.Error = $"HTTP {(int)response.StatusCode}";
				return status;
			}

			HealthReportDto? report = await response.Content.ReadFromJsonAsync<HealthReportDto>(ct);
			// Reachable is set only after the body parses, so a JsonException leaves it unset and
			// stores its own error text.
			status.Reachable = true;
			status.Version = report?.Version;
			status.StartedAtUtc = report?.StartedAtUtc;
		}
		catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException
				or OperationCanceledException or JsonException)
		{
			status.Error = ex is HttpRequestException ? "nem elérhető" : ex is JsonException ? "hibás válasz" : "időtúllépés";
		}

		return status;
	}

	internal static ModuleStatusDto Self()
	{
		// The version prefers the informational version, then the assembly version, and then
		// "unknown".
		return new() {
				Name = "settings", Reachable = true, LatencyMs = 0,
				Version = Assembly.GetEntryAssembly()
						?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
						?? Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "unknown",
				StartedAtUtc = StartedAtUtc
		};
	}
}

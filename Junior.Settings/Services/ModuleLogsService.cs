/*
 * Serves recent log entries either from this process's own RecentLogBuffer, under the name
 * "settings", or by fetching /logs/recent from a configured module. Remote failures are not thrown
 * but are written to the DTO's Error field. A caller can then show one module's outage alongside
 * the others.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Junior.Core.Contracts;
using Junior.Core.Logging;
using Microsoft.Extensions.Logging;

namespace Junior.Settings.Services;

public sealed class ModuleLogsService
{
	public const string SelfName = "settings";

	private readonly IHttpClientFactory httpFactory;

	private readonly ModuleDirectory directory;

	private readonly RecentLogBuffer ownBuffer;

	public ModuleLogsService(
			IHttpClientFactory httpFactory,
			ModuleDirectory directory,
			RecentLogBuffer ownBuffer)
	{
		this.httpFactory = httpFactory;
		this.directory = directory;
		this.ownBuffer = ownBuffer;
	}

	/// <summary>
	/// Rebuilt on each read, with "settings" first and then every configured target in directory
	/// order.
	/// </summary>
	public IReadOnlyList<string> ModuleNames
	{
		get
		{
			List<string> names = new()
			{
				SelfName
			};
			names.AddRange(directory.Targets.Select(t => t.Name));
			return names.AsReadOnly();
		}
	}

	public async Task<ModuleLogsDto?> GetAsync(
			string module,
			string? minLevel,
			int take,
			CancellationToken ct)
	{
		if (string.Equals(module, SelfName, StringComparison.OrdinalIgnoreCase))
		{
			// A missing or unparseable minLevel means no floor here, whereas for remote modules
			// the raw string is forwarded as given.
			LogLevel? floor = Enum.TryParse(minLevel, ignoreCase: true, out LogLevel level) ? level : null;
			return new() { Module = SelfName, Entries = ownBuffer.Snapshot(floor, take) };
		}

		ModuleTarget? target = directory.Find(module);
		// An unknown module name gives null, which differs from a known module that answers with
		// an error.
		if (target is null)
			return null;

		ModuleLogsDto result = new() {
				Module = target.Name
		};
		HttpClient http = httpFactory.CreateClient(ModuleDirectory.ClientName(target.Name));
		try
		{
			string query = $"/logs/recent?take={take}" + (minLevel is { Length: > 0 }
					? "&minLevel=" + Uri.EscapeDataString(minLevel)
					: "");
			result.Entries = await http.GetFromJsonAsync<List<LogEntryDto>>(query, ct) ?? [];
		}
		catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException
				or OperationCanceledException or JsonException)
		{
			// HTTP failures, malformed JSON and cancellations each map to their own fixed message.
			result.Error = ex is HttpRequestException ? "nem elérhető" : ex is JsonException ? "hibás válasz" : "időtúllépés";
		}

		return result;
	}
}

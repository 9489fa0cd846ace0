/*
 * Reads the downstream module list from the Modules configuration section once, at construction.
 * The settings services use it to look modules up by name and to derive each module's HttpClient
 * name.
 */
using Microsoft.Extensions.Configuration;

namespace Junior.Settings.Services;

public sealed class ModuleTarget
{
	public string Name { get; set; } = "";

	public string BaseUrl { get; set; } = "";

	public string Audience { get; set; } = "";
}

public sealed class ModuleDirectory
{
	public const string SectionName = "Modules";

	private readonly List<ModuleTarget> _targets;

	public ModuleDirectory(IConfiguration config)
	{
		List<ModuleTarget> targets = config.GetSection(SectionName).Get<List<ModuleTarget>>() ?? [];
		// Entries missing a name, base URL or audience are dropped, so Find never returns a partly
		// configured target.
		_targets = targets.Where(t => t.Name.Length > 0 && t.BaseUrl.Length > 0
				&& t.Audience.Length > 0).ToList();
	}

	public IReadOnlyList<ModuleTarget> Targets => _targets;

	public ModuleTarget? Find(string name)
	{
		// The match ignores case, and with duplicate names the first entry wins.
		return _targets.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
	}

	public static string ClientName(string module)
	{
		// Callers pass target.Name, so the configured casing is kept: "Datarouter" gives
		// "module-Datarouter".
		return "module-" + module;
	}
}

using System.Net.Http.Json;
using System.Text.Json;
using Junior.Core.Contracts;
using Junior.Core.Hosting;
using Microsoft.Extensions.Configuration;

namespace Junior.Settings.Services;

/// <summary>
/// A "Junior rendszer" modal-jainak adatforrása. A modulok /changelog válaszait
/// és a Settings saját changelogját fűzi össze. Minden hívásnál frissen kérdezi
/// le a modulokat, nincs gyorsítótár.
/// </summary>
public sealed class ChangelogAggregatorService
{
    private readonly IHttpClientFactory _httpFactory;
    private readonly ModuleDirectory _directory;
    private readonly IConfiguration _config;

    public ChangelogAggregatorService(IHttpClientFactory httpFactory, ModuleDirectory directory, IConfiguration config)
    {
        _httpFactory = httpFactory;
        _directory = directory;
        _config = config;
    }

    public async Task<SystemChangelogDto> GetAsync(CancellationToken ct)
    {
        // A rendszer-kiadás a konfigurációból jön.
        SystemChangelogDto result = new() { SystemRelease = _config["System:Release"] ?? "" };

        // Saját changelog: helyben olvasva, HTTP-hívás nélkül.
        Dictionary<string, ModuleChangelogDto?> byModule = new(StringComparer.OrdinalIgnoreCase)
        {
            ["settings"] = ChangelogEndpoint.Read("settings"),
        };

        // Modules are queried one after another, so a slow module delays all the modules after it.
        foreach (ModuleTarget target in _directory.Targets)
        {
            // Each module has its own named client, configured elsewhere with that module's
            // address and settings.
            HttpClient client = _httpFactory.CreateClient(ModuleDirectory.ClientName(target.Name));
            try
            {
                // A JSON null body gives null here, and the module is then left out of the
                // overview.
                ModuleChangelogDto? dto = await client.GetFromJsonAsync<ModuleChangelogDto>("/changelog", ct);
                if (dto != null)
                {
                    // Keys ignore case, so a target named "Settings" replaces the locally read
                    // entry.
                    byModule[target.Name] = dto;
                }
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or OperationCanceledException or JsonException)
            {
                // Egy modul hibás válasza nem boríthatja az egész összefűzést:
                // a modal szekciója jelzi a hibát.
                byModule[target.Name] = new ModuleChangelogDto
                {
                    Module = target.Name, Error = ex is HttpRequestException ? "nem elérhető" : ex is JsonException ? "hibás válasz" : "időtúllépés",
                };
            }
        }

        // Modules named in ChangelogModules.Order come first, in that order; any others follow in
        // dictionary order. The second group filters on each DTO's Module value, not on its
        // dictionary key.
        result.Modules =
        [
            .. ChangelogModules.Order.Where(byModule.ContainsKey).Select(m => byModule[m]!),
            .. byModule.Values.Where(m => !ChangelogModules.Order.Contains(m!.Module, StringComparer.OrdinalIgnoreCase)).Select(m => m!),
        ];

        return result;
    }
}

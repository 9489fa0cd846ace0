/*
 * Maps GET /system/routing, which reports the component name, the base URLs of the configured
 * datarouter, settings and finance systems and of each Modules entry, and the app's API-style
 * routes. Targets are read from IConfiguration on each request. ApiEndpoints scans the
 * EndpointDataSource, keeps only paths under ApiPrefixes, removes duplicates and sorts the result.
 */
using Junior.Core.Contracts;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;

namespace Junior.Core.Hosting;

/// <summary>
/// A GET /system/routing végpont-leképezője — a konfigurált célrendszerek és modulok
/// címei, valamint a komponens API-végpontjai.
/// </summary>
public static class RoutingEndpoint
{
    public static IEndpointConventionBuilder MapRoutingInfo(this IEndpointRouteBuilder app, string component)
    {
        return app.MapGet("/system/routing",
            (IConfiguration config, EndpointDataSource endpoints) =>
            {
                var targets = new List<RoutingTargetDto>();
                // Adds a target only when its section has a non-blank BaseUrl, so systems without
                // one are left out.
                void system(string name, string section)
                {
                    var b = config[$"{section}:BaseUrl"];
                    if (!string.IsNullOrWhiteSpace(b))
                        targets.Add(new RoutingTargetDto { Name = name, BaseUrl = b });
                }
                system("datarouter", "Datarouter");
                system("settings", "Settings");
                system("finance", "Finance");
                // A Modules entry needs both Name and BaseUrl; if either is blank, the entry is
                // skipped without an error.
                foreach (var s in config.GetSection("Modules").GetChildren())
                {
                    var name = s["Name"];
                    var baseUrl = s["BaseUrl"];
                    if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(baseUrl))
                        targets.Add(new RoutingTargetDto { Name = name, BaseUrl = baseUrl });
                }
                return Results.Ok(new RoutingInfoDto
                {
                    Component = component,
                    Targets = targets,
                    Endpoints = ApiEndpoints(endpoints)
                });
            });
    }

    /// <summary>Az /api* és belső végpontok listája (metódusok + útvonal), ismétlődés
    /// nélkül, útvonal szerint rendezve (<see cref="RouteInfoDto.Path"/>).</summary>
    public static List<RouteInfoDto> ApiEndpoints(EndpointDataSource source)
    {
        // Csak az ismert API-előtagú végpontokat adja vissza, statikus fájlokat nem
        var list = new List<RouteInfoDto>();
        foreach (var re in source.Endpoints.OfType<RouteEndpoint>())
        {
            var raw = re.RoutePattern.RawText;
            if (string.IsNullOrEmpty(raw)) continue;
            // Route patterns may lack a leading slash, so "api/x" becomes "/api/x" before the
            // prefix test and the sort.
            var path = raw.StartsWith('/') ? raw : "/" + raw;
            // The test is a case-insensitive plain prefix match, so "/API/items" and "/systemx"
            // both pass.
            if (!ApiPrefixes.Any(p => path.StartsWith(p, StringComparison.OrdinalIgnoreCase)))
                continue;
            // A route with no method metadata, or an empty method list, is reported as ANY; a
            // GET+HEAD route gives "GET,HEAD".
            var methods = re.Metadata.GetMetadata<HttpMethodMetadata>()?.HttpMethods;
            list.Add(new RouteInfoDto
            {
                Methods = methods is { Count: > 0 } ? string.Join(",", methods) : "ANY",
                Path = path
            });
        }
        // Grouping on "methods path" keeps one copy of a route registered more than once; sorting
        // then puts "GET /api/a" before "POST /api/a".
        return list
            .GroupBy(r => r.Methods + " " + r.Path).Select(g => g.First())
            .OrderBy(r => r.Path).ThenBy(r => r.Methods)
            .ToList();
    }

    private static readonly string[] ApiPrefixes =
        { "/api", "/system", "/healthz", "/logs", "/exams", "/certificates", "/print-test" };
}

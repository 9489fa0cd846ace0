using System.Net.Http.Json;
using System.Text.Json;
using Junior.Core.Contracts;
using Junior.Core.Hosting;
using Microsoft.AspNetCore.Routing;

namespace Junior.Settings.Services;

/// <summary>The disclosed system map: every module's routing registration.
/// All modules are referenced (through <see cref="ModuleDirectory"/>), and each
/// one's <c>GET /system/routing</c> is queried over its facade HTTP client.
/// An unreachable module degrades to an un-reachable node rather than failing the map.
/// Settings' own registration is read locally.</summary>
public sealed class TopologyService
{
    private readonly IHttpClientFactory httpFactory;
    private readonly ModuleDirectory directory;
    private readonly EndpointDataSource endpoints;

    public TopologyService(IHttpClientFactory httpFactory, ModuleDirectory directory, EndpointDataSource endpoints)
    {
        this.httpFactory = httpFactory;
        this.directory = directory;
        this.endpoints = endpoints;
    }

    public async Task<SystemTopologyDto> BuildAsync(CancellationToken ct)
    {
        // All module requests run at once, and the awaited array keeps the order of
        // directory.Targets.
        var nodes = await Task.WhenAll(directory.Targets.Select(t => FetchAsync(t, ct)));
        var map = new SystemTopologyDto { CheckedAtUtc = DateTime.UtcNow };
        // The settings node is always first in the map and is built from local endpoint data, so
        // it needs no HTTP call.
        map.Nodes.Add(new TopologyNodeDto
        {
            Module = "settings",
            Reachable = true,
            Targets = directory.Targets.Select(t => new RoutingTargetDto { Name = t.Name, BaseUrl = t.BaseUrl }).ToList(),
            Endpoints = RoutingEndpoint.ApiEndpoints(endpoints),
        });
        map.Nodes.AddRange(nodes);
        return map;
    }

    private async Task<TopologyNodeDto> FetchAsync(ModuleTarget target, CancellationToken ct)
    {
        // Reachable stays false unless the GET succeeds, so a failed node reports only Module and
        // Error.
        var node = new TopologyNodeDto { Module = target.Name };
        var client = httpFactory.CreateClient(ModuleDirectory.ClientName(target.Name));
        try
        {
            var info = await client.GetFromJsonAsync<RoutingInfoDto>("/system/routing", ct);
            node.Reachable = true;
            // A JSON null body still counts as reachable, with empty target and endpoint lists.
            node.Targets = info?.Targets ?? [];
            node.Endpoints = info?.Endpoints ?? [];
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or OperationCanceledException or JsonException)
        {
            // Transport failures, malformed bodies and cancellations each get their own message.
            node.Error = ex is HttpRequestException ? "nem elérhető" : ex is JsonException ? "hibás válasz" : "időtúllépés";
        }
        return node;
    }
}

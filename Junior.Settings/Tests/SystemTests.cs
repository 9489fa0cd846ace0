/*
 * Tests Settings' system endpoints, which gather status, topology, module list, changelog, logs
 * and per-module runtime settings from Settings itself and from the datarouter, along with
 * Settings' own hosting endpoints. Most tests use the shared fixture. The last two start their own
 * SettingsHost whose datarouter client goes through a local handler: one handler throws on every
 * request, the other answers reads with plain text and writes with no body. Both check that these
 * failures come back as per-module error strings instead of exceptions.
 */
using System.Net;
using System.Net.Http.Json;
using Junior.Core.Contracts;
using Junior.Settings.Services;

namespace Junior.Settings.Tests;

public sealed class SystemTests(SystemFixture system) : IClassFixture<SystemFixture>
{
    /// <summary>
    /// No acting user is given, so the client only carries the component token.
    /// </summary>
    private HttpClient Http => system.Settings.Client();

    [Fact]
    public async Task Status_topology_and_changelog_cover_settings_and_the_datarouter()
    {
        var status = await Http.GetFromJsonAsync<SystemStatusDto>("/api/system/status");
        var topology = await Http.GetFromJsonAsync<SystemTopologyDto>("/api/system/topology");
        var modules = await Http.GetFromJsonAsync<List<string>>("/api/system/modules");
        var changelog = await Http.GetFromJsonAsync<SystemChangelogDto>("/api/system/changelog");

        // Settings is listed first and the datarouter second, and the later tests rely on index 1
        // being the datarouter.
        Assert.Equal([("settings", true), ("datarouter", true)], status!.Modules.Select(m => (m.Name, m.Reachable)));
        Assert.NotNull(status.Modules[1].Version);
        Assert.Equal(["settings", "datarouter"], topology!.Nodes.Select(n => n.Module));
        // Endpoint paths are reported as route templates, constraint included.
        Assert.Contains(topology.Nodes[0].Endpoints, e => e.Path == "/api/system/mail-rules/{id:int}");
        Assert.Contains(topology.Nodes[1].Endpoints, e => e.Path == "/api/email-outbox/monitor");
        Assert.Equal(["settings", "datarouter"], modules);
        Assert.Equal("2026.12", changelog!.SystemRelease);
        Assert.Equal(["settings", "datarouter"], changelog.Modules.Select(m => m.Module));
    }

    [Fact]
    public async Task Own_hosting_endpoints_answer()
    {
        var health = await Http.GetFromJsonAsync<HealthReportDto>("/healthz");
        var routing = await Http.GetFromJsonAsync<RoutingInfoDto>("/system/routing");
        var changelog = await Http.GetFromJsonAsync<ModuleChangelogDto>("/changelog");
        var logs = await Http.GetAsync("/logs/recent");

        Assert.Equal("settings", health!.Component);
        // The datarouter is the only routing target.
        Assert.Equal(["datarouter"], routing!.Targets.Select(t => t.Name));
        Assert.Equal("settings", changelog!.Module);
        Assert.Equal(HttpStatusCode.OK, logs.StatusCode);
        // CHANGELOG.md is embedded as a resource in the Settings assembly.
        Assert.Contains(typeof(ModuleDirectory).Assembly.GetManifestResourceNames(), n => n.EndsWith("CHANGELOG.md"));
        // CreateClient adds no token handler, so even /healthz answers 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await system.Settings.CreateClient().GetAsync("/healthz")).StatusCode);
    }

    [Fact]
    public async Task Logs_come_from_the_own_buffer_or_the_module()
    {
        // take=3 caps the entries, and the host has logged at least one by then.
        var own = await Http.GetFromJsonAsync<ModuleLogsDto>("/api/system/logs/settings?take=3");
        // minLevel=Trace lets any datarouter entry count; a null Error means the fetch succeeded.
        var datarouter = await Http.GetFromJsonAsync<ModuleLogsDto>("/api/system/logs/datarouter?take=3&minLevel=Trace");
        // A module name Settings does not know answers 404.
        var unknown = await Http.GetAsync("/api/system/logs/finance");

        Assert.Equal("settings", own!.Module);
        Assert.InRange(own.Entries.Count, 1, 3);
        Assert.Null(datarouter!.Error);
        Assert.InRange(datarouter.Entries.Count, 1, 3);
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
    }

    [Fact]
    public async Task Runtime_config_is_stored_per_module()
    {
        // Both settings are written for the datarouter and then read back unchanged.
        var limits = await Http.PutAsJsonAsync("/api/system/rate-limits/datarouter", new RateLimitConfigDto { PermitLimit = 100, WindowSeconds = 60 });
        var policy = await Http.PutAsJsonAsync("/api/system/security-policy/datarouter", new SecurityPolicyDto { MaxFailedAttempts = 5, LockoutMinutes = 15 });

        Assert.Equal(HttpStatusCode.OK, limits.StatusCode);
        Assert.Equal(HttpStatusCode.OK, policy.StatusCode);
        var readLimits = await Http.GetFromJsonAsync<RateLimitConfigDto>("/api/system/rate-limits/datarouter");
        var readPolicy = await Http.GetFromJsonAsync<SecurityPolicyDto>("/api/system/security-policy/datarouter");
        Assert.Equal((100, 60), (readLimits!.PermitLimit, readLimits.WindowSeconds));
        Assert.Equal((5, 15), (readPolicy!.MaxFailedAttempts, readPolicy.LockoutMinutes));
        // An unknown module answers 404 for reads and for writes.
        Assert.Equal(HttpStatusCode.NotFound, (await Http.GetAsync("/api/system/security-policy/finance")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Http.PutAsJsonAsync("/api/system/rate-limits/finance", new RateLimitConfigDto())).StatusCode);
    }

    [Fact]
    public async Task An_unreachable_module_is_reported_not_thrown()
    {
        // Every datarouter call from this host throws, and the using statement disposes the host
        // at the end of the test.
        using var settings = new SettingsHost(() => new Unreachable());
        var http = settings.Client();

        var status = await http.GetFromJsonAsync<SystemStatusDto>("/api/system/status");
        var topology = await http.GetFromJsonAsync<SystemTopologyDto>("/api/system/topology");
        var logs = await http.GetFromJsonAsync<ModuleLogsDto>("/api/system/logs/datarouter");
        var changelog = await http.GetFromJsonAsync<SystemChangelogDto>("/api/system/changelog");

        // Index 1 is the datarouter; a refused connection is reported as "nem elérhető".
        Assert.Equal((false, "nem elérhető"), (status!.Modules[1].Reachable, status.Modules[1].Error));
        Assert.Equal("nem elérhető", topology!.Nodes[1].Error);
        Assert.Equal("nem elérhető", logs!.Error);
        Assert.Equal("nem elérhető", changelog!.Modules[1].Error);
    }

    [Fact]
    public async Task A_module_answering_malformed_or_empty_bodies_is_reported_not_thrown()
    {
        // Reads from this host get text instead of JSON, and writes get empty 204 responses.
        using var settings = new SettingsHost(() => new Garbled());
        var http = settings.Client();

        var status = await http.GetFromJsonAsync<SystemStatusDto>("/api/system/status");
        var topology = await http.GetFromJsonAsync<SystemTopologyDto>("/api/system/topology");
        var logs = await http.GetFromJsonAsync<ModuleLogsDto>("/api/system/logs/datarouter");
        var changelog = await http.GetFromJsonAsync<SystemChangelogDto>("/api/system/changelog");
        var limits = await http.PutAsJsonAsync("/api/system/rate-limits/datarouter", new RateLimitConfigDto { PermitLimit = 7, WindowSeconds = 30 });
        var policy = await http.PutAsJsonAsync("/api/system/security-policy/datarouter", new SecurityPolicyDto { MaxFailedAttempts = 3, LockoutMinutes = 10 });

        // An unparsable body is reported as "hibás válasz" instead of "nem elérhető".
        Assert.Equal((false, "hibás válasz"), (status!.Modules[1].Reachable, status.Modules[1].Error));
        Assert.Equal("hibás válasz", topology!.Nodes[1].Error);
        Assert.Equal("hibás válasz", logs!.Error);
        Assert.Equal("hibás válasz", changelog!.Modules[1].Error);
        // When the module answers a write with no body, the response still returns the submitted
        // values, 7 and 3.
        Assert.Equal(7, (await limits.Content.ReadFromJsonAsync<RateLimitConfigDto>())!.PermitLimit);
        Assert.Equal(3, (await policy.Content.ReadFromJsonAsync<SecurityPolicyDto>())!.MaxFailedAttempts);
    }

    /// <summary>A module that answers reads with plain text and accepts writes with no body.</summary>
    private sealed class Garbled : HttpMessageHandler
    {
        /// <summary>
        /// GET answers 200 with the plain text "OK", which is not the JSON callers expect; every
        /// other method answers 204 with no content.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
            Task.FromResult(request.Method == HttpMethod.Get
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("OK") }
                : new HttpResponseMessage(HttpStatusCode.NoContent));
    }

    /// <summary>
    /// Every request fails the way a refused connection does.
    /// </summary>
    private sealed class Unreachable : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
            throw new HttpRequestException("Connection refused");
    }
}

/*
 * Checks the datarouter's hosting surface on the shared DatarouterHost: the informational
 * endpoints, refusal of calls that lack a token for this component, and that a second run of the
 * migrations bundle on the migrated file changes nothing.
 */
using System.Net;
using System.Net.Http.Json;
using Junior.Core.Contracts;
using Junior.Datarouter.Data;
using Microsoft.EntityFrameworkCore;

namespace Junior.Datarouter.Tests;

public sealed class HostingTests(DatarouterHost host) : IClassFixture<DatarouterHost>
{
    [Fact]
    public async Task Hosting_endpoints_describe_the_datarouter()
    {
        var http = host.Client();

        var health = await http.GetFromJsonAsync<HealthReportDto>("/healthz");
        var changelog = await http.GetFromJsonAsync<ModuleChangelogDto>("/changelog");
        var routing = await http.GetFromJsonAsync<RoutingInfoDto>("/system/routing");
        var logs = await http.GetFromJsonAsync<List<LogEntryDto>>("/logs/recent?take=5");

        Assert.Equal("datarouter", health!.Component);
        // The endpoint reads the entry assembly, which under test is the test host.
        Assert.Equal("datarouter", changelog!.Module);
        // The changelog must still be embedded in the datarouter's own assembly.
        Assert.Contains(typeof(JuniorDbContext).Assembly.GetManifestResourceNames(), n => n.EndsWith("CHANGELOG.md"));
        Assert.Contains(routing!.Endpoints, e => e is { Methods: "POST", Path: "/api/gdpr/subjects/{id:int}/anonymize" });
        // At least one log entry is expected, and take=5 caps the list at five.
        Assert.InRange(logs!.Count, 1, 5);
    }

    [Fact]
    public async Task Calls_without_a_token_for_the_datarouter_are_refused()
    {
        var anonymous = await host.CreateClient().GetAsync("/api/legal-documents");
        // A valid token minted for the settings audience is still refused, so the audience is
        // checked as well as the signature.
        var otherAudience = await host.Client(audience: "junior-settings").GetAsync("/api/legal-documents");

        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, otherAudience.StatusCode);
    }

    [Fact]
    public void Second_bundle_run_applies_nothing()
    {
        using var db = host.Db();
        var before = db.Database.GetAppliedMigrations().ToList();

        // Exit code 0 and an unchanged migration list show that nothing was applied; the row
        // counts of 8 exam groups and 4 mail rules show that no seed data was duplicated.
        Assert.Equal(0, DatarouterHost.RunBundle(host.DatabaseFile));
        Assert.Equal(before, db.Database.GetAppliedMigrations());
        Assert.Equal(8, db.ExamGroups.Count());
        Assert.Equal(4, db.MailRules.Count());
    }
}

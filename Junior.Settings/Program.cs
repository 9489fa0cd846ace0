/*
 * Configures and runs the settings web service. It sets up component authentication, a recent-log
 * buffer and one named HttpClient per configured module target, then maps endpoints under
 * /api/system that hand work to singleton services. Each outgoing client call passes through a
 * component-token handler for that target's audience, then a handler that forwards the acting
 * user. The endpoint lambdas turn service results into HTTP codes: null becomes 404 (400 when
 * creating a mail rule), false from a changing call becomes 409, and a rejected GDPR request
 * becomes 400 with its message.
 */
using Junior.Core.Auth;
using Junior.Core.Hosting;
using Junior.Core.Logging;
using Junior.Core.Contracts;
using Junior.Settings.Services;

var builder = WebApplication.CreateBuilder(args);
builder.AddRecentLogs(RecentLogBuffer.DefaultCapacity);
builder.AddComponentAuth("junior-settings", true);

// A missing config section makes Get return null, so defaults are used instead. Registering this
// one instance means DI consumers and every token handler built below share the same options
// object.
var componentAuth =
    builder.Configuration.GetSection(ComponentAuthOptions.SectionName).Get<ComponentAuthOptions>()
    ?? new ComponentAuthOptions();
builder.Services.AddSingleton(componentAuth);
builder.Services.AddHttpContextAccessor();
// Registered as transient because the client factory resolves a fresh instance for each handler
// pipeline it builds.
builder.Services.AddTransient<ActingUserForwardingHandler>();
var directory = new ModuleDirectory(builder.Configuration);
builder.Services.AddSingleton(directory);

// Each target gets its own named client, and later code looks it up through the same ClientName
// mapping. Two targets whose names map to the same client name would configure one client twice.
foreach (var target in directory.Targets)
{
    var audience = target.Audience;
    // The configure lambda runs when a client is created, not at startup, so a malformed BaseUrl
    // throws on first use of that target's client.
    builder.Services.AddHttpClient(ModuleDirectory.ClientName(target.Name), c =>
        {
            c.BaseAddress = new Uri(target.BaseUrl);
            c.Timeout = TimeSpan.FromSeconds(5);
        })
        .AddHttpMessageHandler(() => new ComponentTokenHandler(componentAuth, audience))
        .AddHttpMessageHandler<ActingUserForwardingHandler>();
}

builder.Services.AddSingleton<SystemStatusService>();
builder.Services.AddSingleton<ModuleLogsService>();
builder.Services.AddSingleton<TopologyService>();
builder.Services.AddSingleton<RuntimeConfigService>();
builder.Services.AddSingleton<GdprService>();
builder.Services.AddSingleton<ChangelogAggregatorService>();
builder.Services.AddSingleton<MailRuleService>();
builder.Services.AddSingleton<EmailOutboxService>();
var app = builder.Build();

// Authentication must precede authorization so that the user is known before policies are checked.
app.UseAuthentication();
app.UseAuthorization();

app.MapHealthz("settings", false);
app.MapRecentLogs();
app.MapModuleChangelog("settings");
app.MapRoutingInfo("settings");
app.MapGet("/api/system/status", async (SystemStatusService status, CancellationToken ct) =>
    Results.Ok(await status.CheckAsync(ct)));
app.MapGet("/api/system/topology", async (TopologyService topo, CancellationToken ct) =>
    Results.Ok(await topo.BuildAsync(ct)));
app.MapGet("/api/system/modules", (ModuleLogsService logs) =>
    Results.Ok(logs.ModuleNames));
app.MapGet("/api/system/changelog", async (ChangelogAggregatorService changelog, CancellationToken ct) =>
    Results.Ok(await changelog.GetAsync(ct)));
app.MapGet("/api/system/logs/{module}", async (string module, string? minLevel, int? take,
    ModuleLogsService logs, CancellationToken ct) =>
{
    // When take is missing it defaults to 200, and the value is always kept between 1 and the
    // buffer capacity. For example, take=0 becomes 1 and take=100000 becomes DefaultCapacity. A
    // null result, such as for an unknown module, becomes 404.
    var result = await logs.GetAsync(module, minLevel, Math.Clamp(take ?? 200, 1, RecentLogBuffer.DefaultCapacity), ct);
    return result is null ? Results.NotFound() : Results.Ok(result);
});
app.MapGet("/api/system/rate-limits/{module}", async (string module, RuntimeConfigService cfg, CancellationToken ct) =>
{
    var r = await cfg.GetRateLimitsAsync(module, ct);
    return r is null ? Results.NotFound() : Results.Ok(r);
});
// The PUT returns 404 when the service yields null, so callers cannot tell an unknown module from
// any other null outcome.
app.MapPut("/api/system/rate-limits/{module}", async (string module, RateLimitConfigDto dto,
    RuntimeConfigService cfg, CancellationToken ct) =>
{
    var r = await cfg.SetRateLimitsAsync(module, dto, ct);
    return r is null ? Results.NotFound() : Results.Ok(r);
});
app.MapGet("/api/system/security-policy/{module}", async (string module, RuntimeConfigService cfg, CancellationToken ct) =>
{
    var r = await cfg.GetSecurityPolicyAsync(module, ct);
    return r is null ? Results.NotFound() : Results.Ok(r);
});
app.MapPut("/api/system/security-policy/{module}", async (string module, SecurityPolicyDto dto,
    RuntimeConfigService cfg, CancellationToken ct) =>
{
    var r = await cfg.SetSecurityPolicyAsync(module, dto, ct);
    return r is null ? Results.NotFound() : Results.Ok(r);
});
app.MapGet("/api/system/gdpr/subjects", async (string? q, GdprService gdpr, CancellationToken ct) =>
    Results.Ok(await gdpr.SearchAsync(q, ct)));
// Because of the int constraint, a non-numeric id matches no route and the request gets 404 before
// the service is called.
app.MapGet("/api/system/gdpr/subjects/{id:int}", async (int id, GdprService gdpr, CancellationToken ct) =>
{
    var r = await gdpr.PreviewAsync(id, ct);
    return r is null ? Results.NotFound() : Results.Ok(r);
});
app.MapGet("/api/system/gdpr/subjects/{id:int}/history", async (int id, GdprService gdpr, CancellationToken ct) =>
    Results.Ok(await gdpr.HistoryAsync(id, ct)));
app.MapPost("/api/system/gdpr/subjects/{id:int}/export", async (int id, GdprActionRequest req,
    GdprService gdpr, CancellationToken ct) =>
{
    // Only GdprRequestRejectedException becomes a 400 with its message. Any other exception
    // propagates out of the endpoint.
    try
    {
        var r = await gdpr.ExportAsync(id, req, ct);
        return r is null ? Results.NotFound() : Results.Ok(r);
    }
    catch (GdprRequestRejectedException ex)
    {
        return Results.BadRequest(new { error = ex.Message });
    }
});
app.MapPost("/api/system/gdpr/subjects/{id:int}/anonymize", async (int id, GdprActionRequest req,
    GdprService gdpr, CancellationToken ct) =>
{
    try
    {
        var r = await gdpr.AnonymizeAsync(id, req, ct);
        return r is null ? Results.NotFound() : Results.Ok(r);
    }
    catch (GdprRequestRejectedException ex)
    {
        return Results.BadRequest(new { error = ex.Message });
    }
});
app.MapGet("/api/system/mail-rules", async (MailRuleService rules, CancellationToken ct) =>
    Results.Ok(await rules.ListAsync(ct)));
app.MapPost("/api/system/mail-rules", async (MailRuleSaveDto dto, MailRuleService rules, CancellationToken ct) =>
{
    var r = await rules.CreateAsync(dto, ct);
    // Unlike the other endpoints, a null result on create means 400 rather than 404.
    return r is null ? Results.BadRequest() : Results.Ok(r);
});
app.MapPut("/api/system/mail-rules/{id:int}", async (int id, MailRuleSaveDto dto,
    MailRuleService rules, CancellationToken ct) =>
{
    var r = await rules.UpdateAsync(id, dto, ct);
    return r is null ? Results.NotFound() : Results.Ok(r);
});
app.MapDelete("/api/system/mail-rules/{id:int}", async (int id, MailRuleService rules, CancellationToken ct) =>
{
    var ok = await rules.DeleteAsync(id, ct);
    // The service reports only true or false, and false is answered with 409 Conflict.
    return ok ? Results.NoContent() : Results.Conflict();
});
// All filters are optional query parameters. Here take defaults to 200 and is passed through
// without clamping.
app.MapGet("/api/system/email-outbox", async (EmailOutboxService outbox,
    CancellationToken ct, string? status = null, string? q = null, string? ruleKey = null,
    DateTime? from = null, DateTime? to = null, int take = 200) =>
    Results.Ok(await outbox.GetMonitorAsync(status, q, ruleKey, from, to, take, ct)));
app.MapGet("/api/system/email-outbox/{id:int}", async (int id, EmailOutboxService outbox,
    CancellationToken ct) =>
{
    var r = await outbox.GetDetailAsync(id, ct);
    return r is null ? Results.NotFound() : Results.Ok(r);
});
app.MapPost("/api/system/email-outbox/{id:int}/retry",
    async (int id, EmailOutboxService outbox, CancellationToken ct) =>
    {
        var ok = await outbox.RetryAsync(id, ct);
        return ok ? Results.NoContent() : Results.Conflict();
    });
app.MapDelete("/api/system/email-outbox/{id:int}",
    async (int id, EmailOutboxService outbox, CancellationToken ct) =>
    {
        var ok = await outbox.CancelAsync(id, ct);
        return ok ? Results.NoContent() : Results.Conflict();
    });
app.MapPost("/api/system/email-outbox/pause",
    async (EmailPauseRequest req, EmailOutboxService outbox, CancellationToken ct) =>
    {
        // A false result from changing the pause state is answered with 409, as with retry and
        // cancel.
        var ok = await outbox.SetPausedAsync(req.Paused, ct);
        return ok ? Results.NoContent() : Results.Conflict();
    });

app.Run();

using Junior.Core.Auth;
using Junior.Core.Hosting;
using Junior.Core.Logging;
using Junior.Datarouter.Data;
using Junior.Datarouter.Endpoints;
using Junior.Datarouter.Services;
using Microsoft.EntityFrameworkCore;

// Nothing here touches the database before Build(): the migrations bundle builds its DbContext
// through this Program.
var builder = WebApplication.CreateBuilder(args);
builder.AddRecentLogs();
builder.AddComponentAuth("junior-datarouter", true);
builder.Services.AddDbContextFactory<JuniorDbContext>((sp, o) =>
    o.UseSqlite(sp.GetRequiredService<IConfiguration>().GetConnectionString("Junior") ?? "Data Source=junior.db"));
var app = builder.Build();

app.UseAuthentication();
app.UseAuthorization();
// The calling component names the user it acts for; audit rows record that name.
app.Use((ctx, next) =>
{
    AuditActor.Value = ctx.Request.Headers[ActingUserForwardingHandler.HeaderName].FirstOrDefault();
    return next();
});

app.MapHealthz("datarouter", false);
app.MapRecentLogs();
app.MapModuleChangelog("datarouter");
app.MapRoutingInfo("datarouter");
app.MapGdprEndpoints();
app.MapLegalDocumentEndpoints();
app.MapMailRuleEndpoints();
app.MapEmailOutboxEndpoints();
app.MapRuntimeConfigEndpoints();
app.MapExamEndpoints();

app.Run();

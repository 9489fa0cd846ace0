/*
 * Configures and runs the operations server: interactive server components, a configured sign-in
 * scheme whose module claim gates two policies, and HTTP clients to the datarouter and Settings
 * that attach component tokens.
 */
using Junior.Core.Auth;
using Junior.Core.Hosting;
using Junior.Operations.Components;
using Junior.Operations.Components.Shared;
using Junior.Operations.Services;
using Junior.Operations.SignIn;

var builder = WebApplication.CreateBuilder(args);
// Serves the framework scripts (blazor.web.js) from the build output outside Development too.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddCascadingAuthenticationState();
// The sign-in stand-in (stubs/SignIn) signs in the user of the StandInUser settings.
builder.Services.AddAuthentication(StandInSignInHandler.SchemeName)
    .AddScheme<StandInUserOptions, StandInSignInHandler>(StandInSignInHandler.SchemeName,
        o => builder.Configuration.GetSection("StandInUser").Bind(o));
builder.Services.AddAuthorization(o =>
{
    // A user needs the module claim with exactly this value to pass the policy.
    o.AddPolicy("module-operations", p => p.RequireClaim(StandInSignInHandler.ModuleClaim, "operations"));
    o.AddPolicy("module-settings", p => p.RequireClaim(StandInSignInHandler.ModuleClaim, "settings"));
});

// A missing section yields default options instead of null, so both token handlers below still get
// an instance.
var componentAuth = builder.Configuration.GetSection(ComponentAuthOptions.SectionName).Get<ComponentAuthOptions>() ?? new ComponentAuthOptions();
// Singleton, so every user's session shares one notice and a change raised in one reaches the
// LiveUpdates of all others.
builder.Services.AddSingleton<EntityChangeNotice>();
builder.Services.AddHttpClient(SettingsApiClient.DatarouterClient,
        c => c.BaseAddress = new Uri(builder.Configuration["Datarouter:BaseUrl"]!))
    .AddHttpMessageHandler(() => new ComponentTokenHandler(componentAuth, "junior-datarouter"));
// Naming the datarouter client makes JuniorApiClient reuse its base address and token handler.
builder.Services.AddHttpClient<IJuniorApiClient, JuniorApiClient>(SettingsApiClient.DatarouterClient);
builder.Services.AddHttpClient<ISettingsApiClient, SettingsApiClient>(
        c => c.BaseAddress = new Uri(builder.Configuration["Settings:BaseUrl"]!))
    .AddHttpMessageHandler(() => new ComponentTokenHandler(componentAuth, "junior-settings"));
builder.Services.AddSingleton<ICandidateExcelParser, CandidateExcelParser>();

var app = builder.Build();

app.UseSecurityHeaders(SecurityHeaders.BlazorServerCsp);
// Authentication runs before authorization so the policies see the signed-in user's claims.
app.UseAuthentication();
app.UseAuthorization();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();

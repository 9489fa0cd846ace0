using AngleSharp.Dom;
using Bunit;
using Junior.Operations.Components.Shared;
using Junior.Operations.Services;
using Junior.Settings.Tests;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;

namespace Junior.Operations.Tests.Pages;

/// <summary>
/// A bUnit context whose screens use their real API clients against the test datarouter and
/// Settings, signed in as admin.anna.
/// </summary>
public abstract class ScreenContext : BunitContext, IClassFixture<SystemFixture>
{
    protected static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    protected ScreenContext(SystemFixture system)
    {
        System = system;
        AddAuthorization().SetAuthorized("admin.anna");
        Services.AddSingleton(Notice);
        Services.AddSingleton<IJuniorApiClient>(new JuniorApiClient(system.Datarouter.Client(), Notice));
        Services.AddScoped<ISettingsApiClient>(sp => new SettingsApiClient(system.Settings.Client(),
            new Clients(system.Datarouter), sp.GetRequiredService<AuthenticationStateProvider>()));
    }

    protected SystemFixture System { get; }

    protected EntityChangeNotice Notice { get; } = new();

    /// <summary>Finds and triggers on the renderer's thread, so that no render comes in between.</summary>
    protected static void Act(IRenderedComponent<Microsoft.AspNetCore.Components.IComponent> cut, Action action) =>
        cut.InvokeAsync(action).GetAwaiter().GetResult();

    protected static IElement Button(IRenderedComponent<Microsoft.AspNetCore.Components.IComponent> cut, string text) =>
        cut.FindAll("button").First(b => b.TextContent.Trim() == text);

    private sealed class Clients(Datarouter.Tests.DatarouterHost datarouter) : IHttpClientFactory
    {
        public HttpClient CreateClient(string name) => datarouter.Client();
    }
}

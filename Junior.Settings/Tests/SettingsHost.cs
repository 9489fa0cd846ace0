using Junior.Core.Auth;
using Junior.Datarouter.Tests;
using Junior.Settings.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace Junior.Settings.Tests;

/// <summary>Junior.Settings whose datarouter module client reaches <paramref name="datarouter"/>'s handler.</summary>
public sealed class SettingsHost(Func<HttpMessageHandler> datarouter) : WebApplicationFactory<ModuleDirectory>
{
    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.ConfigureTestServices(services => services
            .AddHttpClient(ModuleDirectory.ClientName("datarouter"))
            .ConfigurePrimaryHttpMessageHandler(datarouter));

    /// <summary>A client with a token for Settings, acting for <paramref name="user"/>.</summary>
    public HttpClient Client(string? user = null)
    {
        var client = CreateDefaultClient(new ComponentTokenHandler(DatarouterHost.Auth(Services), "junior-settings"));
        if (user is not null) client.DefaultRequestHeaders.Add(ActingUserForwardingHandler.HeaderName, user);
        return client;
    }
}

/// <summary>A datarouter over its own database, and Settings in front of it.</summary>
public sealed class SystemFixture : IDisposable
{
    public DatarouterHost Datarouter { get; } = new();
    public SettingsHost Settings { get; }

    public SystemFixture() => Settings = new SettingsHost(() => Datarouter.Server.CreateHandler());

    public void Dispose()
    {
        Settings.Dispose();
        Datarouter.Dispose();
    }
}

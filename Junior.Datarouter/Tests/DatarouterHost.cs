using System.Reflection;
using Junior.Core.Auth;
using Junior.Datarouter.Data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Junior.Datarouter.Tests;

/// <summary>
/// The datarouter over a temporary SQLite file that the migrations bundle creates, with clients
/// that carry a component token.
/// </summary>
public sealed class DatarouterHost : WebApplicationFactory<JuniorDbContext>
{
    public string DatabaseFile { get; } = Path.Combine(Path.GetTempPath(), $"junior-{Guid.NewGuid():N}.db");

    public DatarouterHost() => RunBundle(DatabaseFile);

    /// <summary>Runs the migrations bundle's own Main; returns its exit code.</summary>
    public static int RunBundle(string file) =>
        (int)Assembly.Load("Junior.Datarouter.Migrations").GetType("Program")!
            .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, [new[] { "--connection", $"Data Source={file}" }])!;

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Junior", $"Data Source={DatabaseFile};Pooling=False");
    }

    /// <summary>A client with a token for <paramref name="audience"/>, acting for <paramref name="user"/>.</summary>
    public HttpClient Client(string? user = null, string audience = "junior-datarouter")
    {
        var client = CreateDefaultClient(new ComponentTokenHandler(Auth(Services), audience));
        if (user is not null) client.DefaultRequestHeaders.Add(ActingUserForwardingHandler.HeaderName, user);
        return client;
    }

    /// <summary>The shared key of the host's own settings.</summary>
    public static ComponentAuthOptions Auth(IServiceProvider services) =>
        services.GetRequiredService<IConfiguration>().GetSection(ComponentAuthOptions.SectionName).Get<ComponentAuthOptions>()!;

    public JuniorDbContext Db() => Services.GetRequiredService<IDbContextFactory<JuniorDbContext>>().CreateDbContext();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        File.Delete(DatabaseFile);
    }
}

using System.Reflection;
using Junior.Core.Contracts;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Junior.Core.Hosting;

/// <summary>
/// A komponens-identitás végpontja: a GET /healthz a komponens nevével, verziójával és
/// indulási idejével válaszol (kérésre hitelesítés nélkül is elérhető).
/// Válasz: <see cref="HealthReportDto"/>.
/// </summary>
public static class HealthEndpoint
{
    /// <summary>
    /// This is captured when the type is initialized, at the latest on the first MapHealthz call,
    /// not at process start.
    /// </summary>
    private static readonly DateTime StartedAtUtc = DateTime.UtcNow;

    public static IEndpointRouteBuilder MapHealthz(this IEndpointRouteBuilder app, string component,
        bool allowAnonymous = false)
    {
        // Unlike the changelog, this keeps the "+" build metadata.
        var version = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                      ?? Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "unknown";
        var report = new HealthReportDto { Component = component, Version = version, StartedAtUtc = StartedAtUtc };
        var ep = app.MapGet("/healthz", () => Results.Ok(report));
        // The endpoint stays under the app's authorization policy unless explicitly opened here.
        if (allowAnonymous)
            ep.AllowAnonymous();
        return app;
    }
}

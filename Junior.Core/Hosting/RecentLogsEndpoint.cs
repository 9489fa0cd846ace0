/*
 * Maps GET /logs/recent onto the RecentLogBuffer singleton from dependency injection and returns
 * the buffered entries, newest first, narrowed by optional minLevel and take query values.
 */
using Junior.Core.Contracts;
using Junior.Core.Logging;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;

namespace Junior.Core.Hosting;

/// <summary>
/// A GET /logs/recent végpont-leképezője — a komponens legutóbbi napló-bejegyzései
/// (<see cref="LogEntryDto"/> listaként).
/// </summary>
public static class RecentLogsEndpoint
{
    public static IEndpointConventionBuilder MapRecentLogs(this IEndpointRouteBuilder app)
    {
        return app.MapGet("/logs/recent", (RecentLogBuffer buffer, string? minLevel, int? take) =>
        {
            // A missing or unparsable minLevel becomes null, so no level filter is applied.
            LogLevel? min = Enum.TryParse<LogLevel>(minLevel, ignoreCase: true, out var l) ? l : null;
            // take defaults to 200 and is clamped to 1..500, so take=0 gives 1 and take=9000 gives
            // 500.
            var entries = buffer.Snapshot(min, Math.Clamp(take ?? 200, 1, RecentLogBuffer.DefaultCapacity));
            return Results.Ok(entries);
        });
    }
}

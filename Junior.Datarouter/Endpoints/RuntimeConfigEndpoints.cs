/*
 * Stores integer settings as text rows in RuntimeSettings, grouped into a rate-limit pair and a
 * security-policy pair, each pair with a GET and a PUT. A PUT stages both keys through WriteAsync,
 * saves once, then reads them back, so the reply shows what the database holds. ReadAsync and
 * WriteAsync are internal so other endpoint classes, such as the mail outbox pause switch, use the
 * same row access.
 */
using Junior.Core.Contracts;
using Junior.Datarouter.Data;
using Junior.Datarouter.Models;
using Microsoft.EntityFrameworkCore;

namespace Junior.Datarouter.Endpoints;

/// <summary>
/// Runtime settings kept as RuntimeSettings rows: the rate limits and the security policy that
/// the admin sets. Nothing in this service applies them; they are stored and returned.
/// </summary>
public static class RuntimeConfigEndpoints
{
    public static IEndpointRouteBuilder MapRuntimeConfigEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapGet("/api/runtime-config/rate-limits", async (IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            await using var db = await dbFactory.CreateDbContextAsync(ct);
            return Results.Ok(await ReadRateLimitsAsync(db, ct));
        });
        app.MapPut("/api/runtime-config/rate-limits", async (RateLimitConfigDto dto, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            await using var db = await dbFactory.CreateDbContextAsync(ct);
            // Both keys are staged before the single SaveChangesAsync, so the pair is stored
            // together.
            await WriteAsync(db, "RateLimits:PermitLimit", dto.PermitLimit.ToString(), ct);
            await WriteAsync(db, "RateLimits:WindowSeconds", dto.WindowSeconds.ToString(), ct);
            await db.SaveChangesAsync(ct);
            // The read-back queries the database after the save and returns the values as stored.
            return Results.Ok(await ReadRateLimitsAsync(db, ct));
        });
        app.MapGet("/api/runtime-config/security-policy", async (IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            await using var db = await dbFactory.CreateDbContextAsync(ct);
            return Results.Ok(await ReadSecurityPolicyAsync(db, ct));
        });
        app.MapPut("/api/runtime-config/security-policy", async (SecurityPolicyDto dto, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            await using var db = await dbFactory.CreateDbContextAsync(ct);
            await WriteAsync(db, "SecurityPolicy:MaxFailedAttempts", dto.MaxFailedAttempts.ToString(), ct);
            await WriteAsync(db, "SecurityPolicy:LockoutMinutes", dto.LockoutMinutes.ToString(), ct);
            await db.SaveChangesAsync(ct);
            return Results.Ok(await ReadSecurityPolicyAsync(db, ct));
        });
        return app;
    }

    /// <summary>
    /// A key that is missing or holds non-numeric text reads as 0, so a fresh database reports both
    /// limits as 0.
    /// </summary>
    private static async Task<RateLimitConfigDto> ReadRateLimitsAsync(JuniorDbContext db, CancellationToken ct) => new()
    {
        PermitLimit = await ReadIntAsync(db, "RateLimits:PermitLimit", ct),
        WindowSeconds = await ReadIntAsync(db, "RateLimits:WindowSeconds", ct),
    };

    private static async Task<SecurityPolicyDto> ReadSecurityPolicyAsync(JuniorDbContext db, CancellationToken ct) => new()
    {
        MaxFailedAttempts = await ReadIntAsync(db, "SecurityPolicy:MaxFailedAttempts", ct),
        LockoutMinutes = await ReadIntAsync(db, "SecurityPolicy:LockoutMinutes", ct),
    };

    /// <summary>A setting never written reads as 0.</summary>
    private static async Task<int> ReadIntAsync(JuniorDbContext db, string key, CancellationToken ct) =>
        int.TryParse(await ReadAsync(db, key, ct), out var v) ? v : 0;

    /// <summary>
    /// Returns null both when no row has the key and when the row's Value is null. The query is
    /// untracked and goes to the database, so a value staged by WriteAsync but not yet saved is not
    /// seen.
    /// </summary>
    internal static async Task<string?> ReadAsync(JuniorDbContext db, string key, CancellationToken ct) =>
        (await db.RuntimeSettings.AsNoTracking().FirstOrDefaultAsync(s => s.Key == key, ct))?.Value;

    /// <summary>Inserts or updates the row; the caller saves.</summary>
    internal static async Task WriteAsync(JuniorDbContext db, string key, string value, CancellationToken ct)
    {
        // The row is looked up with tracking, so assigning row.Value marks it modified for the
        // caller's save. Because Key is the table's primary key, there is at most one row to find.
        var row = await db.RuntimeSettings.FirstOrDefaultAsync(s => s.Key == key, ct);
        if (row is null)
            db.RuntimeSettings.Add(new RuntimeSetting { Key = key, Value = value });
        else
            row.Value = value;
    }
}

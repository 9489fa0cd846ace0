/*
 * Serves HTTP endpoints over stored legal-document versions, where publishing appends a new row
 * with the next version number instead of editing one. Reads treat the row with the highest
 * Version for a key as current. Each handler opens its own short-lived context from the factory
 * and queries without tracking. Publish validates trimmed input, compares the client's base
 * version with the current one, skips identical text, then inserts a row with the current version
 * plus one, answering a failed save with the same 409 as a stale base.
 */
using Junior.Core.Contracts;
using Junior.Core.Services;
using Junior.Datarouter.Data;
using Junior.Datarouter.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Junior.Datarouter.Endpoints;

/// <summary>
/// The legal-documents API: publish/read the privacy policy and the exam rules.
/// Reading the current version of one document requires the "component-public"
/// policy; publishing a new version is versioned and guarded against stale edits.
/// </summary>
public static class LegalDocumentEndpoints
{
    /// <summary>
    /// Registers the four routes on the given builder and returns it so calls can be chained.
    /// </summary>
    public static IEndpointRouteBuilder MapLegalDocumentEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapGet("/api/legal-documents/{key}", GetCurrent)
            .RequireAuthorization("component-public");
        app.MapGet("/api/legal-documents", ListCurrent);
        app.MapGet("/api/legal-documents/{key}/versions", ListVersions);
        app.MapPost("/api/legal-documents/{key}/versions", Publish);
        return app;
    }

    /// <summary>
    /// The "version" a subscriber accepted: "effective date · version N", or ""
    /// when no document is published (the statement then names the policy alone).
    /// </summary>
    public static async Task<string> CurrentVersionLabelAsync(
        JuniorDbContext db, string key, CancellationToken ct)
    {
        // Taking the max over a nullable int yields null when the key has no rows, instead of
        // failing on an empty sequence.
        int? version = await db.LegalDocumentVersions.AsNoTracking()
            .Where(v => v.DocumentKey == key)
            .MaxAsync(v => (int?)v.Version, ct);
        return version is { } v ? LegalDocumentKeys.VersionLabel(v) : "";
    }

    /// <summary>
    /// Sends both the raw Body and an HTML rendering of it, produced by LegalDocumentMarkup.
    /// </summary>
    private static LegalDocumentDto Map(LegalDocumentVersion v) => new()
    {
        Key = v.DocumentKey,
        Version = v.Version,
        Title = v.Title,
        Body = v.Body,
        BodyHtml = LegalDocumentMarkup.ToHtml(v.Body),
        PublishedAt = v.PublishedAt,
        PublishedBy = v.PublishedBy
    };

    /// <summary>
    /// Returns the row with the highest Version for the key, or null when nothing has been
    /// published.
    /// </summary>
    private static Task<LegalDocumentVersion?> CurrentAsync(
        JuniorDbContext db, string key, CancellationToken ct) =>
        db.LegalDocumentVersions.AsNoTracking()
            .Where(v => v.DocumentKey == key)
            .OrderByDescending(v => v.Version)
            .FirstOrDefaultAsync(ct);

    private static async Task<IResult> GetCurrent(
        string key,
        [FromServices] IDbContextFactory<JuniorDbContext> dbFactory,
        CancellationToken ct)
    {
        // Unknown keys are rejected before a context is opened; a known key with no published
        // version also gets 404 below.
        if (!LegalDocumentKeys.IsKnown(key)) return Results.NotFound();
        await using var db = await dbFactory.CreateDbContextAsync(ct);
        var doc = await CurrentAsync(db, key, ct);
        return doc is null ? Results.NotFound() : Results.Ok(Map(doc));
    }

    private static async Task<IResult> ListCurrent(
        [FromServices] IDbContextFactory<JuniorDbContext> dbFactory,
        CancellationToken ct)
    {
        await using var db = await dbFactory.CreateDbContextAsync(ct);
        var rows = new List<LegalDocumentDto>();
        // Runs one query per key in the order of LegalDocumentKeys.All and leaves out unpublished
        // keys, so the list may be empty.
        foreach (var key in LegalDocumentKeys.All)
        {
            var doc = await CurrentAsync(db, key, ct);
            if (doc is not null) rows.Add(Map(doc));
        }
        return Results.Ok(rows);
    }

    private static async Task<IResult> ListVersions(
        string key,
        [FromServices] IDbContextFactory<JuniorDbContext> dbFactory,
        CancellationToken ct)
    {
        if (!LegalDocumentKeys.IsKnown(key)) return Results.NotFound();
        await using var db = await dbFactory.CreateDbContextAsync(ct);
        var versions = await db.LegalDocumentVersions.AsNoTracking()
            .Where(v => v.DocumentKey == key)
            .OrderByDescending(v => v.Version)
            .ToListAsync(ct);
        // Versions come newest first.
        return Results.Ok(versions.Select(Map).ToList());
    }

    private static async Task<IResult> Publish(
        string key,
        LegalDocumentSaveDto dto,
        [FromServices] IDbContextFactory<JuniorDbContext> dbFactory,
        CancellationToken ct)
    {
        if (!LegalDocumentKeys.IsKnown(key)) return Results.NotFound();

        // Trimming comes first, so a whitespace-only title counts as missing, and the
        // 200-character limit applies to the trimmed text.
        var title = dto.Title?.Trim() ?? "";
        var body = dto.Body?.Trim() ?? "";
        if (title.Length == 0) return Results.BadRequest(new { error = "missing_title" });
        if (title.Length > 200) return Results.BadRequest(new { error = "title_too_long" });
        if (body.Length == 0) return Results.BadRequest(new { error = "missing_body" });

        await using var db = await dbFactory.CreateDbContextAsync(ct);
        var current = await CurrentAsync(db, key, ct);
        // With nothing published, currentVersion is 0, so the first publish must send BaseVersion
        // 0 and creates version 1.
        var currentVersion = current?.Version ?? 0;

        // concurrency guard (as RateCardEndpoints): publish from the version shown.
        if (dto.BaseVersion != currentVersion)
            return Results.Json(new { error = "stale_version", version = currentVersion }, statusCode: 409);

        // republishing identical text is not a new version
        if (current is not null && current.Title == title && current.Body == body)
            return Results.Ok(Map(current));

        // Example: current version 3 with BaseVersion 3 gives version 4; if a concurrent publish
        // already stored version 4, the save below fails.
        var next = new LegalDocumentVersion
        {
            DocumentKey = key,
            Version = currentVersion + 1,
            Title = title,
            Body = body,
            PublishedAt = DateTime.UtcNow,
            PublishedBy = string.IsNullOrWhiteSpace(dto.PublishedBy)
                ? null
                : dto.PublishedBy.Trim()
        };
        db.LegalDocumentVersions.Add(next);
        try
        {
            // Any DbUpdateException from this save is answered with a 409 carrying the version
            // read before the insert.
            await db.SaveChangesAsync(ct);
        }
        catch (DbUpdateException)
        {
            // lost the race on the (key, version) unique index
            return Results.Json(new { error = "stale_version", version = currentVersion }, statusCode: 409);
        }
        // Returns the new row in the same shape as the read endpoints.
        return Results.Ok(Map(next));
    }
}

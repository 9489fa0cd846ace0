/*
 * Lists, creates, updates and deletes mail rules, each handler on its own DbContext. Create and
 * update share one path: ValidateAsync must return null before Apply copies the dto onto the
 * entity, and Map turns the saved entity into the reply. Deletion refuses rules flagged IsSystem
 * with 409.
 */
using Junior.Core.Contracts;
using Junior.Datarouter.Data;
using Junior.Datarouter.Models;
using Microsoft.EntityFrameworkCore;

namespace Junior.Datarouter.Endpoints;

/// <summary>The mail rules: which event sends which mail to whom. System rules cannot be deleted.</summary>
public static class MailRuleEndpoints
{
    public static IEndpointRouteBuilder MapMailRuleEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapGet("/api/mail-rules", async (IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            await using var db = await dbFactory.CreateDbContextAsync(ct);
            var rules = await db.MailRules.AsNoTracking().OrderBy(r => r.MailRuleId).ToListAsync(ct);
            // Rules are loaded as entities in id order and mapped in memory.
            return Results.Ok(rules.Select(Map).ToList());
        });

        app.MapPost("/api/mail-rules", async (MailRuleSaveDto dto, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            await using var db = await dbFactory.CreateDbContextAsync(ct);
            // id 0 excludes no existing rule, so a key any stored rule already uses gives
            // key_taken.
            var error = await ValidateAsync(db, dto, 0, ct);
            if (error is not null) return Results.BadRequest(new { error });
            var rule = new MailRule();
            Apply(rule, dto);
            db.MailRules.Add(rule);
            await db.SaveChangesAsync(ct);
            return Results.Ok(Map(rule));
        });

        app.MapPut("/api/mail-rules/{id:int}", async (int id, MailRuleSaveDto dto, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            await using var db = await dbFactory.CreateDbContextAsync(ct);
            var rule = await db.MailRules.FirstOrDefaultAsync(r => r.MailRuleId == id, ct);
            // An unknown id answers 404 before validation, so even an invalid body for a missing
            // rule gets 404.
            if (rule is null) return Results.NotFound();
            var error = await ValidateAsync(db, dto, id, ct);
            if (error is not null) return Results.BadRequest(new { error });
            Apply(rule, dto);
            await db.SaveChangesAsync(ct);
            return Results.Ok(Map(rule));
        });

        app.MapDelete("/api/mail-rules/{id:int}", async (int id, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            await using var db = await dbFactory.CreateDbContextAsync(ct);
            var rule = await db.MailRules.FirstOrDefaultAsync(r => r.MailRuleId == id, ct);
            if (rule is null) return Results.NotFound();
            // The flag is checked on the loaded row, so the seeded system rules stay in place.
            if (rule.IsSystem) return Results.Conflict(new { error = "system_rule" });
            db.MailRules.Remove(rule);
            await db.SaveChangesAsync(ct);
            return Results.NoContent();
        });

        return app;
    }

    /// <summary>The error code of an invalid rule, or null; the key must be unique among the other rules.</summary>
    private static async Task<string?> ValidateAsync(JuniorDbContext db, MailRuleSaveDto dto, int id, CancellationToken ct)
    {
        // Checks run in order, so a dto missing both key and name reports only missing_key.
        if (string.IsNullOrWhiteSpace(dto.Key)) return "missing_key";
        if (string.IsNullOrWhiteSpace(dto.Name)) return "missing_name";
        // The key is trimmed before the lookup, so ' X ' collides with a stored 'X', in line with
        // the trimmed value Apply stores.
        var key = dto.Key.Trim();
        // Excluding the rule's own id lets an update keep its key unchanged.
        return await db.MailRules.AnyAsync(r => r.Key == key && r.MailRuleId != id, ct) ? "key_taken" : null;
    }

    /// <summary>
    /// IsSystem is never assigned here, so create and update cannot change the flag. Trigger,
    /// recipient, attachment fields, subject and body are stored as sent, without trimming.
    /// </summary>
    private static void Apply(MailRule rule, MailRuleSaveDto dto)
    {
        // The null-forgiving operators rely on ValidateAsync having rejected a blank key and name
        // first.
        rule.Key = dto.Key!.Trim();
        rule.Name = dto.Name!.Trim();
        rule.TriggerEvent = dto.TriggerEvent;
        rule.Recipient = dto.Recipient;
        rule.AttachmentType = dto.AttachmentType;
        rule.IsEnabled = dto.IsEnabled;
        rule.Subject = dto.Subject;
        rule.Body = dto.Body;
        rule.AttachmentName = dto.AttachmentName;
        // UpdatedAt is stamped from the UTC clock on both create and update.
        rule.UpdatedAt = DateTime.UtcNow;
    }

    private static MailRuleDto Map(MailRule r) => new()
    {
        Id = r.MailRuleId,
        Key = r.Key,
        Name = r.Name,
        TriggerEvent = r.TriggerEvent,
        Recipient = r.Recipient,
        AttachmentType = r.AttachmentType,
        IsEnabled = r.IsEnabled,
        IsSystem = r.IsSystem,
        Subject = r.Subject,
        Body = r.Body,
        AttachmentName = r.AttachmentName,
        UpdatedAt = r.UpdatedAt
    };
}

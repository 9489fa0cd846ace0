/*
 * Serves the admin views and actions over the outgoing mail queue: a filtered monitor list with
 * totals, one message with its body, retry, cancel and the pause switch. A message's status is
 * never stored. It is derived from SentAt and AttemptCount, once as expressions the database
 * evaluates for counting and filtering, and once as an in-memory function for labelling rows
 * already loaded, so the two must stay in step. The pause switch is a RuntimeSettings row read and
 * written through RuntimeConfigEndpoints. Each handler opens and disposes its own DbContext, and
 * its changes are stored by a single SaveChangesAsync at the end.
 */
using System.Linq.Expressions;
using Junior.Core.Contracts;
using Junior.Datarouter.Data;
using Junior.Datarouter.Models;
using Microsoft.EntityFrameworkCore;

namespace Junior.Datarouter.Endpoints;

/// <summary>
/// The outgoing mail queue as the admin sees it: the monitor, one message, retry, cancel and the
/// pause switch. Reading a message and cancelling one are audited with the acting user.
/// </summary>
public static class EmailOutboxEndpoints
{
    /// <summary>After this many failed attempts a message is stuck until someone retries it.</summary>
    private const int MaxAttempts = 5;

    /// <summary>RuntimeSettings row of the pause switch ("true" while sending is paused).</summary>
    private const string PausedKey = "EmailOutbox:Paused";

    /// <summary>
    /// The predicates are expression trees so EF Core can translate them into SQL for CountAsync
    /// and Where. Together they cover every row with no overlap: sent first, then unsent rows split
    /// by AttemptCount into 0 (pending), 1 to 4 (retrying) and 5 or more (stuck). Keys are matched
    /// case-sensitively, because the dictionary uses the default comparer.
    /// </summary>
    private static readonly Dictionary<string, Expression<Func<EmailOutbox, bool>>> StatusFilters = new()
    {
        ["sent"] = m => m.SentAt != null,
        ["stuck"] = m => m.SentAt == null && m.AttemptCount >= MaxAttempts,
        ["retrying"] = m => m.SentAt == null && m.AttemptCount > 0 && m.AttemptCount < MaxAttempts,
        ["pending"] = m => m.SentAt == null && m.AttemptCount == 0,
    };

    /// <summary>
    /// This is the in-memory twin of StatusFilters, with the checks in the same order. A row with
    /// SentAt set therefore reads as sent whatever its AttemptCount. Example: SentAt null with
    /// AttemptCount 3 fails the first two tests and gives retrying.
    /// </summary>
    private static string StatusOf(EmailOutbox m) =>
        m.SentAt != null ? "sent"
        : m.AttemptCount >= MaxAttempts ? "stuck"
        : m.AttemptCount > 0 ? "retrying"
        : "pending";

    public static IEndpointRouteBuilder MapEmailOutboxEndpoints(this IEndpointRouteBuilder app)
    {
        // Every filter is an optional query-string value. A null or blank one adds no condition,
        // and take defaults to 200.
        app.MapGet("/api/email-outbox/monitor", async (IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct,
            string? status, string? q, string? ruleKey, DateTime? from, DateTime? to, int take = 200) =>
        {
            await using var db = await dbFactory.CreateDbContextAsync(ct);
            var all = db.EmailOutbox.AsNoTracking();
            // The 24-hour window is measured on the UTC clock and compared directly against
            // SentAt.
            var since = DateTime.UtcNow.AddHours(-24);
            // The totals run over the whole queue, before any of the filters below, so they stay
            // the same whatever the list shows. OldestPendingAt casts to a nullable value so
            // MinAsync returns null rather than throwing when nothing is unsent. Paused reads as
            // true only when the stored text is exactly 'true'.
            var summary = new EmailOutboxSummaryDto
            {
                Pending = await all.CountAsync(StatusFilters["pending"], ct),
                Retrying = await all.CountAsync(StatusFilters["retrying"], ct),
                Stuck = await all.CountAsync(StatusFilters["stuck"], ct),
                SentLast24h = await all.CountAsync(m => m.SentAt >= since, ct),
                OldestPendingAt = await all.Where(m => m.SentAt == null).MinAsync(m => (DateTime?)m.CreatedAt, ct),
                SendingPaused = await RuntimeConfigEndpoints.ReadAsync(db, PausedKey, ct) == "true",
            };

            var query = all;
            // A status that matches no key, such as 'failed' or 'Sent', leaves the list unfiltered
            // rather than answering 400.
            if (!string.IsNullOrWhiteSpace(status) && StatusFilters.TryGetValue(status, out var filter))
                query = query.Where(filter);
            // q matches as a substring of either the recipient address or the subject.
            if (!string.IsNullOrWhiteSpace(q))
                query = query.Where(m => m.To.Contains(q) || m.Subject.Contains(q));
            if (!string.IsNullOrWhiteSpace(ruleKey))
                query = query.Where(m => m.RuleKey == ruleKey);
            // Whole days: from its first moment to the end of the "to" day.
            if (from is { } f)
                query = query.Where(m => m.CreatedAt >= f.Date);
            // The exclusive upper bound is midnight at the start of the following day. A 'to'
            // value of 14:30 therefore keeps rows created up to the end of that day, and a 'from'
            // value of 14:30 is moved back to that day's 00:00.
            if (to is { } t)
                query = query.Where(m => m.CreatedAt < t.Date.AddDays(1));

            // The count is taken before the Take below, so TotalMatching can exceed the number of
            // rows returned.
            var total = await query.CountAsync(ct);
            // Rows come newest first, with the id as tie-breaker so rows sharing a CreatedAt keep
            // a stable order. take is clamped: 0 or a negative value returns one row, and 5000
            // returns 1000. Attachments are included only to list their file names.
            var rows = await query.Include(m => m.Attachments)
                .OrderByDescending(m => m.CreatedAt).ThenByDescending(m => m.EmailOutboxId)
                .Take(Math.Clamp(take, 1, 1000))
                .ToListAsync(ct);
            return Results.Ok(new EmailOutboxMonitorDto
            {
                Summary = summary,
                TotalMatching = total,
                Items = rows.Select(m => new EmailOutboxLogItemDto
                {
                    Id = m.EmailOutboxId,
                    CreatedAt = m.CreatedAt,
                    Status = StatusOf(m),
                    AttemptCount = m.AttemptCount,
                    To = m.To,
                    ToName = m.ToName,
                    Subject = m.Subject,
                    AttachmentNames = m.Attachments.Select(a => a.FileName).ToList(),
                    LastError = m.LastError,
                    RuleKey = m.RuleKey
                }).ToList()
            });
        });

        // Unlike the monitor, this returns the full body, and every successful read writes an
        // email.view audit row before replying. An unknown id answers 404 with nothing audited.
        app.MapGet("/api/email-outbox/{id:int}/detail", async (int id, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            await using var db = await dbFactory.CreateDbContextAsync(ct);
            var m = await db.EmailOutbox.AsNoTracking().Include(x => x.Attachments)
                .FirstOrDefaultAsync(x => x.EmailOutboxId == id, ct);
            if (m is null) return Results.NotFound();
            // Whoever reads a message leaves a trace.
            Audit(db, "email.view", id, $"{m.To}: {m.Subject}");
            // The message was loaded untracked, so this save stores only the new audit row.
            await db.SaveChangesAsync(ct);
            return Results.Ok(new EmailOutboxDetailDto
            {
                To = m.To,
                Subject = m.Subject,
                RuleKey = m.RuleKey,
                CreatedAt = m.CreatedAt,
                SentAt = m.SentAt,
                AttachmentNames = m.Attachments.Select(a => a.FileName).ToList(),
                IsHtml = m.IsHtml,
                Body = m.Body
            });
        });

        // Only unsent messages can be retried. A sent one answers 409 with already_sent and is
        // left unchanged.
        app.MapPost("/api/email-outbox/{id:int}/retry", async (int id, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            await using var db = await dbFactory.CreateDbContextAsync(ct);
            var m = await db.EmailOutbox.FirstOrDefaultAsync(x => x.EmailOutboxId == id, ct);
            if (m is null) return Results.NotFound();
            if (m.SentAt != null) return Results.Conflict(new { error = "already_sent" });
            // Back to the queue with a fresh set of attempts.
            m.AttemptCount = 0;
            m.LastError = null;
            await db.SaveChangesAsync(ct);
            return Results.NoContent();
        });

        // Cancelling deletes the unsent row outright. The schema's cascade on
        // EmailOutboxAttachments removes its attachments with it, and a sent message answers 409
        // instead.
        app.MapDelete("/api/email-outbox/{id:int}", async (int id, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            await using var db = await dbFactory.CreateDbContextAsync(ct);
            var m = await db.EmailOutbox.FirstOrDefaultAsync(x => x.EmailOutboxId == id, ct);
            if (m is null) return Results.NotFound();
            if (m.SentAt != null) return Results.Conflict(new { error = "already_sent" });
            db.EmailOutbox.Remove(m);
            // The audit context keeps the address and subject, because after this save the message
            // row no longer exists. The delete and the audit row are stored by the same
            // SaveChangesAsync.
            Audit(db, "email.cancel", id, $"{m.To}: {m.Subject}");
            await db.SaveChangesAsync(ct);
            return Results.NoContent();
        });

        app.MapPost("/api/email-outbox/pause", async (EmailPauseRequest req, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            await using var db = await dbFactory.CreateDbContextAsync(ct);
            // A false request is written as 'false', which the monitor reads as not paused. The
            // row is created on first use.
            await RuntimeConfigEndpoints.WriteAsync(db, PausedKey, req.Paused ? "true" : "false", ct);
            await db.SaveChangesAsync(ct);
            return Results.NoContent();
        });

        return app;
    }

    /// <summary>
    /// Only adds the audit row; the caller's SaveChangesAsync stores it. The actor is taken from
    /// AuditActor.Value, and the target is recorded as the EmailOutbox type with the message id as
    /// text.
    /// </summary>
    private static void Audit(JuniorDbContext db, string action, int id, string context) =>
        db.AuditLogs.Add(new AuditLog
        {
            TimestampUtc = DateTime.UtcNow,
            Actor = Services.AuditActor.Value,
            Action = action,
            TargetType = nameof(EmailOutbox),
            TargetId = id.ToString(),
            Context = context
        });
}

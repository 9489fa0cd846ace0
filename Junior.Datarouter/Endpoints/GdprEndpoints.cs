/*
 * Exposes HTTP endpoints for data-subject requests about exam candidates: a name or email search,
 * a history of past export and anonymization actions, a read of one subject's data, a gated
 * export, and a gated anonymization. Each handler opens its own short-lived context from the
 * factory. Export, detail and history all build on BuildExportAsync or the audit log. The two POST
 * routes first pass the request through the shared confirmation gate. Only after a successful
 * action do they write an AuditLog row, and the history route later reads those rows back by
 * action name and candidate id.
 */
using Junior.Core.Contracts;
using Junior.Core.Services;
using Junior.Datarouter.Data;
using Junior.Datarouter.Models;
using Junior.Datarouter.Services;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;

namespace Junior.Datarouter.Endpoints;

public static class GdprEndpoints
{
    /// <summary>
    /// Registers all five routes on the given builder and returns it, so the call can be chained
    /// during startup.
    /// </summary>
    public static IEndpointRouteBuilder MapGdprEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapGet("/api/gdpr/subjects", async (string? q, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            // A null, empty or whitespace-only query returns an empty list without opening a
            // database context, so a blank search never lists every candidate.
            var term = q?.Trim();
            if (string.IsNullOrEmpty(term))
                return Results.Ok(new List<GdprSubjectSummaryDto>());

            await using var db = await dbFactory.CreateDbContextAsync(ct);
            // Results are ordered by name before the cap of 50, so the same term returns the same
            // first page each time. The projection runs in the query, so only summary columns are
            // read.
            var subjects = await db.Candidates.AsNoTracking()
                .Where(c => c.Name.Contains(term) || (c.Email != null && c.Email.Contains(term)))
                .OrderBy(c => c.Name)
                .Take(50)
                .Select(c => new GdprSubjectSummaryDto
                {
                    CandidateId = c.CandidateId,
                    Name = c.Name,
                    BirthDate = c.BirthDate,
                    Email = c.Email,
                    SchoolName = c.School.Name,
                    HasParent = c.ParentId != null,
                    AnonymizedAt = c.AnonymizedAt
                }).ToListAsync(ct);
            return Results.Ok(subjects);
        });

        app.MapGet("/api/gdpr/subjects/{id:int}/history", async (int id, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            await using var db = await dbFactory.CreateDbContextAsync(ct);
            // TargetId is a string column, so the route id is converted the same way the POST
            // handlers write it, for example 42 becomes "42".
            var key = id.ToString();
            // Only rows written by the export and anonymize handlers match, newest first, capped
            // at 50.
            var events = await db.AuditLogs.AsNoTracking()
                .Where(a => (a.Action == "gdpr.export" || a.Action == "gdpr.anonymize")
                            && a.TargetType == "Candidate"
                            && a.TargetId == key)
                .OrderByDescending(a => a.TimestampUtc)
                .Take(50)
                .Select(a => new GdprSubjectEventDto { Action = a.Action, AtUtc = a.TimestampUtc, Actor = a.Actor, Context = a.Context })
                .ToListAsync(ct);
            return Results.Ok(events);
        });

        app.MapGet("/api/gdpr/subjects/{id:int}", async (int id, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            await using var db = await dbFactory.CreateDbContextAsync(ct);
            var dto = await BuildExportAsync(db, id, ct);
            // The payload is the same one the export route returns.
            return dto is null ? Results.NotFound() : Results.Ok(dto);
        });

        app.MapPost("/api/gdpr/subjects/{id:int}/export", async (int id, GdprActionRequest req, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            // The export surfaces contact data, IdNumbers and booking
            // history, hence the explicit confirmation gate.
            var rejected = Reject(req, noteRequired: false);
            if (rejected is not null) return rejected;

            await using var db = await dbFactory.CreateDbContextAsync(ct);
            var dto = await BuildExportAsync(db, id, ct);
            // A missing candidate returns 404 before anything is written, so no audit row exists
            // for an id with no data.
            if (dto is null) return Results.NotFound();

            // Record who exported whose data.
            db.AuditLogs.Add(new AuditLog
            {
                TimestampUtc = DateTime.UtcNow,
                Actor = AuditActor.Value,
                Action = "gdpr.export",
                TargetType = nameof(Candidate),
                TargetId = id.ToString(),
                Context = WithNote(
                    $"GDPR adathordozás (azonosítás igazolva): {dto.Bookings.Count} jelentkezés, " +
                    $"{dto.Batches.Count} tétel, {dto.Consents.Count} hozzájárulás", req.Note)
            });
            // The audit row is saved before the data is returned. If the save throws, the client
            // does not receive the export.
            await db.SaveChangesAsync(ct);

            return Results.Ok(dto);
        });

        app.MapPost("/api/gdpr/subjects/{id:int}/anonymize", async (int id, GdprActionRequest req, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            // Destructive and irreversible, so a note is required.
            var rejected = Reject(req, noteRequired: true);
            if (rejected is not null) return rejected;

            await using var db = await dbFactory.CreateDbContextAsync(ct);
            var candidate = await db.Candidates.FirstOrDefaultAsync(c => c.CandidateId == id, ct);
            if (candidate is null) return Results.NotFound();

            var now = DateTime.UtcNow;
            // This is captured before AnonymizeCandidate changes the entity, so the response can
            // tell a repeated call apart from a first one.
            var wasAnonymized = GdprAnonymizer.IsAnonymized(candidate);
            var candidateDone = GdprAnonymizer.AnonymizeCandidate(candidate, now);

            // Anonymize the shared parent only when no other non-anonymized
            // candidate still refers to them.
            var parent = candidate.Parent;
            var parentDone = false;
            if (parent is not null && !GdprAnonymizer.IsAnonymized(parent))
            {
                // The database still holds this candidate's old AnonymizedAt because nothing has
                // been saved yet, so it is excluded by id. For example, if parent 3 has children 5
                // and 6, anonymizing 5 touches the parent only when 6 is already anonymized.
                var onlyRemainingChild = !await db.Candidates.AnyAsync(
                    c => c.ParentId == parent.ParentId && c.CandidateId != id && c.AnonymizedAt == null, ct);
                if (onlyRemainingChild)
                    parentDone = GdprAnonymizer.AnonymizeParent(parent, now);
            }

            // When neither entity changed, such as on a second call for the same candidate,
            // nothing is saved and no new audit row is added.
            if (candidateDone || parentDone)
            {
                db.AuditLogs.Add(new AuditLog
                {
                    TimestampUtc = now,
                    Actor = AuditActor.Value,
                    // Leaves a trail that this deletion happened and by whom.
                    Action = "gdpr.anonymize",
                    TargetType = nameof(Candidate),
                    TargetId = id.ToString(),
                    Context = WithNote(
                        $"GDPR anonimizálás (azonosítás igazolva): vizsgázó={candidateDone}, " +
                        $"gondviselő={parentDone}", req.Note)
                });
                await db.SaveChangesAsync(ct);
            }

            return Results.Ok(new GdprAnonymizeResultDto
            {
                CandidateId = id,
                CandidateAnonymized = candidateDone,
                ParentAnonymized = parentDone,
                AlreadyAnonymized = wasAnonymized,
                AnonymizedAt = candidate.AnonymizedAt
            });
        });

        return app;
    }

    /// <summary>400 body for a request that fails the confirmation gate,
    /// or null when the request may proceed. Thin wrapper over the shared
    /// <see cref="GdprRequestGate"/>.</summary>
    private static IResult? Reject(GdprActionRequest req, bool noteRequired)
    {
        // A null gate result is treated the same as an allowed one.
        var gate = GdprRequestGate.Check(req, noteRequired);
        // The error text from the gate is wrapped in an anonymous object, so the 400 body has a
        // single error property.
        return gate is null || gate.Allowed ? null : Results.BadRequest(new { error = gate.Error });
    }

    /// <summary>Thin wrapper over the shared <see cref="GdprRequestGate"/>.</summary>
    private static string WithNote(string summary, string? note) => GdprRequestGate.WithNote(summary, note);

    /// <summary>Builds the identifying + booking/consent dump for one
    /// candidate, or null when the id doesn't exist. Fixed DTO shape so
    /// anything not listed here stays out of the export by construction.</summary>
    private static async Task<GdprSubjectExportDto?> BuildExportAsync(
        JuniorDbContext db, int id, CancellationToken ct)
    {
        // Only School is explicitly included here. Bookings, batches and consents are loaded by
        // separate queries below.
        var candidate = await db.Candidates.AsNoTracking()
            .Include(c => c.School)
            .FirstOrDefaultAsync(c => c.CandidateId == id, ct);
        if (candidate is null) return null;

        var bookings = await db.Bookings.AsNoTracking()
            .Where(b => b.CandidateId == id)
            .Include(b => b.Exam).ThenInclude(e => e!.Language)
            .Include(b => b.Batch)
            .ToListAsync(ct);

        // Several bookings can share one batch, so batches are deduplicated by id. For example,
        // bookings in batches 7, 7 and none yield a single batch 7.
        var batches = bookings.Select(b => b.Batch).Where(b => b != null)
            .DistinctBy(b => b!.BatchId).Select(b => b!).ToList();
        var batchIds = batches.Select(b => b.BatchId).ToList();
        // When there are no batches, the consent query is skipped and an empty list is used.
        // Consents are matched through the batch they were given with, oldest first.
        var consents = batchIds.Count == 0 ? [] : await db.Consents.AsNoTracking()
            .Where(c => c.RegistrationBatchId != null && batchIds.Contains(c.RegistrationBatchId.Value))
            .OrderBy(c => c.CreatedAt)
            .ToListAsync(ct);

        // Counts in the export audit context come from these Bookings, Batches and Consents lists.
        return new GdprSubjectExportDto
        {
            GeneratedAtUtc = DateTime.UtcNow,
            CandidateId = candidate.CandidateId,
            Name = candidate.Name,
            BirthDate = candidate.BirthDate,
            Email = candidate.Email,
            Phone = candidate.Phone,
            PostCode = candidate.PostCode,
            City = candidate.City,
            Address = candidate.Address,
            Note = candidate.Note,
            SchoolName = candidate.School?.Name,
            AnonymizedAt = candidate.AnonymizedAt,
            Parent = candidate.Parent is null ? null : new GdprParentDto
            {
                Name = candidate.Parent.Name,
                Email = candidate.Parent.Email,
                Phone = candidate.Parent.Phone,
                PostCode = candidate.Parent.PostCode,
                City = candidate.Parent.City,
                Address = candidate.Parent.Address,
                Relationship = candidate.Parent.Relationship,
                IdNumber = candidate.Parent.IdNumber,
                AnonymizedAt = candidate.Parent.AnonymizedAt
            },
            Bookings = bookings.Select(b => new GdprBookingDto
            {
                Reference = b.Reference,
                ExamLanguage = b.Exam?.Language?.Name,
                ExamDate = b.Exam?.ExamDate,
                Status = b.Status
            }).ToList(),
            Batches = batches.Select(b => new GdprBatchDto
            {
                Reference = b.Reference,
                Status = b.Status,
                DeclaredAmount = b.DeclaredAmount,
                PaidAt = b.PaidAt,
                BillingName = b.BillingName
            }).ToList(),
            Consents = consents.Select(c => new GdprConsentDto
            {
                ConsentType = c.ConsentType,
                Granted = c.Granted,
                PolicyVersion = c.PolicyVersion,
                CreatedAt = c.CreatedAt,
                IpAddress = c.IpAddress
            }).ToList()
        };
    }
}

/*
 * Handles listing, creating, updating and deleting exam groups and exams, plus the language and
 * venue lists the exam editor uses. For each entity, POST and PUT share one save helper that
 * treats id 0 as create, so the two routes differ only in the id they pass. Exam updates use
 * optimistic concurrency: the RowVersion the client loaded is set as the original value, so a save
 * against a row changed in between answers 409. Each handler opens its own short-lived DbContext
 * from the factory.
 */
using Junior.Core.Contracts;
using Junior.Datarouter.Data;
using Junior.Datarouter.Models;
using Microsoft.EntityFrameworkCore;

namespace Junior.Datarouter.Endpoints;

/// <summary>
/// Exam groups and exam sessions for the operations screens. A refusal answers 400 (invalid) or
/// 409 (in use) with a message the screen shows as it is.
/// </summary>
public static class ExamEndpoints
{
    public static IEndpointRouteBuilder MapExamEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapGet("/api/exam-groups", async (IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            await using var db = await dbFactory.CreateDbContextAsync(ct);
            // Groups are projected straight to the DTO and ordered by Code.
            return Results.Ok(await db.ExamGroups.AsNoTracking().OrderBy(g => g.Code)
                .Select(g => new ExamGroupDto { Id = g.ExamGroupId, Code = g.Code, Name = g.Name }).ToListAsync(ct));
        });
        // POST passes id 0 so SaveGroupAsync creates a group. Any Id inside the dto is ignored on
        // both routes.
        app.MapPost("/api/exam-groups", (ExamGroupDto dto, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
            SaveGroupAsync(0, dto, dbFactory, ct));
        app.MapPut("/api/exam-groups/{id:int}", (int id, ExamGroupDto dto, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
            SaveGroupAsync(id, dto, dbFactory, ct));
        app.MapDelete("/api/exam-groups/{id:int}", async (int id, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            await using var db = await dbFactory.CreateDbContextAsync(ct);
            // Unlike the exam delete, this makes no usage check before removing the group.
            var group = await db.ExamGroups.FindAsync([id], ct);
            if (group is null) return Results.NotFound(new { error = "A csoport nem található." });
            db.ExamGroups.Remove(group);
            await db.SaveChangesAsync(ct);
            return Results.NoContent();
        });

        app.MapGet("/api/exams", async (bool? activeOnly, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            await using var db = await dbFactory.CreateDbContextAsync(ct);
            var exams = db.Exams.AsNoTracking();
            // Only an explicit true filters; false or a missing value lists every exam.
            if (activeOnly == true) exams = exams.Where(e => e.Active);
            // Newest exam date first, then the highest id. Language and venue names come through
            // navigations and BookingCount through a count, all projected in the query, so no
            // entities are loaded. RowVersion is sent so the editor can hand it back on save.
            return Results.Ok(await exams.OrderByDescending(e => e.ExamDate).ThenByDescending(e => e.ExamId)
                .Select(e => new ExamDto
                {
                    Id = e.ExamId,
                    ExamDate = e.ExamDate,
                    LangId = e.LanguageId,
                    LanguageName = e.Language!.Name,
                    PlaceId = e.VenueId,
                    PlaceName = e.Venue!.Name,
                    LabTime = e.LabTime,
                    WriTime = e.WriTime,
                    OrlTime = e.OrlTime,
                    WriMaxPoint = e.WriMaxPoint,
                    OrlMaxPoint = e.OrlMaxPoint,
                    Price = e.Price,
                    Note = e.Note,
                    Active = e.Active,
                    IsPrivate = e.IsPrivate,
                    RowVersion = e.RowVersion,
                    BookingCount = e.Bookings.Count
                }).ToListAsync(ct));
        });
        app.MapGet("/api/exams/lookups", async (IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            await using var db = await dbFactory.CreateDbContextAsync(ct);
            // Languages are ordered by id and venues by name, both as plain id-name pairs.
            return Results.Ok(new ExamLookupsDto
            {
                Languages = await db.Languages.AsNoTracking().OrderBy(l => l.LanguageId)
                    .Select(l => new LookupItemDto { Id = l.LanguageId, Name = l.Name }).ToListAsync(ct),
                Venues = await db.Venues.AsNoTracking().OrderBy(v => v.Name)
                    .Select(v => new LookupItemDto { Id = v.VenueId, Name = v.Name }).ToListAsync(ct)
            });
        });
        // POST creates through id 0, and the reply carries only the new id.
        app.MapPost("/api/exams", (ExamDto dto, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
            SaveExamAsync(0, dto, dbFactory, ct));
        app.MapPut("/api/exams/{id:int}", (int id, ExamDto dto, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
            SaveExamAsync(id, dto, dbFactory, ct));
        app.MapDelete("/api/exams/{id:int}", async (int id, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct) =>
        {
            await using var db = await dbFactory.CreateDbContextAsync(ct);
            // Groups of the exam cascade away with it in the schema, so only bookings need
            // checking here.
            var exam = await db.Exams.FindAsync([id], ct);
            if (exam is null) return Results.NotFound(new { error = "A vizsga nem található." });
            // Bookings block the delete (Restrict), so say why before the database refuses.
            if (await db.Bookings.AnyAsync(b => b.ExamId == id, ct))
                return Results.Conflict(new { error = "A vizsgára már van jelentkezés, ezért nem törölhető." });
            db.Exams.Remove(exam);
            await db.SaveChangesAsync(ct);
            return Results.NoContent();
        });
        return app;
    }

    /// <summary>Creates (id 0) or updates a group; the code is required, at most 10 characters and unique.</summary>
    private static async Task<IResult> SaveGroupAsync(int id, ExamGroupDto dto, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct)
    {
        // A null code becomes empty and fails the required check. Length is measured after
        // trimming, so '  ABC  ' passes and is stored as 'ABC'.
        var code = dto.Code?.Trim() ?? "";
        if (code.Length == 0) return Results.BadRequest(new { error = "A kód megadása kötelező." });
        if (code.Length > 10) return Results.BadRequest(new { error = "A kód legfeljebb 10 karakter lehet." });

        await using var db = await dbFactory.CreateDbContextAsync(ct);
        // For any id other than 0, a missing row answers 404 before the uniqueness check runs.
        var group = id == 0 ? new ExamGroup() : await db.ExamGroups.FindAsync([id], ct);
        if (group is null) return Results.NotFound(new { error = "A csoport nem található." });
        // Excluding the group's own id lets a save that keeps its code pass. For a new group, id 0
        // matches no autoincremented row, so every stored code counts. Codes are compared as
        // stored, and the unique index on Code backs this check in the database.
        if (await db.ExamGroups.AnyAsync(g => g.Code == code && g.ExamGroupId != id, ct))
            return Results.BadRequest(new { error = $"A(z) „{code}” kód már foglalt." });

        group.Code = code;
        // A missing name is stored as empty text, because the Name column is not nullable.
        group.Name = dto.Name?.Trim() ?? "";
        if (id == 0) db.ExamGroups.Add(group);
        await db.SaveChangesAsync(ct);
        // For a new group, SaveChangesAsync fills in ExamGroupId, so the reply carries the
        // generated id.
        return Results.Ok(new ExamGroupDto { Id = group.ExamGroupId, Code = group.Code, Name = group.Name });
    }

    /// <summary>
    /// Copies every editable field from the dto as given. It answers 404 for an unknown id and 409
    /// on a version conflict.
    /// </summary>
    private static async Task<IResult> SaveExamAsync(int id, ExamDto dto, IDbContextFactory<JuniorDbContext> dbFactory, CancellationToken ct)
    {
        await using var db = await dbFactory.CreateDbContextAsync(ct);
        var exam = id == 0 ? new Exam() : await db.Exams.FindAsync([id], ct);
        if (exam is null) return Results.NotFound(new { error = "A vizsga nem található." });
        // The update only succeeds against the version the editor was loaded from.
        if (id != 0) db.Entry(exam).Property(e => e.RowVersion).OriginalValue = dto.RowVersion;

        exam.ExamDate = dto.ExamDate;
        exam.LanguageId = dto.LangId;
        exam.VenueId = dto.PlaceId;
        exam.LabTime = dto.LabTime;
        exam.WriTime = dto.WriTime;
        exam.OrlTime = dto.OrlTime;
        exam.WriMaxPoint = dto.WriMaxPoint;
        exam.OrlMaxPoint = dto.OrlMaxPoint;
        exam.Price = dto.Price;
        exam.Note = dto.Note;
        exam.Active = dto.Active;
        exam.IsPrivate = dto.IsPrivate;
        // A new exam is added only after its fields are set. The save fills in ExamId, and no
        // original RowVersion is set because there is nothing to compare.
        if (id == 0) db.Exams.Add(exam);
        try
        {
            // EF Core puts the original RowVersion in the UPDATE's WHERE clause. If the stored
            // value differs from the one the client sent, no row is affected and this throws
            // DbUpdateConcurrencyException.
            await db.SaveChangesAsync(ct);
        }
        catch (DbUpdateConcurrencyException)
        {
            return Results.Conflict(new { error = "Közben valaki más módosította a vizsgát; töltsd újra az oldalt." });
        }
        // The reply carries only the id, not the new RowVersion, so a further edit needs a reload.
        return Results.Ok(new ExamDto { Id = exam.ExamId });
    }
}

/*
 * Drives the datarouter's GDPR endpoints end to end over HTTP. Each test seeds its own candidate
 * straight through the database context, then searches, previews, exports or anonymizes through
 * the client and reads the history endpoint to check the audit rows. All tests share one
 * DatarouterHost and its SQLite file through the class fixture, so every test seeds a distinct
 * name to keep searches and histories apart. Export and anonymize are sent with Verified; requests
 * that leave out one of its fields show what the endpoints refuse.
 */
using System.Net;
using System.Net.Http.Json;
using Junior.Core.Contracts;
using Junior.Datarouter.Models;

namespace Junior.Datarouter.Tests;

public sealed class GdprTests(DatarouterHost host) : IClassFixture<DatarouterHost>
{
    /// <summary>
    /// Fills both the identity confirmation and the note, so it passes the checks that the refused
    /// requests probe by leaving one out; its Note reappears at the end of the export's audit
    /// context.
    /// </summary>
    private static readonly GdprActionRequest Verified = new() { IdentityVerified = true, Note = "Érintett kérése e-mailben" };

    /// <summary>A candidate with a school, a parent, a booking in a paid batch and a consent.</summary>
    private int Seed(string name, Parent? parent = null)
    {
        // Seeding goes straight to the database, not through the API, so seeding writes no audit
        // rows.
        using var db = host.Db();
        var batch = new RegistrationBatch { Reference = "B-" + name, Status = "paid", DeclaredAmount = 20000, BillingName = "Számlás" };
        var candidate = new Candidate
        {
            Name = name, Email = name.Replace(' ', '.') + "@pelda.hu", Phone = "+3611", City = "Pécs",
            BirthDate = new DateTime(2012, 3, 4), School = new School { Name = "Iskola" },
            Parent = parent ?? new Parent { Name = "Szülő " + name, IdNumber = "123456AB" },
        };
        // Relies on a language with key 1 existing after the migrations bundle ran; the preview
        // test expects its name to read Angol.
        var language = db.Languages.Find(1)!;
        candidate.Bookings.Add(new Booking { Reference = "R-" + name, Status = "approved", Batch = batch, Exam = new Exam { Language = language, ExamDate = new DateTime(2026, 8, 5) } });
        db.Candidates.Add(candidate);
        // The consent links to the batch rather than to the candidate, yet the export tests expect
        // it among this candidate's consents.
        db.Consents.Add(new Consent { ConsentType = "privacy", Granted = true, PolicyVersion = "1. verzió", RegistrationBatch = batch, CreatedAt = DateTime.UtcNow });
        // SaveChanges assigns the database keys, so CandidateId is read only after it; it also
        // fills the key of a parent passed in.
        db.SaveChanges();
        return candidate.CandidateId;
    }

    [Fact]
    public async Task Search_finds_subjects_by_name_or_email()
    {
        var id = Seed("Keresett Kata");
        var http = host.Client();

        var byName = await http.GetFromJsonAsync<List<GdprSubjectSummaryDto>>("/api/gdpr/subjects?q=Keresett");
        // Seed builds the e-mail by replacing the space with a dot, so "Keresett.Kata@" matches
        // the start of this candidate's address.
        var byEmail = await http.GetFromJsonAsync<List<GdprSubjectSummaryDto>>("/api/gdpr/subjects?q=Keresett.Kata@");
        // %20 decodes to one space; a blank query is expected to return no subjects at all.
        var blank = await http.GetFromJsonAsync<List<GdprSubjectSummaryDto>>("/api/gdpr/subjects?q=%20");

        var hit = Assert.Single(byName!);
        // HasParent is true because Seed always attaches a parent.
        Assert.Equal((id, "Iskola", true), (hit.CandidateId, hit.SchoolName, hit.HasParent));
        Assert.Equal(id, Assert.Single(byEmail!).CandidateId);
        Assert.Empty(blank!);
    }

    [Fact]
    public async Task Preview_shows_the_whole_record_without_an_audit_row()
    {
        var id = Seed("Előnézet Ede");
        var http = host.Client();

        var dto = await http.GetFromJsonAsync<GdprSubjectExportDto>($"/api/gdpr/subjects/{id}");

        Assert.Equal("123456AB", dto!.Parent!.IdNumber);
        var booking = Assert.Single(dto.Bookings);
        Assert.Equal(("Angol", "approved"), (booking.ExamLanguage, booking.Status));
        Assert.Equal(20000, Assert.Single(dto.Batches).DeclaredAmount);
        Assert.Equal("1. verzió", Assert.Single(dto.Consents).PolicyVersion);
        // The preview is a GET and must leave the history empty, unlike the export POST.
        Assert.Empty((await http.GetFromJsonAsync<List<GdprSubjectEventDto>>($"/api/gdpr/subjects/{id}/history"))!);
        // An unknown candidate id answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("/api/gdpr/subjects/999999")).StatusCode);
    }

    [Fact]
    public async Task Export_needs_verified_identity_and_is_audited_with_the_acting_user()
    {
        var id = Seed("Export Elek");
        var http = host.Client(user: "admin.anna");

        // Without IdentityVerified the export is refused with 400 and logs nothing, which is why
        // the history holds a single row.
        var refused = await http.PostAsJsonAsync($"/api/gdpr/subjects/{id}/export", new GdprActionRequest { Note = "kérés" });
        var exported = await http.PostAsJsonAsync($"/api/gdpr/subjects/{id}/export", Verified);
        var history = await http.GetFromJsonAsync<List<GdprSubjectEventDto>>($"/api/gdpr/subjects/{id}/history");

        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Contains("azonosítását meg kell erősíteni", await refused.Content.ReadAsStringAsync());
        Assert.Equal("Export Elek", (await exported.Content.ReadFromJsonAsync<GdprSubjectExportDto>())!.Name);
        var audit = Assert.Single(history!);
        Assert.Equal(("gdpr.export", "admin.anna"), (audit.Action, audit.Actor));
        // The context ends with the counts from Seed (1 booking, 1 batch, 1 consent), then the
        // note from Verified.
        Assert.EndsWith("1 jelentkezés, 1 tétel, 1 hozzájárulás — Kérelem: Érintett kérése e-mailben", audit.Context);
    }

    [Fact]
    public async Task Anonymize_requires_a_note_and_clears_the_personal_fields()
    {
        var id = Seed("Törlendő Tóbiás");
        var http = host.Client(user: "admin.anna");

        // Identity is verified but the note is missing, and anonymizing is refused with 400.
        var noNote = await http.PostAsJsonAsync($"/api/gdpr/subjects/{id}/anonymize", new GdprActionRequest { IdentityVerified = true });
        var result = await (await http.PostAsJsonAsync($"/api/gdpr/subjects/{id}/anonymize", Verified)).Content.ReadFromJsonAsync<GdprAnonymizeResultDto>();
        // A repeat on the same candidate must report AlreadyAnonymized with neither flag set, and
        // it adds no second audit row.
        var again = await (await http.PostAsJsonAsync($"/api/gdpr/subjects/{id}/anonymize", Verified)).Content.ReadFromJsonAsync<GdprAnonymizeResultDto>();
        var dto = await http.GetFromJsonAsync<GdprSubjectExportDto>($"/api/gdpr/subjects/{id}");

        Assert.Equal(HttpStatusCode.BadRequest, noNote.StatusCode);
        Assert.True(result!.CandidateAnonymized && result.ParentAnonymized && !result.AlreadyAnonymized);
        Assert.True(again!.AlreadyAnonymized);
        Assert.False(again.CandidateAnonymized || again.ParentAnonymized);
        // The name becomes the fixed Anonimizált text while the contact fields and birth date read
        // null.
        Assert.Equal(("Anonimizált", null, null, null), (dto!.Name, dto.Email, dto.Phone, dto.BirthDate));
        Assert.Null(dto.Parent!.IdNumber);
        // The booking row survives with its reference, so counts built on bookings still hold.
        Assert.Equal("R-Törlendő Tóbiás", Assert.Single(dto.Bookings).Reference);
        var audit = Assert.Single((await http.GetFromJsonAsync<List<GdprSubjectEventDto>>($"/api/gdpr/subjects/{id}/history"))!);
        Assert.Equal(("gdpr.anonymize", "admin.anna"), (audit.Action, audit.Actor));
    }

    [Fact]
    public async Task A_shared_parent_is_kept_while_another_child_is_not_anonymized()
    {
        var parent = new Parent { Name = "Közös Szülő", Email = "kozos@pelda.hu" };
        var first = Seed("Első Testvér", parent);
        int second;
        using (var db = host.Db())
        {
            // parent.ParentId was filled by the SaveChanges in Seed, so both siblings point at one
            // parent row.
            var sibling = new Candidate { Name = "Második Testvér", ParentId = parent.ParentId };
            db.Candidates.Add(sibling);
            db.SaveChanges();
            second = sibling.CandidateId;
        }
        var http = host.Client();

        // The first anonymization keeps the parent because the second child is still live; once
        // the second child is anonymized too, the parent is cleared with it.
        var one = await (await http.PostAsJsonAsync($"/api/gdpr/subjects/{first}/anonymize", Verified)).Content.ReadFromJsonAsync<GdprAnonymizeResultDto>();
        var two = await (await http.PostAsJsonAsync($"/api/gdpr/subjects/{second}/anonymize", Verified)).Content.ReadFromJsonAsync<GdprAnonymizeResultDto>();

        Assert.True(one!.CandidateAnonymized);
        Assert.False(one.ParentAnonymized);
        Assert.True(two!.ParentAnonymized);
    }
}

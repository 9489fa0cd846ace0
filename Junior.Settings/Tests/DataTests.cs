/*
 * Calls Settings' GDPR and mail-rule endpoints as admin.anna, with Settings forwarding requests to
 * a datarouter that has its own test database. The GDPR test writes a candidate straight into the
 * database. It then searches for it, previews it, exports it and anonymises it through Settings,
 * and reads back the recorded history. The mail-rule tests cover create, update, list and delete,
 * and the status codes returned for a duplicate or blank key, unknown ids and system rules.
 */
using System.Net;
using System.Net.Http.Json;
using Junior.Core.Contracts;
using Junior.Datarouter.Models;
using Microsoft.EntityFrameworkCore;

namespace Junior.Settings.Tests;

public sealed class DataTests(SystemFixture system) : IClassFixture<SystemFixture>
{
    /// <summary>
    /// Every access builds a fresh client with a Settings token and the acting-user header, so the
    /// datarouter records admin.anna as the actor.
    /// </summary>
    private HttpClient Http => system.Settings.Client("admin.anna");

    [Fact]
    public async Task Gdpr_requests_pass_through_to_the_datarouter()
    {
        int id;
        using (var db = system.Datarouter.Db())
        {
            var candidate = new Candidate { Name = "Gdpr Géza", Email = "geza@pelda.hu" };
            db.Candidates.Add(candidate);
            db.SaveChanges();
            // The id is read after SaveChanges, once the database has assigned it.
            id = candidate.CandidateId;
        }
        var request = new GdprActionRequest { IdentityVerified = true, Note = "Kérés telefonon, 2026-12-01" };

        var found = await Http.GetFromJsonAsync<List<GdprSubjectSummaryDto>>("/api/system/gdpr/subjects?q=Géza");
        var preview = await Http.GetFromJsonAsync<GdprSubjectExportDto>($"/api/system/gdpr/subjects/{id}");
        // Anonymising without a Note is refused with 400, and the error text is checked below.
        var refused = await Http.PostAsJsonAsync($"/api/system/gdpr/subjects/{id}/anonymize", new GdprActionRequest { IdentityVerified = true });
        var exported = await Http.PostAsJsonAsync($"/api/system/gdpr/subjects/{id}/export", request);
        // Export runs before anonymise, so the export still sees the candidate's real data.
        var anonymized = await (await Http.PostAsJsonAsync($"/api/system/gdpr/subjects/{id}/anonymize", request)).Content.ReadFromJsonAsync<GdprAnonymizeResultDto>();
        var history = await Http.GetFromJsonAsync<List<GdprSubjectEventDto>>($"/api/system/gdpr/subjects/{id}/history");

        Assert.Equal(id, Assert.Single(found!).CandidateId);
        Assert.Equal("geza@pelda.hu", preview!.Email);
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Contains("A kérelem rögzítése kötelező", (await refused.Content.ReadFromJsonAsync<Dictionary<string, string>>())!["error"]);
        Assert.Equal(HttpStatusCode.OK, exported.StatusCode);
        Assert.True(anonymized!.CandidateAnonymized);
        // Only the two accepted actions appear in the history; the refused call adds none.
        Assert.Equal([("gdpr.anonymize", "admin.anna"), ("gdpr.export", "admin.anna")], history!.Select(h => (h.Action, h.Actor!)));
        Assert.Equal(HttpStatusCode.NotFound, (await Http.GetAsync("/api/system/gdpr/subjects/999999")).StatusCode);
    }

    /// <summary>
    /// Builds a valid enabled rule; only the key and name vary between calls.
    /// </summary>
    private static MailRuleSaveDto Rule(string key, string name = "Emlékeztető") =>
        new() { Key = key, Name = name, TriggerEvent = "ExamReminder", Recipient = "Candidates", IsEnabled = true, Subject = "Holnap vizsga" };

    [Fact]
    public async Task Mail_rules_are_listed_created_updated_and_deleted()
    {
        var created = await (await Http.PostAsJsonAsync("/api/system/mail-rules", Rule("Reminder"))).Content.ReadFromJsonAsync<MailRuleDto>();
        var updated = await (await Http.PutAsJsonAsync($"/api/system/mail-rules/{created!.Id}", Rule("Reminder", "Vizsga előtti nap"))).Content.ReadFromJsonAsync<MailRuleDto>();
        var listed = await Http.GetFromJsonAsync<List<MailRuleDto>>("/api/system/mail-rules");
        var deleted = await Http.DeleteAsync($"/api/system/mail-rules/{created.Id}");

        // Rules created through the API are not system rules.
        Assert.Equal(("Reminder", false, "Holnap vizsga"), (created.Key, created.IsSystem, created.Subject));
        Assert.Equal("Vizsga előtti nap", updated!.Name);
        // ScheduleNotice is a system rule in the starting data.
        Assert.Contains(listed!, r => r is { Key: "ScheduleNotice", IsSystem: true });
        Assert.Contains(listed!, r => r.Id == created.Id);
        Assert.Equal(HttpStatusCode.NoContent, deleted.StatusCode);
    }

    [Fact]
    public async Task Invalid_rules_and_system_rule_deletes_are_refused()
    {
        // A key already used by a system rule is refused, and so is a blank key on the next line.
        Assert.Equal(HttpStatusCode.BadRequest, (await Http.PostAsJsonAsync("/api/system/mail-rules", Rule("ScheduleNotice"))).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Http.PostAsJsonAsync("/api/system/mail-rules", Rule(" "))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Http.PutAsJsonAsync("/api/system/mail-rules/9999", Rule("Other"))).StatusCode);
        // A PUT to id 1 answers 404, the same as an unknown id.
        Assert.Equal(HttpStatusCode.NotFound, (await Http.PutAsJsonAsync("/api/system/mail-rules/1", Rule("ScheduleNotice"))).StatusCode);
        // Deleting id 2 and deleting an unknown id both answer 409, not 404.
        Assert.Equal(HttpStatusCode.Conflict, (await Http.DeleteAsync("/api/system/mail-rules/2")).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await Http.DeleteAsync("/api/system/mail-rules/9999")).StatusCode);
        // After all the refused calls, the four system rules are still there.
        Assert.Equal(4, (await Http.GetFromJsonAsync<List<MailRuleDto>>("/api/system/mail-rules"))!.Count(r => r.IsSystem));
    }
}

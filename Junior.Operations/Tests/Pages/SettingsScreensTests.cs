/*
 * Exercises the legal-documents editor and the email outbox monitor through bUnit. The
 * legal-documents tests type a title and a body, watch the live preview, confirm a publish and
 * open the version history. One of them first posts a competing version straight to the
 * datarouter, so the screen publishes over a base version that is no longer current. The outbox
 * test seeds two messages and drives open, retry, cancel, pause and resume from the screen. It
 * then checks the lasting effects in the outbox table and the audit log.
 */
using System.Net.Http.Json;
using Bunit;
using Junior.Core.Contracts;
using Junior.Core.Services;
using Junior.Datarouter.Models;
using Junior.Operations.Components.Pages;
using Junior.Settings.Tests;
using Microsoft.EntityFrameworkCore;

namespace Junior.Operations.Tests.Pages;

public sealed class LegalDocumentsTests(SystemFixture system) : ScreenContext(system)
{
    [Fact]
    public void A_document_is_edited_previewed_and_published_as_a_new_version()
    {
        var cut = Render<LegalDocuments>();
        // Two textareas mean both documents have loaded; the second belongs to the exam rules
        // document, as the stale-version test relies on.
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("textarea").Count), Wait);

        // Input raises the input event rather than change, which is what updates the preview and
        // the unsaved-changes marker while typing.
        Act(cut, () => cut.FindAll("input.form-control")[0].Input("Adatkezelési tájékoztató"));
        Act(cut, () => cut.FindAll("textarea")[0].Input("# Bevezetés\n- **adat**"));
        // The markdown level-one heading shows in the preview as an h2 element.
        cut.WaitForAssertion(() => Assert.Contains("<h2>Bevezetés</h2>", cut.Markup), Wait);
        Assert.Contains("nem mentett módosítás", cut.Markup);
        // Publishing asks for confirmation first; nothing is published until "Igen, közzéteszem"
        // is clicked.
        Act(cut, () => Button(cut, "Közzététel").Click());
        cut.WaitForAssertion(() => Assert.Contains("Közzéteszed új verzióként", cut.Markup), Wait);
        Act(cut, () => Button(cut, "Igen, közzéteszem").Click());

        // The first publish of this document becomes version 1.
        cut.WaitForAssertion(() => Assert.Contains("Adatkezelési tájékoztató: 1. verzió közzétéve.", cut.Markup), Wait);
        // The published version records the signed-in user from ScreenContext.
        Assert.Contains("admin.anna", cut.Markup);
        Act(cut, () => cut.FindAll("button").First(b => b.TextContent.Contains("Korábbi verziók")).Click());
        cut.WaitForAssertion(() => Assert.Contains("Megtekint", cut.Markup), Wait);
        // Loading an earlier version puts its body back into the editor textarea exactly as it was
        // published.
        Act(cut, () => Button(cut, "Szerkesztőbe").Click());
        cut.WaitForAssertion(() => Assert.Equal("# Bevezetés\n- **adat**", cut.FindAll("textarea")[0].GetAttribute("value")), Wait);
    }

    [Fact]
    public async Task Publishing_over_a_newer_version_shows_the_stale_message()
    {
        var cut = Render<LegalDocuments>();
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("textarea").Count), Wait);
        // Publishing from BaseVersion 0 directly through the API creates a newer version, while
        // the screen still holds the state it loaded before.
        var other = await System.Datarouter.Client().PostAsJsonAsync($"/api/legal-documents/{LegalDocumentKeys.ExamRules}/versions",
            new LegalDocumentSaveDto { Title = "Szabályzat", Body = "Más szöveg", BaseVersion = 0 });
        other.EnsureSuccessStatusCode();

        Act(cut, () => cut.FindAll("textarea")[1].Input("Saját szöveg"));
        cut.WaitForAssertion(() => Assert.Contains("Saját szöveg", cut.Markup), Wait);
        // Each document has its own Közzététel button, so the last one belongs to the second
        // document.
        Act(cut, () => cut.FindAll("button").Where(b => b.TextContent.Trim() == "Közzététel").Last().Click());
        Act(cut, () => Button(cut, "Igen, közzéteszem").Click());

        // The publish is refused because its base version is no longer the newest.
        cut.WaitForAssertion(() => Assert.Contains("Közben valaki más új verziót tett közzé.", cut.Markup), Wait);
    }
}

public sealed class EmailOutboxTests(SystemFixture system) : ScreenContext(system)
{
    [Fact]
    public async Task The_monitor_opens_retries_cancels_and_pauses()
    {
        using (var db = System.Datarouter.Db())
        {
            // One message has five attempts and an error, the other is fresh and has a body, so
            // the screen has two different rows to act on.
            db.EmailOutbox.AddRange(
                new EmailOutbox { To = "elakadt@pelda.hu", Subject = "Beosztás", AttemptCount = 5, LastError = "550", CreatedAt = DateTime.UtcNow.AddHours(-2) },
                new EmailOutbox { To = "varakozo@pelda.hu", Subject = "Visszaigazolás", Body = "Szia!", CreatedAt = DateTime.UtcNow.AddHours(-1) });
            db.SaveChanges();
        }
        var cut = Render<SystemEmailOutbox>();
        // Reads as "2 shown of 2 matches": both seeded rows are listed.
        cut.WaitForAssertion(() => Assert.Contains("2 megjelenítve 2 találatból.", cut.Markup), Wait);

        // The first button in the row opens the message, whose body "Szia!" then shows.
        Act(cut, () => cut.FindAll("tr").Single(r => r.TextContent.Contains("varakozo@")).QuerySelectorAll("button")[0].Click());
        cut.WaitForAssertion(() => Assert.Contains("Szia!", cut.Markup), Wait);
        // Button takes the first "Újraküldés" on the page; the closing checks find the remaining
        // message's attempt count back at 0.
        Act(cut, () => Button(cut, "Újraküldés").Click());
        cut.WaitForAssertion(() => Assert.Contains("A levél visszakerült a küldési sorba.", cut.Markup), Wait);
        // The last button in the row asks for confirmation before cancelling.
        Act(cut, () => cut.FindAll("tr").Single(r => r.TextContent.Contains("varakozo@")).QuerySelectorAll("button").Last().Click());
        cut.WaitForAssertion(() => Assert.Contains("Biztosan törli", cut.Markup), Wait);
        // The dialog adds a second "Törlés" button, so the last one is the confirmation.
        Act(cut, () => cut.FindAll("button").Last(b => b.TextContent.Trim() == "Törlés").Click());
        cut.WaitForAssertion(() => Assert.Contains("A levél törölve — nem fog kimenni.", cut.Markup), Wait);
        Act(cut, () => Button(cut, "Kiküldés leállítása").Click());
        cut.WaitForAssertion(() => Assert.Contains("KIKÜLDÉS LEÁLLÍTVA", cut.Markup), Wait);
        Act(cut, () => Button(cut, "Kiküldés folytatása").Click());
        cut.WaitForAssertion(() => Assert.Contains("KIKÜLDÉS AKTÍV", cut.Markup), Wait);

        using var check = System.Datarouter.Db();
        // Only the stuck message is left, because the waiting one was cancelled.
        Assert.Equal(["elakadt@pelda.hu"], await check.EmailOutbox.Select(m => m.To).ToListAsync());
        Assert.Equal(0, (await check.EmailOutbox.SingleAsync()).AttemptCount);
        // Sorted by action, so cancel comes before view; retry and pause leave no entry under this
        // actor.
        Assert.Equal(["email.cancel", "email.view"], await check.AuditLogs.Where(a => a.Actor == "admin.anna")
            .OrderBy(a => a.Action).Select(a => a.Action).ToListAsync());
    }
}

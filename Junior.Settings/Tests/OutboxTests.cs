/*
 * Tests Settings' email outbox endpoints, which pass through to the datarouter's outbox table.
 * Seed empties the table and inserts one message per state: pending, retrying, stuck and sent. It
 * returns their generated ids by state name, so each test that calls it starts from the same rows
 * whatever earlier tests left behind. The tests check summary counts and list filters, the audit
 * entry written when a message is opened, which messages may be retried or cancelled, and the
 * pause switch.
 */
using System.Net;
using System.Net.Http.Json;
using Junior.Core.Contracts;
using Junior.Datarouter.Models;
using Microsoft.EntityFrameworkCore;

namespace Junior.Settings.Tests;

public sealed class OutboxTests(SystemFixture system) : IClassFixture<SystemFixture>
{
    private HttpClient Http => system.Settings.Client("admin.anna");

    /// <summary>One message of each status; returns their ids by status.</summary>
    private Dictionary<string, int> Seed()
    {
        using var db = system.Datarouter.Db();
        var now = DateTime.UtcNow;
        // The states come only from these fields: no attempts for pending, 2 attempts with an
        // error for retrying, 5 for stuck, and SentAt set for sent, as the monitor test's status
        // list confirms.
        var rows = new Dictionary<string, EmailOutbox>
        {
            ["pending"] = new() { To = "uj@pelda.hu", Subject = "Visszaigazolás", RuleKey = "RegistrationConfirmation", CreatedAt = now.AddHours(-3) },
            ["retrying"] = new() { To = "masik@pelda.hu", Subject = "Vizsgabeosztás", AttemptCount = 2, LastError = "timeout", CreatedAt = now.AddHours(-2) },
            ["stuck"] = new() { To = "rossz@pelda.hu", Subject = "Vizsgabeosztás", AttemptCount = 5, LastError = "550", CreatedAt = now.AddHours(-1) },
            ["sent"] = new() { To = "kesz@pelda.hu", Subject = "Vizsgabeosztás", IsHtml = true, Body = "<p>Szia</p>", CreatedAt = now.AddMinutes(-30), SentAt = now.AddMinutes(-29),
                Attachments = { new EmailOutboxAttachment { FileName = "Vizsgabeosztás.pdf", ContentType = "application/pdf" } } },
        };
        // The fixture is shared by every test in the class, so old rows are removed first to keep
        // the counts exact.
        db.EmailOutbox.RemoveRange(db.EmailOutbox);
        db.EmailOutbox.AddRange(rows.Values);
        db.SaveChanges();
        // Ids are read after SaveChanges, once the database has filled them in.
        return rows.ToDictionary(r => r.Key, r => r.Value.EmailOutboxId);
    }

    [Fact]
    public async Task Monitor_counts_each_status_and_filters_the_list()
    {
        var ids = Seed();

        var all = await Http.GetFromJsonAsync<EmailOutboxMonitorDto>("/api/system/email-outbox");
        var stuck = await Http.GetFromJsonAsync<EmailOutboxMonitorDto>("/api/system/email-outbox?status=stuck");
        var search = await Http.GetFromJsonAsync<EmailOutboxMonitorDto>("/api/system/email-outbox?q=Vizsgabeoszt&take=1");
        var byRule = await Http.GetFromJsonAsync<EmailOutboxMonitorDto>("/api/system/email-outbox?ruleKey=RegistrationConfirmation");
        // A start date two days ahead excludes every seeded message.
        var future = await Http.GetFromJsonAsync<EmailOutboxMonitorDto>($"/api/system/email-outbox?from={DateTime.Today.AddDays(2):yyyy-MM-dd}");

        var s = all!.Summary;
        // Each state counts once, and the sent message falls within the last 24 hours.
        Assert.Equal((1, 1, 1, 1), (s.Pending, s.Retrying, s.Stuck, s.SentLast24h));
        // Newest first by CreatedAt: sent at -30 minutes, then stuck at -1 hour, retrying at -2
        // hours, pending at -3 hours.
        Assert.Equal(["sent", "stuck", "retrying", "pending"], all.Items.Select(i => i.Status));
        Assert.Equal("Vizsgabeosztás.pdf", Assert.Single(all.Items[0].AttachmentNames));
        Assert.Equal(ids["stuck"], Assert.Single(stuck!.Items).Id);
        // Three subjects contain "Vizsgabeoszt"; take=1 limits the items but TotalMatching still
        // counts all three.
        Assert.Equal((3, 1), (search!.TotalMatching, search.Items.Count));
        Assert.Equal(ids["pending"], Assert.Single(byRule!.Items).Id);
        Assert.Empty(future!.Items);
    }

    [Fact]
    public async Task Opening_a_message_is_audited_with_the_reader()
    {
        var ids = Seed();

        var detail = await Http.GetFromJsonAsync<EmailOutboxDetailDto>($"/api/system/email-outbox/{ids["sent"]}");

        Assert.Equal(("<p>Szia</p>", true), (detail!.Body, detail.IsHtml));
        using var db = system.Datarouter.Db();
        // The audit entry stores the message id as text in TargetId.
        var audit = await db.AuditLogs.SingleAsync(a => a.Action == "email.view" && a.TargetId == ids["sent"].ToString());
        Assert.Equal("admin.anna", audit.Actor);
        Assert.Equal(HttpStatusCode.NotFound, (await Http.GetAsync("/api/system/email-outbox/999999")).StatusCode);
    }

    [Fact]
    public async Task Retry_requeues_a_stuck_message_and_cancel_deletes_an_unsent_one()
    {
        var ids = Seed();

        var retried = await Http.PostAsync($"/api/system/email-outbox/{ids["stuck"]}/retry", null);
        var cancelled = await Http.DeleteAsync($"/api/system/email-outbox/{ids["retrying"]}");
        var cancelSent = await Http.DeleteAsync($"/api/system/email-outbox/{ids["sent"]}");
        var retrySent = await Http.PostAsync($"/api/system/email-outbox/{ids["sent"]}/retry", null);

        // The stuck message can be retried and the retrying one cancelled.
        Assert.Equal((HttpStatusCode.NoContent, HttpStatusCode.NoContent), (retried.StatusCode, cancelled.StatusCode));
        // A sent message can be neither cancelled nor retried.
        Assert.Equal((HttpStatusCode.Conflict, HttpStatusCode.Conflict), (cancelSent.StatusCode, retrySent.StatusCode));
        var summary = (await Http.GetFromJsonAsync<EmailOutboxMonitorDto>("/api/system/email-outbox"))!.Summary;
        // Pending becomes 2, the original plus the requeued stuck message, and the cancelled
        // retrying message is gone.
        Assert.Equal((2, 0, 0), (summary.Pending, summary.Retrying, summary.Stuck));
        using var db = system.Datarouter.Db();
        var audit = await db.AuditLogs.SingleAsync(a => a.Action == "email.cancel" && a.TargetId == ids["retrying"].ToString());
        // The cancel audit context is the recipient and the subject joined by a colon.
        Assert.Equal(("admin.anna", "masik@pelda.hu: Vizsgabeosztás"), (audit.Actor, audit.Context));
    }

    [Fact]
    public async Task Sending_can_be_paused_and_resumed()
    {
        // Seed is not called because only the SendingPaused flag is read.
        var paused = await Http.PostAsJsonAsync("/api/system/email-outbox/pause", new EmailPauseRequest { Paused = true });
        var whilePaused = (await Http.GetFromJsonAsync<EmailOutboxMonitorDto>("/api/system/email-outbox"))!.Summary.SendingPaused;
        await Http.PostAsJsonAsync("/api/system/email-outbox/pause", new EmailPauseRequest { Paused = false });
        var resumed = (await Http.GetFromJsonAsync<EmailOutboxMonitorDto>("/api/system/email-outbox"))!.Summary.SendingPaused;

        Assert.Equal(HttpStatusCode.NoContent, paused.StatusCode);
        Assert.True(whilePaused);
        Assert.False(resumed);
    }
}

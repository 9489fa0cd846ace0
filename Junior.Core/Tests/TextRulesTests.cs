/*
 * Pins the exact observable output of the shared text and rule helpers by calling them on literal
 * inputs and comparing against literal expected values. Rendering details, trimming, case handling
 * and error texts are all fixed here, so a change in any helper's formatting or wording fails a
 * test before it reaches a screen or a mail. The tests share no state and can run in any order.
 */
using Junior.Core.Contracts;
using Junior.Core.Services;

namespace Junior.Core.Tests;

public sealed class TextRulesTests
{
    [Fact]
    public void Legal_markup_renders_headings_lists_links_and_escapes_html()
    {
        // The expected string shows each rule at work. A '#' line becomes h2, '-' lines form one
        // ul and '1.' lines an ol, and the blank line closes the list block. Consecutive text
        // lines join with <br> inside one p, and the raw '<b>' is escaped. The bare URL is turned
        // into a link, while the trailing ')' and '.' stay outside it.
        var html = LegalDocumentMarkup.ToHtml(
            "# Cím\n- egy\n- **kettő**\n1. első\n\nSzöveg <b>\nmásik sor https://pelda.hu/x).");

        Assert.Equal(
            "<h2>Cím</h2>\n<ul>\n<li>egy</li>\n<li><strong>kettő</strong></li>\n</ul>\n<ol>\n<li>első</li>\n</ol>\n" +
            "<p>Szöveg &lt;b&gt;<br>másik sor <a href=\"https://pelda.hu/x\" rel=\"noopener noreferrer\">https://pelda.hu/x</a>).</p>",
            html);
    }

    [Fact]
    public void Legal_markup_links_only_safe_schemes()
    {
        // Bracket links keep a mailto target but not a javascript one. The assertion only checks
        // that no javascript href appears, not how the refused link is rendered.
        var html = LegalDocumentMarkup.ToHtml("[írj](mailto:info@pelda.hu) [x](javascript:alert(1))");

        Assert.Contains("<a href=\"mailto:info@pelda.hu\"", html);
        Assert.DoesNotContain("href=\"javascript", html);
        // Whitespace-only input renders as an empty string rather than as an empty paragraph.
        Assert.Equal("", LegalDocumentMarkup.ToHtml("  \n "));
    }

    [Fact]
    public void Placeholders_fill_known_tokens_ignoring_case_and_keep_unknown_ones()
    {
        // Nev holds angle brackets to show that escaping happens only when htmlEncode is set.
        // Nyelv maps to null to show that a known token with a null value fills as nothing.
        var values = new Dictionary<string, string?> { ["Nev"] = "<Anna>", ["Nyelv"] = null };

        // Tokens match case-insensitively and may carry spaces inside the braces, so {{ nev }}
        // fills from Nev. An unknown token is left exactly as written, and {{Nyelv}} with a null
        // value leaves just '()'.
        Assert.Equal("Kedves <Anna>! {{ Ismeretlen }} ()",
            MailPlaceholders.Apply("Kedves {{ nev }}! {{ Ismeretlen }} ({{Nyelv}})", values));
        Assert.Equal("<p>&lt;Anna&gt;</p>", MailPlaceholders.Apply("<p>{{Nev}}</p>", values, htmlEncode: true));
    }

    [Fact]
    public void Looks_html_only_when_the_first_character_is_a_tag()
    {
        // Leading whitespace is skipped before looking for the tag. Text that only contains a tag
        // further on is not treated as HTML, and null is not HTML.
        Assert.True(MailPlaceholders.LooksHtml("  <p>x</p>"));
        Assert.False(MailPlaceholders.LooksHtml("Tisztelt <b>"));
        Assert.False(MailPlaceholders.LooksHtml(null));
    }

    [Fact]
    public void Mail_recipient_prefers_the_guardian_and_names_tokens()
    {
        // A non-blank guardian address wins and comes back trimmed, together with the guardian's
        // name. A blank one falls back to the candidate's address, also trimmed. When both are
        // blank, Email is null.
        Assert.Equal(("szulo@pelda.hu", "Szülő"),
            CandidateMailRecipient.Resolve(" szulo@pelda.hu ", "Szülő", "diak@pelda.hu", "Diák"));
        Assert.Equal(("diak@pelda.hu", "Diák"), CandidateMailRecipient.Resolve(" ", "Szülő", "diak@pelda.hu ", "Diák"));
        Assert.Null(CandidateMailRecipient.Resolve(null, null, "", "Diák").Email);

        // Of the three names passed, only the Vizsgazo token is checked, and it is filled from the
        // second argument.
        var tokens = CandidateMailRecipient.Tokens("Szülő", "Diák", "Szülő");
        Assert.Equal("Diák", tokens[MailPlaceholders.Vizsgazo]);
    }

    [Fact]
    public void Gdpr_gate_checks_identity_then_note_length()
    {
        // Identity is checked before the note. An unverified request fails with the identity
        // message even though its note is long enough, and a null request is refused outright.
        Assert.True(GdprRequestGate.Check(new GdprActionRequest { IdentityVerified = true }, noteRequired: false).Allowed);

        var unverified = GdprRequestGate.Check(new GdprActionRequest { Note = "elég hosszú kérés" }, noteRequired: true);
        Assert.Equal("Az érintett azonosítását meg kell erősíteni.", unverified.Error);
        Assert.False(GdprRequestGate.Check(null, noteRequired: false).Allowed);

        // The surrounding spaces do not count toward the note's minimum length. A 501-character
        // note breaks the 500 limit even when a note is optional.
        var shortNote = GdprRequestGate.Check(new GdprActionRequest { IdentityVerified = true, Note = "  rövid    " }, true);
        Assert.StartsWith("A kérelem rögzítése kötelező", shortNote.Error);

        var longNote = GdprRequestGate.Check(new GdprActionRequest { IdentityVerified = true, Note = new string('x', 501) }, false);
        Assert.Equal("A megjegyzés legfeljebb 500 karakter lehet.", longNote.Error);
    }

    [Fact]
    public void Gdpr_note_is_appended_only_when_present()
    {
        // The note is trimmed and appended after ' — Kérelem: '. A blank note leaves the label
        // unchanged.
        Assert.Equal("Export — Kérelem: e-mail", GdprRequestGate.WithNote("Export", " e-mail "));
        Assert.Equal("Export", GdprRequestGate.WithNote("Export", "   "));
    }

    [Fact]
    public void Booking_status_moves_only_along_the_allowed_edges()
    {
        // Status names are compared case-sensitively and a status cannot move to itself. A null
        // source is rejected, and cancelled may return to registered but not go straight to
        // approved.
        Assert.True(BookingStatusRules.CanTransition("registered", "approved"));
        Assert.True(BookingStatusRules.CanTransition("cancelled", "registered"));
        Assert.False(BookingStatusRules.CanTransition("cancelled", "approved"));
        Assert.False(BookingStatusRules.CanTransition("approved", "approved"));
        Assert.False(BookingStatusRules.CanTransition("Registered", "approved"));
        Assert.False(BookingStatusRules.CanTransition(null, "approved"));
        Assert.True(BookingStatusRules.IsKnown("postponed"));
        Assert.False(BookingStatusRules.IsKnown("paid"));
    }

    /// <summary>
    /// The cases cover a dotted date with spaces and a compact yyyyMMdd date. An impossible 30
    /// February leaves the whole text untouched. With two dates only the first is taken and the
    /// second stays in the text, and blank input gives null for both parts.
    /// </summary>
    [Theory]
    [InlineData("teszt3 2026. 08. 05.", "teszt3", "2026-08-05")]
    [InlineData("20260805 kovács", "kovács", "2026-08-05")]
    [InlineData("2026.02.30 anna", "2026.02.30 anna", null)]
    [InlineData("2026-08-05 20260806", "20260806", "2026-08-05")]
    [InlineData("   ", null, null)]
    public void Search_query_splits_off_the_first_valid_date(string input, string? text, string? date)
    {
        var (rest, day) = BeosztasSearchQuery.Parse(input);

        Assert.Equal(text, rest);
        Assert.Equal(date is null ? null : DateOnly.Parse(date), day);
    }

    [Fact]
    public void Legacy_results_need_two_percentages()
    {
        // Only the first two percentages count: 45 becomes Width, 80 becomes ShowUp and the third
        // is ignored. A single percentage gives null.
        var result = LegacyResultsParser.Parse("<td>45 %</td><td>80%</td><td>99 %</td>");
        Assert.Equal(45, result!.Value.Width);
        Assert.Equal(80, result.Value.ShowUp);
        Assert.Null(LegacyResultsParser.Parse("<td>45 %</td>"));
    }

    [Fact]
    public void Oral_schedule_counts_ten_minute_slots()
    {
        var start = new DateTime(2026, 8, 5, 9, 0, 0);

        // Slot 3 lies 30 minutes after the start, and 9:40 against a 9:00 start gives 40. With no
        // start time the offset is null.
        Assert.Equal(30, OralSchedule.OffsetFor(3));
        Assert.Equal(40, OralSchedule.OffsetForTime(start, new TimeOnly(9, 40)));
        Assert.Null(OralSchedule.OffsetForTime(null, new TimeOnly(9, 40)));
        // The end is 10 minutes after the latest non-null time, so 10:40 gives 10:50 and the null
        // entry is skipped. A list holding only null gives null.
        Assert.Equal(new DateTime(2026, 8, 5, 10, 50, 0),
            OralSchedule.ExpectedEnd([start, null, new DateTime(2026, 8, 5, 10, 40, 0)]));
        Assert.Null(OralSchedule.ExpectedEnd([null]));
    }
}

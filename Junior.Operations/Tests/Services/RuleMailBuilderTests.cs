/*
 * Checks RuleMailBuilder.Build, which combines a mail rule, a recipient and token values into an
 * outgoing mail with an optional PDF attachment.
 */
using Junior.Core.Contracts;
using Junior.Operations.Services;

namespace Junior.Operations.Tests.Services;

public sealed class RuleMailBuilderTests
{
    /// <summary>
    /// The "Nev" value here loses to the recipient name in the first test and to the personal
    /// tokens in the second.
    /// </summary>
    private static readonly Dictionary<string, string> Tokens = new() { ["Nyelv"] = "Angol", ["Nev"] = "felülírva" };

    [Fact]
    public void Html_rule_mail_fills_encoded_tokens_and_attaches_the_pdf()
    {
        var rule = new MailRuleDto { Key = "ScheduleNotice", Subject = "{{Nyelv}} vizsga — {{Nev}}", Body = "<p>Kedves {{Nev}}!</p>", AttachmentName = "Beosztás.pdf" };

        // The address comes back trimmed, and the three bytes become the attachment.
        var mail = RuleMailBuilder.Build(rule, " szulo@pelda.hu ", "Kiss & Fia", Tokens, [1, 2, 3]);

        Assert.Equal(("ScheduleNotice", "szulo@pelda.hu", "Kiss & Fia"), (mail.RuleKey, mail.To, mail.ToName));
        Assert.Equal("Angol vizsga — Kiss & Fia", mail.Subject);
        // The subject keeps the ampersand raw, while the HTML body encodes it as &amp;.
        Assert.Equal("<p>Kedves Kiss &amp; Fia!</p>", mail.Body);
        Assert.True(mail.IsHtml);
        var pdf = Assert.Single(mail.Attachments);
        Assert.Equal(("Beosztás.pdf", "application/pdf", 3), (pdf.FileName, pdf.ContentType, pdf.Content.Length));
    }

    [Fact]
    public void Blank_rule_falls_back_and_personal_tokens_win()
    {
        var rule = new MailRuleDto { Key = "RegistrationConfirmation", Subject = " ", Body = "" };

        var plain = RuleMailBuilder.Build(rule, "a@pelda.hu", "Anna", Tokens, null);
        var personal = RuleMailBuilder.Build(new MailRuleDto { Subject = "{{Nev}}", Body = "{{Nev}}", AttachmentName = " " },
            "a@pelda.hu", "Anna", Tokens, [1], new Dictionary<string, string> { ["Nev"] = "Kis Anna" });

        // A blank subject and an empty body fall back to the default text, sent as plain text.
        Assert.Equal(("Vizsgabeosztás", false), (plain.Subject, plain.IsHtml));
        Assert.Equal("Tisztelt Címzett!\n\nMellékelten küldjük a vizsgabeosztást.", plain.Body);
        // With no PDF bytes there is no attachment.
        Assert.Empty(plain.Attachments);
        Assert.Equal(("Kis Anna", "Kis Anna"), (personal.Subject, personal.Body));
        // A blank attachment name falls back to a default file name.
        Assert.Equal("Vizsgabeosztas.pdf", personal.Attachments[0].FileName);
    }
}

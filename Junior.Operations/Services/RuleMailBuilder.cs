/*
 * Turns one mail rule into a single outbox item by merging token dictionaries, filling the rule's
 * subject and body templates through MailPlaceholders, and attaching the given PDF when one is
 * passed. Blank subjects, bodies or attachment names fall back to fixed defaults, and a null PDF
 * yields an empty attachment list.
 */
using System.Collections.Generic;
using Junior.Core.Contracts;
using Junior.Core.Services;

namespace Junior.Operations.Services;

/// <summary>
/// Builds the outbox payload for one rule mail: <c>{Nev}</c> is replaced with
/// the recipient name, every other token is resolved by the producing service.
/// </summary>
public static class RuleMailBuilder
{
    public static EnqueueEmailItemDto Build(
        MailRuleDto rule,
        string to,
        string toName,
        IReadOnlyDictionary<string, string> baseTokens,
        byte[]? pdf,
        IReadOnlyDictionary<string, string>? personTokens = null,
        string fallbackSubject = "Vizsgabeosztás")
    {
        // The copy leaves the caller's baseTokens untouched; Nev is written after the base entries
        // so it overrides any Nev there, and personTokens are applied last, so they override both.
        var tokens = new Dictionary<string, string>(baseTokens) { [MailPlaceholders.Nev] = toName };
        if (personTokens is not null)
            foreach (var (k, v) in personTokens) tokens[k] = v;

        var subject = string.IsNullOrWhiteSpace(rule.Subject)
            ? fallbackSubject
            : MailPlaceholders.Apply(rule.Subject, tokens, false);

        // The HTML check on the rule body sets both the IsHtml flag and the mode used to fill the
        // body, while the subject is always filled with false.
        var isHtml = MailPlaceholders.LooksHtml(rule.Body);
        var body = string.IsNullOrWhiteSpace(rule.Body)
            ? DefaultBody
            : MailPlaceholders.Apply(rule.Body, tokens, isHtml);

        return new EnqueueEmailItemDto
        {
            RuleKey = rule.Key,
            To = to.Trim(),
            ToName = toName,
            Subject = subject,
            Body = body,
            IsHtml = isHtml,
            Attachments = pdf is null
                ? new List<EmailOutboxAttachmentDto>()
                : new List<EmailOutboxAttachmentDto>
                {
                    new()
                    {
                        // A blank attachment name falls back to "Vizsgabeosztas.pdf".
                        FileName = string.IsNullOrWhiteSpace(rule.AttachmentName)
                            ? "Vizsgabeosztas.pdf"
                            : rule.AttachmentName,
                        ContentType = "application/pdf",
                        Content = pdf,
                    },
                },
        };
    }

    private const string DefaultBody =
        "Tisztelt Címzett!\n\nMellékelten küldjük a vizsgabeosztást.";
}

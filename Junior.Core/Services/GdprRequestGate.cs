/*
 * Decides whether a GDPR action request may proceed, returning a result that either allows it or
 * carries a Hungarian refusal message. Identity verification is checked first, then the required
 * minimum note length, then the maximum note length. WithNote appends the request note to an audit
 * summary.
 */
using Junior.Core.Contracts;

namespace Junior.Core.Services;

/// <summary>
/// GDPR art. 12(3): erasure/restriction/objection must be framed as an answered request.
/// </summary>
public sealed record GdprGateResult(bool Allowed, string? Error)
{
    public static readonly GdprGateResult Allow = new(true, null);

    public static GdprGateResult Refuse(string error) => new(false, error);
}

public static class GdprRequestGate
{
    private const int MinNoteLength = 10;
    private const int MaxNoteLength = 500;

    /// <summary>
    /// A null request is refused as unverified. The note is trimmed before measuring, so padding
    /// does not count toward the minimum. A nine-character note is refused when noteRequired is
    /// true and allowed when it is false. The 500-character cap applies either way.
    /// </summary>
    public static GdprGateResult Check(GdprActionRequest? req, bool noteRequired)
    {
        if (req == null || !req.IdentityVerified)
            return GdprGateResult.Refuse("Az érintett azonosítását meg kell erősíteni.");

        var note = req.Note?.Trim();
        if (noteRequired && (note == null || note.Length < MinNoteLength))
            return GdprGateResult.Refuse(
                $"A kérelem rögzítése kötelező (legalább {MinNoteLength} karakter), " +
                "pl. „Érintett kérése, beérkezett: 2026-08-05, csatorna: e-mail”.");

        if (note is { Length: > MaxNoteLength })
            return GdprGateResult.Refuse($"A megjegyzés legfeljebb {MaxNoteLength} karakter lehet.");

        return GdprGateResult.Allow;
    }

    /// <summary>Appends the request note to an audit summary.</summary>
    public static string WithNote(string summary, string? note)
    {
        // A null or whitespace-only note leaves the summary unchanged.
        var n = note?.Trim();
        return string.IsNullOrEmpty(n) ? summary : summary + " — Kérelem: " + n;
    }
}

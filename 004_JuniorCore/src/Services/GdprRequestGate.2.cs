using Junior.Core.Contracts;

namespace Junior.Core.Services;

/// <summary>
/// GDPR-kérelmek portálon történő felvétele előtt futó kapu: az érintett azonosítása kötelező,
/// a megjegyzés a hívó kérésére kötelező, hossza korlátozott.
/// </summary>
public static class GdprRequestGate
{
    /// <summary>A megjegyzés legnagyobb megengedett hossza.</summary>
    public const int NoteMaxLength = 500;

    /// <summary>
    /// Kötelező megjegyzés esetén annak legkisebb hossza (a két szélén levő szóközök nélkül).
    /// </summary>
    public const int NoteMinLength = 10;

    public static GdprGateResult Check(GdprActionRequest? req, bool noteRequired)
    {
        if (req is null || !req.IdentityVerified)
            return GdprGateResult.Refuse("Az érintett azonosítását meg kell erősíteni.");

        var note = req.Note?.Trim();
        // The minimum length counts only after trimming, so ten spaces fail; without the flag a
        // short or empty note passes.
        if (noteRequired && (note is null || note.Length < NoteMinLength))
            return GdprGateResult.Refuse(
                $"A kérelem rögzítése kötelező (legalább {NoteMinLength} karakter), " +
                "pl. „Érintett kérése, beérkezett: 2026-08-05, csatorna: e-mail”.");

        // The upper limit applies even when a note is optional.
        if (note is not null && note.Length > NoteMaxLength)
            return GdprGateResult.Refuse($"A megjegyzés legfeljebb {NoteMaxLength} karakter lehet.");

        return GdprGateResult.Allow;
    }

    /// <summary>
    /// Az összefoglaló kiegészítése a megjegyzéssel, ha a munkatárs rögzített ilyet.
    /// </summary>
    public static string WithNote(string summary, string? note)
    {
        // A whitespace-only note leaves the summary unchanged instead of adding an empty
        // "Kérelem:" suffix.
        var n = note?.Trim();
        return string.IsNullOrEmpty(n) ? summary : $"{summary} — Kérelem: {n}";
    }
}

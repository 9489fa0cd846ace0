using Junior.Datarouter.Models;

namespace Junior.Datarouter.Services;

/// <summary>
/// Irreversible erasure of the personal data that the GDPR export shows. The rows stay (bookings
/// and payments still count), stamped with the time of the anonymization.
/// </summary>
public static class GdprAnonymizer
{
    public const string AnonymizedName = "Anonimizált";

    public static bool IsAnonymized(Candidate candidate) => candidate.AnonymizedAt != null;

    public static bool IsAnonymized(Parent parent) => parent.AnonymizedAt != null;

    /// <summary>False when the candidate was already anonymized.</summary>
    public static bool AnonymizeCandidate(Candidate c, DateTime now)
    {
        if (IsAnonymized(c)) return false;
        c.Name = AnonymizedName;
        c.BirthDate = null;
        c.Email = null;
        c.Phone = null;
        c.PostCode = null;
        c.City = null;
        c.Address = null;
        c.Note = null;
        c.AnonymizedAt = now;
        return true;
    }

    /// <summary>False when the parent was already anonymized.</summary>
    public static bool AnonymizeParent(Parent p, DateTime now)
    {
        if (IsAnonymized(p)) return false;
        p.Name = AnonymizedName;
        p.Email = null;
        p.Phone = null;
        p.PostCode = null;
        p.City = null;
        p.Address = null;
        p.Relationship = null;
        p.IdNumber = null;
        p.AnonymizedAt = now;
        return true;
    }
}

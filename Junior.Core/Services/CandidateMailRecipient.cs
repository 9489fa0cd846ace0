/*
 * Chooses who receives a candidate's mail and builds the name tokens that MailPlaceholders.Apply
 * fills in.
 */
namespace Junior.Core.Services;

public static class CandidateMailRecipient
{
    /// <summary>
    /// A non-blank guardian email wins over the candidate's. The name returned is the one paired
    /// with the chosen email and is not trimmed. If both emails are blank, both values are null.
    /// </summary>
    public static (string? Email, string? Name) Resolve(string? guardianEmail, string? guardianName,
        string? candidateEmail, string? candidateName)
    {
        if (string.IsNullOrWhiteSpace(guardianEmail))
            return string.IsNullOrWhiteSpace(candidateEmail)
                ? (null, null)
                : (candidateEmail.Trim(), candidateName);

        return (guardianEmail.Trim(), guardianName);
    }

    public static Dictionary<string, string?> Tokens(
        string? recipientName, string? candidateName, string? guardianName) => new()
    {
        [MailPlaceholders.Nev]        = recipientName,
        [MailPlaceholders.Vizsgazo]   = candidateName,
        [MailPlaceholders.Kepviselo]  = guardianName,
    };
}

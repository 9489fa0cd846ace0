/*
 * Defines the four booking statuses and the status changes permitted between them, using
 * case-sensitive ordinal comparison throughout.
 */
namespace Junior.Core.Services;

public static class BookingStatusRules
{
    public static readonly string[] ApprovalAxis = ["registered", "approved"];

    /// <summary>
    /// No status lists itself, so a same-status change is refused, and "cancelled" can only return
    /// to "registered".
    /// </summary>
    private static readonly Dictionary<string, HashSet<string>> Allowed =
        new(StringComparer.Ordinal)
        {
            ["registered"] = new(StringComparer.Ordinal) { "approved", "postponed", "cancelled" },
            ["approved"]   = new(StringComparer.Ordinal) { "registered", "postponed", "cancelled" },
            ["postponed"]  = new(StringComparer.Ordinal) { "approved", "cancelled" },
            ["cancelled"]  = new(StringComparer.Ordinal) { "registered" },
        };

    public static bool IsKnown(string? status) =>
        status is "registered" or "approved" or "postponed" or "cancelled";

    /// <summary>
    /// A null value or a status missing from the table gives false, never an exception.
    /// </summary>
    public static bool CanTransition(string? from, string? to)
        => from != null && to != null
           && Allowed.TryGetValue(from, out var targets)
           && targets.Contains(to);
}

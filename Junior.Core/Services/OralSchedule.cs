namespace Junior.Core.Services;

/// <summary>
/// Oral schedule: a candidate's <c>time_from</c> is
/// <c>examOralStart + index × SlotMinutes</c>, where the index is the candidate's sort position.
/// </summary>
public static class OralSchedule
{
    /// <summary>Length of one oral slot in minutes.</summary>
    public const int SlotMinutes = 10;

    /// <summary>
    /// Offset (minutes after <c>examOralStart</c>) of the slot at a 0-based position.
    /// </summary>
    public static int OffsetFor(int index) => index * SlotMinutes;

    /// <summary>Offset (minutes after <c>examOralStart</c>) of a given time; null without an anchor.</summary>
    public static int? OffsetForTime(DateTime? examOralStart, TimeOnly time) =>
        examOralStart is { } a ? (int)(time.ToTimeSpan() - a.TimeOfDay).TotalMinutes : null;

    /// <summary>
    /// Projected end of the oral block: the latest candidate <c>time_from</c> plus one slot.
    /// Null when nobody has an oral slot.
    /// </summary>
    public static DateTime? ExpectedEnd(IEnumerable<DateTime?> candidateOralTimes)
    {
        // Null times are skipped. Max over an empty or all-null sequence gives null, so the end is
        // null too.
        var last = candidateOralTimes.Where(t => t.HasValue).Max();
        // For example, a last slot at 10:40 gives an end of 10:50.
        return last?.AddMinutes(SlotMinutes);
    }
}

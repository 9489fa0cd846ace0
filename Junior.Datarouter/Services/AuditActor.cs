namespace Junior.Datarouter.Services;

/// <summary>
/// The acting user of the current request, as the calling component names it in the
/// X-Acting-User header; null when no user is named. Set per request by Program's middleware.
/// </summary>
public static class AuditActor
{
    private static readonly AsyncLocal<string?> Current = new();

    public static string? Value
    {
        get => Current.Value;
        set => Current.Value = value;
    }
}

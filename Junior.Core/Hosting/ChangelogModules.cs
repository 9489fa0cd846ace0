namespace Junior.Core.Hosting;

/// <summary>The order of the modules in the system's change log.</summary>
public static class ChangelogModules
{
    /// <summary>Settings first, then the modules.</summary>
    public static IReadOnlyList<string> Order { get; } = ["settings", "datarouter", "finance"];
}

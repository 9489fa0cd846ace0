namespace Junior.Core.Services;

/// <summary>The legal documents the registration site publishes, by key.</summary>
public static class LegalDocumentKeys
{
    /// <summary>The privacy policy (/adatkezeles).</summary>
    public const string Privacy = "privacy";

    /// <summary>The exam rules (/vizsgaszabalyzat).</summary>
    public const string ExamRules = "exam-rules";

    /// <summary>Every key, in the order the documents are listed.</summary>
    public static IReadOnlyList<string> All { get; } = [Privacy, ExamRules];

    public static bool IsKnown(string? key) => key is not null && All.Contains(key);

    /// <summary>The label of a version number, e.g. "3. verzió".</summary>
    public static string VersionLabel(int version) => $"{version}. verzió";
}

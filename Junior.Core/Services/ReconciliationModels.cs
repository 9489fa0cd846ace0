namespace Junior.Core.Services;

/// <summary>What <see cref="StmReconciler"/> decided for one bank transaction.</summary>
public enum ReconciliationDecision
{
    AutoPay,
    AmountMismatch,
    SuggestManual,
    NoMatch,
}

/// <summary>The amount and the fields extracted from one bank transaction's text.</summary>
public sealed record ReconciliationInput(
    int Amount,
    string? ExtractedReference,
    DateOnly? ExtractedDob,
    string? ExtractedName);

/// <summary>An open registration batch with the amount it expects and its candidates.</summary>
public sealed record ReconcilableBatch(
    int BatchId,
    string? Reference,
    int ExpectedAmount,
    IReadOnlyList<ReconcilableCandidate> Candidates);

public sealed record ReconcilableCandidate(string? Name, DateOnly? BirthDate);

/// <summary>A batch the transaction may pay, with its score (0-100) and the reasons.</summary>
public sealed record BatchSuggestion(int BatchId, string? Reference, int Score, string Reason);

/*
 * Holds one parsed line of a bank statement: its raw text, direction flag, amount, dates,
 * counterparty details and values extracted from the narration. ToImportRow converts it into the
 * shared bank transaction import row.
 */
using Junior.Core.Contracts;
using Microsoft.Extensions.Logging;

namespace Junior.Core.Services;

public sealed record OtpStmTransaction
{
    public int LineNumber { get; init; }
    public string RawLine { get; init; } = "";
    public string OwnAccount { get; init; } = "";
    public string Direction { get; init; } = "";
    public decimal Amount { get; init; }
    public string Currency { get; init; } = "";
    public DateOnly BookingDate { get; init; }
    public DateOnly ValueDate { get; init; }
    public decimal Fee { get; init; }
    public string? CounterpartyAccount { get; init; }
    public string? CounterpartyName { get; init; }
    public string Narration { get; init; } = "";
    public string TransactionType { get; init; } = "";
    /// <summary>
    /// Credit only when Direction is "J", compared ignoring case; any other value, including empty,
    /// gives false.
    /// </summary>
    public bool IsCredit => string.Equals(Direction, "J", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// A null, empty or whitespace counterparty account counts as a cash deposit.
    /// </summary>
    public bool IsCashDeposit => string.IsNullOrWhiteSpace(CounterpartyAccount);
    public DateOnly? ExtractedDob { get; init; }
    public string? ExtractedName { get; init; }
    public string? ExtractedReference { get; init; }
    public string RowHash { get; init; } = "";

    /// <summary>
    /// Uses ValueDate at midnight, not BookingDate, and rounds Amount to whole units with midpoints
    /// away from zero, so 12.5 becomes 13 and -12.5 becomes -13. Fee, Currency and Direction are
    /// not carried over.
    /// </summary>
    public BankTransactionImportRow ToImportRow() => new()
    {
        BookedDate = ValueDate.ToDateTime(TimeOnly.MinValue),
        Amount = (int)Math.Round(Amount, MidpointRounding.AwayFromZero),
        CounterpartyName = CounterpartyName,
        CounterpartyAccount = CounterpartyAccount,
        Narrative = Narration,
        TransactionType = TransactionType,
        ExtractedName = ExtractedName,
        ExtractedReference = ExtractedReference,
        ExtractedDob = ExtractedDob,
        RowHash = RowHash,
    };
}

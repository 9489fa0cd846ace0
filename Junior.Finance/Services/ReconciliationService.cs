/*
 * Turns bank statements into reconciled payments. An uploaded STM file is parsed, its credit lines
 * are imported through the datarouter client, and every transaction still unmatched is scored by
 * StmReconciler against the open batches. Automatic matches are sent back as matches that mark the
 * batch paid, and everything else is counted and left for review. The queue methods recompute the
 * reconciler's decision and suggestions on each call instead of storing them. The remaining
 * methods forward manual match, ignore, release and restore actions to the client.
 */
using Junior.Core.Contracts;
using Junior.Core.Services;

namespace Junior.Finance.Services;

/// <summary>
/// Runs STM statements through the shared Core reconciliation engine
/// (<see cref="Junior.Core.Services.StmReconciler"/>) and applies the results
/// through the Datarouter endpoints.
/// </summary>
public sealed class ReconciliationService
{
    /// <summary>
    /// Created once per service instance and shared by every call, rather than injected.
    /// </summary>
    private readonly OtpStmParser _parser = new();
    private readonly StmReconciler _reconciler = new();

    private readonly IDatarouterClient _datarouter;
    private readonly ILogger<ReconciliationService> _logger;

    public ReconciliationService(IDatarouterClient datarouter, ILogger<ReconciliationService> logger)
    {
        _datarouter = datarouter;
        _logger = logger;
    }

    // ---- Upload + auto-reconcile ----------------------------------------

    /// <summary>
    /// Ingests an OTP STM statement: parses the statements (only credits are
    /// imported), imports them, then reconciles every still-unmatched
    /// transaction against the open batches.
    /// </summary>
    public async Task<StatementUploadResult> UploadAndReconcileAsync(
        byte[] file, string statementRef, CancellationToken ct = default)
    {
        // Parse errors do not stop the upload; they are only counted and reported as ParseErrors.
        var parsed = _parser.Parse(file);
        // Debits are dropped here, so a statement with lines but no credits imports nothing.
        var credits = parsed.Transactions.Where(t => t.IsCredit).ToList();
        _logger.LogInformation(
            "STM '{Ref}': {Lines} lines, {Credits} credits, {Errors} parse errors.",
            statementRef, parsed.Transactions.Count, credits.Count, parsed.Errors.Count);

        // With no credits the import call is skipped and a default result is used, so Imported and
        // Duplicates take that type's default values.
        var import = credits.Count > 0
            ? await _datarouter.ImportBankTransactionsAsync(
                new BankTransactionImportRequest
                {
                    StatementRef = statementRef,
                    Rows = credits.Select(c => c.ToImportRow()).ToList(),
                }, ct)
            : new BankTransactionImportResult();

        // Runs even when nothing was imported, so transactions left unmatched by earlier uploads
        // are retried on every upload.
        var (autoPaid, mismatch, queued) = await ReconcileUnmatchedAsync(ct);

        return new StatementUploadResult
        {
            Imported = import.Imported,
            Duplicates = import.Duplicates,
            AutoPaid = autoPaid,
            AmountMismatch = mismatch,
            QueuedForReview = queued,
            ParseErrors = parsed.Errors.Count,
        };
    }

    /// <summary>
    /// Reconciles every still-unmatched transaction against the currently open
    /// batches and applies the results: auto matches are marked Paid,
    /// everything else stays in the review queue. Each auto-paid batch is
    /// removed from the candidate pool before the next transaction is
    /// reconciled, so the same batch is never matched twice.
    /// </summary>
    private async Task<(int AutoPaid, int Mismatch, int Queued)> ReconcileUnmatchedAsync(CancellationToken ct)
    {
        var unmatched = await _datarouter.GetBankTransactionsAsync("unmatched", ct);
        // Open batches are fetched once and then narrowed locally as matches are made, instead of
        // being re-read after each match.
        var batches = ToReconcilable(await _datarouter.GetOpenBatchesAsync(ct));

        int autoPaid = 0, mismatch = 0, queued = 0;
        foreach (var t in unmatched)
        {
            var result = _reconciler.Reconcile(ToInput(t), batches);
            switch (result.Decision)
            {
                // An AutoMatch with no batch id does not match this case and falls to default,
                // where it is counted as queued.
                case ReconciliationDecision.AutoMatch when result.MatchedBatchId is { } batchId:
                    await _datarouter.MatchAsync(t.Id, new MatchTransactionRequest
                    {
                        BatchId = batchId,
                        Manual = false,
                        MarkBatchPaid = true,
                    }, ct);
                    autoPaid++;
                    // Example: with batches A and B open, a first transaction that auto-matches A
                    // leaves only B, so a later transaction with the same reference cannot also be
                    // matched to A.
                    batches = batches.Where(b => b.BatchId != batchId).ToList();
                    break;
                // Counted in both totals, so Queued is everything left for review and Mismatch is
                // a subset of it.
                case ReconciliationDecision.AmountMismatch:
                    mismatch++;
                    queued++;
                    break;
                default:
                    queued++;
                    break;
            }
        }

        _logger.LogInformation(
            "Auto-pay pass: {AutoPaid} paid, {Mismatch} amount-mismatch, {Queued} queued.",
            autoPaid, mismatch, queued);
        return (autoPaid, mismatch, queued);
    }

    // ---- Review queue (server-side reconciliation) ------------------------

    public async Task<List<ReconciliationQueueItemDto>> GetQueueAsync(CancellationToken ct = default)
    {
        // Same fetch-and-reconcile as the auto-pay pass, but nothing is written and no batch is
        // removed, so two transactions can be offered the same batch.
        var unmatched = await _datarouter.GetBankTransactionsAsync("unmatched", ct);
        var batches = ToReconcilable(await _datarouter.GetOpenBatchesAsync(ct));

        var items = new List<ReconciliationQueueItemDto>(unmatched.Count);
        foreach (var t in unmatched)
        {
            var result = _reconciler.Reconcile(ToInput(t), batches);
            // Decision is sent as the enum member's name, and suggestions are copied field by
            // field into the transfer type.
            items.Add(new ReconciliationQueueItemDto
            {
                Transaction = t,
                Decision = result.Decision.ToString(),
                Suggestions = result.Suggestions.Select(s => new BatchSuggestionDto
                {
                    BatchId = s.BatchId,
                    Reference = s.Reference,
                    Score = s.Score,
                    Reason = s.Reason,
                }).ToList(),
            });
        }
        return items;
    }

    /// <summary>
    /// Review-queue matches are always flagged manual; who matched and whether the batch is marked
    /// paid come from the request.
    /// </summary>
    public Task MatchAsync(int transactionId, QueueMatchRequest req, CancellationToken ct = default) =>
        _datarouter.MatchAsync(transactionId, new MatchTransactionRequest
        {
            BatchId = req.BatchId,
            Manual = true,
            MatchedBy = req.MatchedBy,
            MarkBatchPaid = req.MarkBatchPaid,
        }, ct);

    public Task IgnoreAsync(int transactionId, CancellationToken ct = default) =>
        _datarouter.IgnoreAsync(transactionId, ct);

    public Task ReleaseAsync(int transactionId, ReleaseMatchRequest req, CancellationToken ct = default) =>
        _datarouter.ReleaseAsync(transactionId, req, ct);

    public Task<List<BankTransactionDto>> GetIgnoredAsync(CancellationToken ct = default) =>
        _datarouter.GetBankTransactionsAsync("ignored", ct);

    public Task RestoreAsync(int transactionId, CancellationToken ct = default) =>
        _datarouter.RestoreAsync(transactionId, ct);

    /// <summary>
    /// All automatically and manually matched transactions, newest first —
    /// the combined "reconciled" view.
    /// </summary>
    public async Task<List<BankTransactionDto>> GetReconciledAsync(CancellationToken ct = default)
    {
        // Automatic matches carry status "matched" and manual ones "manual"; the two lists are
        // fetched one after the other.
        var auto = await _datarouter.GetBankTransactionsAsync("matched", ct);
        var manual = await _datarouter.GetBankTransactionsAsync("manual", ct);
        // Sorted newest first by MatchedAt, using ImportedAt when MatchedAt is null.
        return auto.Concat(manual)
            .OrderByDescending(t => t.MatchedAt ?? t.ImportedAt)
            .ToList();
    }

    // ---- Reconciler projections -------------------------------------------

    private static List<ReconcilableBatch> ToReconcilable(List<OpenBatchDto> batches) =>
        batches.Select(b => new ReconcilableBatch(
            b.Id, b.Reference, b.ExpectedAmount,
            b.Candidates.Select(c => new ReconcilableCandidate(c.Name, c.BirthDate)).ToList())).ToList();

    /// <summary>
    /// Only the amount and the extracted reference, date of birth and name reach the reconciler;
    /// the transaction id stays on the loop variable for MatchAsync.
    /// </summary>
    private static ReconciliationInput ToInput(BankTransactionDto t) => new(
        t.Amount, t.ExtractedReference, t.ExtractedDob, t.ExtractedName);
}

/*
 * Declares the calls the finance services make to the datarouter: the overview summary,
 * bank-transaction import and state changes, batch-payment listing and updates, and Serpa
 * invoicing settings, preview and exports. Every method is async and takes an optional
 * cancellation token. ReconciliationService drives the bank-transaction calls and filters lists
 * with the status strings "unmatched", "ignored", "matched" and "manual".
 */
using Junior.Core.Contracts;

namespace Junior.Finance.Services;

/// <summary>
/// Thin client over the Junior.Datarouter finance endpoints.
/// </summary>
public interface IDatarouterClient
{
    // ---- Summary --------------------------------------------------------
    Task<FinanceOverviewDto> GetOverviewAsync(CancellationToken ct = default);

    // ---- Bank transactions ----------------------------------------------
    Task<BankTransactionImportResult> ImportBankTransactionsAsync(BankTransactionImportRequest req, CancellationToken ct = default);
    /// <summary>
    /// Status is optional and defaults to null; the shown callers always pass one of the lowercase
    /// status names.
    /// </summary>
    Task<List<BankTransactionDto>> GetBankTransactionsAsync(string? status = null, CancellationToken ct = default);
    Task<List<OpenBatchDto>> GetOpenBatchesAsync(CancellationToken ct = default);
    /// <summary>
    /// Carries both automatic and manual matches; the request's Manual and MarkBatchPaid flags tell
    /// them apart.
    /// </summary>
    Task MatchAsync(int transactionId, MatchTransactionRequest req, CancellationToken ct = default);
    Task IgnoreAsync(int transactionId, CancellationToken ct = default);
    Task RestoreAsync(int transactionId, CancellationToken ct = default);
    Task ReleaseAsync(int transactionId, ReleaseMatchRequest req, CancellationToken ct = default);

    // ---- Batch payments -------------------------------------------------
    Task<List<BatchPaymentDto>> GetBatchPaymentsAsync(string? status = null, CancellationToken ct = default);
    Task<BatchPaymentDto> UpdateBatchPaymentAsync(int batchId, UpdateBatchPaymentRequest req, CancellationToken ct = default);

    // ---- Serpa invoicing ------------------------------------------------
    Task<SerpaSettingsDto> GetSerpaSettingsAsync(CancellationToken ct = default);
    /// <summary>
    /// Unlike the typed getters, this and CreateSerpaExportAsync return the raw response, so the
    /// caller must read the status code and body itself.
    /// </summary>
    Task<HttpResponseMessage> UpdateSerpaSettingsAsync(SerpaSettingsDto dto, CancellationToken ct = default);
    Task<SerpaPreviewDto> GetSerpaPreviewAsync(CancellationToken ct = default);
    Task<HttpResponseMessage> CreateSerpaExportAsync(CancellationToken ct = default);
    Task<List<SerpaExportListItemDto>> GetSerpaExportsAsync(CancellationToken ct = default);
    Task<SerpaExportDto> GetSerpaExportAsync(int exportId, CancellationToken ct = default);
}

/*
 * Calls the finance endpoints of a remote service as JSON through one injected HttpClient,
 * covering the overview, bank transaction import and listing, matching, ignoring, restoring and
 * releasing transactions, batch payments, and Serpa settings, preview and exports. Every path is
 * relative, so the HttpClient needs a BaseAddress before any call. Read methods turn a JSON null
 * body into an empty DTO or list. Most write methods throw HttpRequestException on a non-success
 * status, while the Serpa settings update and export creation return the raw response for the
 * caller to check.
 */
using System.Net.Http.Json;
using Junior.Core.Contracts;

namespace Junior.Finance.Services;

public sealed class DatarouterClient : IDatarouterClient
{
    /// <summary>
    /// This class never disposes the client, so its lifetime stays with whoever passes it in.
    /// </summary>
    private readonly HttpClient _http;

    public DatarouterClient(HttpClient http) => _http = http;

    public async Task<FinanceOverviewDto> GetOverviewAsync(CancellationToken ct = default)
    {
        // GetFromJsonAsync throws on a non-success status, and a body of literal null yields null,
        // which is replaced here by a default DTO so callers never receive null.
        var dto = await _http.GetFromJsonAsync<FinanceOverviewDto>("/api/finance/overview", ct);
        return dto ?? new FinanceOverviewDto();
    }

    public async Task<BankTransactionImportResult> ImportBankTransactionsAsync(
        BankTransactionImportRequest req, CancellationToken ct = default)
    {
        // The status is checked before reading the body, so an error response is never parsed as a
        // result.
        var resp = await _http.PostAsJsonAsync("/api/finance/bank-transactions/import", req, ct);
        resp.EnsureSuccessStatusCode();
        var dto = await resp.Content.ReadFromJsonAsync<BankTransactionImportResult>(ct);
        return dto ?? new BankTransactionImportResult();
    }

    public async Task<List<BankTransactionDto>> GetBankTransactionsAsync(
        string? status = null, CancellationToken ct = default)
    {
        // A null or empty status leaves out the query parameter and asks for all transactions. A
        // value such as "a b&c" is escaped to "a%20b%26c", so it stays one parameter value.
        var url = !string.IsNullOrEmpty(status)
            ? $"/api/finance/bank-transactions?status={Uri.EscapeDataString(status)}"
            : "/api/finance/bank-transactions";
        var dto = await _http.GetFromJsonAsync<List<BankTransactionDto>>(url, ct);
        return dto ?? new List<BankTransactionDto>();
    }

    public async Task<List<OpenBatchDto>> GetOpenBatchesAsync(CancellationToken ct = default)
    {
        var dto = await _http.GetFromJsonAsync<List<OpenBatchDto>>("/api/finance/open-batches", ct);
        return dto ?? new List<OpenBatchDto>();
    }

    public async Task MatchAsync(int transactionId, MatchTransactionRequest req, CancellationToken ct = default)
    {
        var resp = await _http.PostAsJsonAsync($"/api/finance/bank-transactions/{transactionId}/match", req, ct);
        resp.EnsureSuccessStatusCode();
    }

    public async Task IgnoreAsync(int transactionId, CancellationToken ct = default)
    {
        // The POST carries no body, because the action is identified by the id in the path alone.
        var resp = await _http.PostAsync($"/api/finance/bank-transactions/{transactionId}/ignore", null, ct);
        resp.EnsureSuccessStatusCode();
    }

    public async Task RestoreAsync(int transactionId, CancellationToken ct = default)
    {
        var resp = await _http.PostAsync($"/api/finance/bank-transactions/{transactionId}/restore", null, ct);
        resp.EnsureSuccessStatusCode();
    }

    public async Task ReleaseAsync(int transactionId, ReleaseMatchRequest req, CancellationToken ct = default)
    {
        var resp = await _http.PostAsJsonAsync($"/api/finance/bank-transactions/{transactionId}/release", req, ct);
        resp.EnsureSuccessStatusCode();
    }

    public async Task<List<BatchPaymentDto>> GetBatchPaymentsAsync(
        string? status = null, CancellationToken ct = default)
    {
        // This uses the same filtering rule as the bank transaction list: the status is omitted
        // when empty and escaped when present.
        var url = !string.IsNullOrEmpty(status)
            ? $"/api/finance/batches?status={Uri.EscapeDataString(status)}"
            : "/api/finance/batches";
        var dto = await _http.GetFromJsonAsync<List<BatchPaymentDto>>(url, ct);
        return dto ?? new List<BatchPaymentDto>();
    }

    public async Task<BatchPaymentDto> UpdateBatchPaymentAsync(
        int batchId, UpdateBatchPaymentRequest req, CancellationToken ct = default)
    {
        var resp = await _http.PutAsJsonAsync($"/api/finance/batches/{batchId}/payment", req, ct);
        resp.EnsureSuccessStatusCode();
        // The updated batch comes back in the response body, and a null body becomes a default
        // DTO.
        var dto = await resp.Content.ReadFromJsonAsync<BatchPaymentDto>(ct);
        return dto ?? new BatchPaymentDto();
    }

    public async Task<SerpaSettingsDto> GetSerpaSettingsAsync(CancellationToken ct = default)
    {
        var dto = await _http.GetFromJsonAsync<SerpaSettingsDto>("/api/finance/serpa/settings", ct);
        return dto ?? new SerpaSettingsDto();
    }

    /// <summary>
    /// The response is returned without a status check, so the caller must inspect it and dispose
    /// it.
    /// </summary>
    public Task<HttpResponseMessage> UpdateSerpaSettingsAsync(SerpaSettingsDto dto, CancellationToken ct = default) =>
        _http.PutAsJsonAsync("/api/finance/serpa/settings", dto, ct);

    public async Task<SerpaPreviewDto> GetSerpaPreviewAsync(CancellationToken ct = default)
    {
        var dto = await _http.GetFromJsonAsync<SerpaPreviewDto>("/api/finance/serpa/preview", ct);
        return dto ?? new SerpaPreviewDto();
    }

    /// <summary>
    /// This is a bodiless POST whose response goes back unchecked, so the caller reads the outcome
    /// and disposes it.
    /// </summary>
    public Task<HttpResponseMessage> CreateSerpaExportAsync(CancellationToken ct = default) =>
        _http.PostAsync("/api/finance/serpa/exports", null, ct);

    public async Task<List<SerpaExportListItemDto>> GetSerpaExportsAsync(CancellationToken ct = default)
    {
        var dto = await _http.GetFromJsonAsync<List<SerpaExportListItemDto>>("/api/finance/serpa/exports", ct);
        return dto ?? new List<SerpaExportListItemDto>();
    }

    public async Task<SerpaExportDto?> GetSerpaExportAsync(int exportId, CancellationToken ct = default)
    {
        var resp = await _http.GetAsync($"/api/finance/serpa/exports/{exportId}", ct);
        // A 404 maps to null, meaning no such export, while any other failure status still throws.
        // A JSON null body also yields null.
        if (resp.StatusCode == System.Net.HttpStatusCode.NotFound) return null;
        resp.EnsureSuccessStatusCode();
        return await resp.Content.ReadFromJsonAsync<SerpaExportDto>(ct);
    }
}

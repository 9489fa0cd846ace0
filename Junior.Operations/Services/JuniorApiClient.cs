/*
 * Wraps the datarouter's exam-group and exam endpoints for the screens. Reads deserialize the JSON
 * and fall back to an empty list or object when the body is null. Each write goes through
 * ChangeAsync, which awaits the response, throws with the server's message on a refused status,
 * and only then raises the change notice for the entity type.
 */
using System.Net.Http.Json;
using Junior.Core.Contracts;
using Junior.Operations.Components.Shared;

namespace Junior.Operations.Services;

/// <summary>
/// <see cref="IJuniorApiClient"/> over the datarouter (Datarouter:BaseUrl). Each successful change
/// is announced through <see cref="EntityChangeNotice"/>, so the other open screens reload.
/// </summary>
public sealed class JuniorApiClient(HttpClient http, EntityChangeNotice notice) : IJuniorApiClient
{
    /// <summary>
    /// The ?? [] covers a JSON null body; a failing status throws from GetFromJsonAsync itself.
    /// </summary>
    public async Task<List<ExamGroupDto>> GetExamGroupsAsync() =>
        await http.GetFromJsonAsync<List<ExamGroupDto>>("/api/exam-groups") ?? [];

    public Task CreateExamGroupAsync(ExamGroupDto group) =>
        ChangeAsync("ExamGroup", http.PostAsJsonAsync("/api/exam-groups", group));

    public Task UpdateExamGroupAsync(ExamGroupDto group) =>
        ChangeAsync("ExamGroup", http.PutAsJsonAsync($"/api/exam-groups/{group.Id}", group));

    public Task DeleteExamGroupAsync(int id) =>
        ChangeAsync("ExamGroup", http.DeleteAsync($"/api/exam-groups/{id}"));

    /// <summary>
    /// The bool is written as True or False in the query string.
    /// </summary>
    public async Task<List<ExamDto>> GetExamsAsync(bool activeOnly) =>
        await http.GetFromJsonAsync<List<ExamDto>>($"/api/exams?activeOnly={activeOnly}") ?? [];

    public async Task<ExamLookupsDto> GetExamLookupsAsync() =>
        await http.GetFromJsonAsync<ExamLookupsDto>("/api/exams/lookups") ?? new();

    public Task CreateExamAsync(ExamDto exam) =>
        ChangeAsync("Exam", http.PostAsJsonAsync("/api/exams", exam));

    public Task UpdateExamAsync(ExamDto exam) =>
        ChangeAsync("Exam", http.PutAsJsonAsync($"/api/exams/{exam.Id}", exam));

    public Task DeleteExamAsync(int id) =>
        ChangeAsync("Exam", http.DeleteAsync($"/api/exams/{id}"));

    /// <summary>
    /// The caller has already started the request, and awaiting it here lets the response be
    /// disposed once it has been checked.
    /// </summary>
    private async Task ChangeAsync(string entityType, Task<HttpResponseMessage> call)
    {
        using var response = await call;
        await ApiErrors.EnsureOkAsync(response);
        // Raised only after EnsureOkAsync passes, so a refused change triggers no reload on other
        // screens.
        notice.Raise(entityType);
    }
}

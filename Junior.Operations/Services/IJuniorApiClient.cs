using Junior.Core.Contracts;

namespace Junior.Operations.Services;

/// <summary>
/// The datarouter's exam groups and exams, as the screens use them. A refused call throws with
/// the server's message.
/// </summary>
public interface IJuniorApiClient
{
    Task<List<ExamGroupDto>> GetExamGroupsAsync();
    Task CreateExamGroupAsync(ExamGroupDto group);
    Task UpdateExamGroupAsync(ExamGroupDto group);
    Task DeleteExamGroupAsync(int id);

    Task<List<ExamDto>> GetExamsAsync(bool activeOnly);
    Task<ExamLookupsDto> GetExamLookupsAsync();
    Task CreateExamAsync(ExamDto exam);
    Task UpdateExamAsync(ExamDto exam);
    Task DeleteExamAsync(int id);
}

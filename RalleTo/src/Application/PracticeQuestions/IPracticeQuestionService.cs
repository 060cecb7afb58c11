using RalleTo.Application.Common;

namespace RalleTo.Application.PracticeQuestions;

/// <summary>
/// Question lifecycle: publish, retire and delete take a question id and report failure through a
/// Result.
/// </summary>
public interface IPracticeQuestionService
{
    /// <summary>
    /// Filtering and paging arrive as one PracticeQuestionQuery object rather than separate
    /// parameters.
    /// </summary>
    Task<PagedResult<PracticeQuestionDto>> GetAsync(PracticeQuestionQuery query, CancellationToken cancellationToken = default);
    Task<Result<PracticeQuestionDto>> UpdateAsync(Guid id, UpdatePracticeQuestionRequest request, CancellationToken cancellationToken = default);
    Task<Result<PracticeQuestionDto>> PublishAsync(Guid id, string actor, CancellationToken cancellationToken = default);
    /// <summary>
    /// Bulk publish returns a per-batch result DTO instead of failing the whole call on one bad id.
    /// </summary>
    Task<Result<BulkPublishResultDto>> BulkPublishAsync(List<Guid> ids, string actor, CancellationToken cancellationToken = default);
    Task<Result<PracticeQuestionDto>> RetireAsync(Guid id, string actor, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike publish and retire, delete takes no actor.
    /// </summary>
    Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>Renders a teacher-selected set of questions as a shuffled worksheet PDF, scoped to <paramref name="schoolId"/>.</summary>
    Task<Result<PracticeQuestionPdfDto>> GetWorksheetPdfAsync(Guid schoolId, List<Guid> questionIds, string actor, CancellationToken cancellationToken = default);
    /// <summary>Renders the matching answer key for the same selection — one line per question in the same order, scoped to <paramref name="schoolId"/>.</summary>
    Task<Result<PracticeQuestionPdfDto>> GetAnswerKeyPdfAsync(Guid schoolId, List<Guid> questionIds, string actor, CancellationToken cancellationToken = default);
}

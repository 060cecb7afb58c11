using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

/// <summary>
/// Assess question import (spreadsheet) and AI authoring for the authoring teacher.
/// </summary>
public interface IAssessAiQuestionsService
{
    /// <summary>
    /// Same status type as the credits service.
    /// </summary>
    Task<AssessAiStatusDto> StatusAsync(Guid organizationId, CancellationToken cancellationToken = default);

    /// <summary>Imports a spreadsheet of questions, streaming progress into <paramref name="emit"/>.</summary>
    Task<Result> ImportAsync(Guid organizationId, Guid userId, AssessAiRequest request, Func<AssessAiEvent, Task> emit, CancellationToken cancellationToken = default);

    /// <summary>Streams AI question drafts into <paramref name="emit"/>.</summary>
    Task<Result> GenerateAsync(Guid organizationId, Guid userId, AssessAiRequest request, Func<AssessAiEvent, Task> emit, CancellationToken cancellationToken = default);

    /// <summary>
    /// The non-streaming import entry: returns the whole import result at once.
    /// </summary>
    Task<Result<AssessImportResultDto>> ImportAllAsync(Guid organizationId, Guid userId, AssessAiRequest request, CancellationToken cancellationToken = default);
}

/*
 * Contract for exam candidates in a school: a paged history, single lookups, bulk marking, edits
 * to subjects and index number, confirmation and removal, and file downloads for one candidate, a
 * whole class or a chosen set of candidates. Every method that changes a candidate takes an actor
 * string alongside the school scope, while the read and download methods take none.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.ExamCandidates;

public interface IExamCandidateService
{
    Task<PagedResult<ExamCandidateDto>> GetHistoryAsync(Guid schoolId, ExamCandidateQuery query, CancellationToken cancellationToken = default);
    Task<Result<ExamCandidateDto>> GetByIdAsync(Guid schoolId, Guid candidateId, CancellationToken cancellationToken = default);
    Task<Result<BulkMarkCandidatesResult>> BulkMarkAsync(Guid schoolId, BulkMarkCandidatesRequest request, string actor, CancellationToken cancellationToken = default);
    Task<Result<ExamCandidateDto>> UpdateSubjectsAsync(Guid schoolId, Guid candidateId, UpdateSubjectsRequest request, string actor, CancellationToken cancellationToken = default);
    Task<Result<ExamCandidateDto>> SetIndexNumberAsync(Guid schoolId, Guid candidateId, SetIndexNumberRequest request, string actor, CancellationToken cancellationToken = default);
    Task<Result<ExamCandidateDto>> ConfirmAsync(Guid schoolId, Guid candidateId, string actor, CancellationToken cancellationToken = default);
    Task<Result> RemoveAsync(Guid schoolId, Guid candidateId, string actor, CancellationToken cancellationToken = default);
    Task<Result<RalleTo.Application.Common.FileDownloadDto>> GetDownloadUrlAsync(Guid schoolId, Guid candidateId, CancellationToken cancellationToken = default);
    /// <summary>
    /// A class list is selected by both the classroom and the academic year, so the same class in
    /// two years gives two different lists.
    /// </summary>
    Task<Result<ExamCandidateListFileDto>> GetClassListAsync(Guid schoolId, Guid classRoomId, Guid academicYearId, CancellationToken cancellationToken = default);
    Task<Result<ExamCandidateListFileDto>> GetBulkDownloadAsync(Guid schoolId, List<Guid> candidateIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Looks the candidate up by student id rather than candidate id, and returns a nullable DTO
    /// instead of a Result.
    /// </summary>
    Task<ExamCandidateDto?> GetForParentAsync(
    Guid schoolId,
    Guid studentId,
    CancellationToken cancellationToken = default);
}

/*
 * Declares queueing a class report card job for a classroom, academic year and term, then polling
 * that job's status by its id. Both calls return the same job DTO.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Students;

public interface IClassReportCardBulkJobService
{
    Task<Result<ClassReportCardJobDto>> EnqueueAsync(
        Guid schoolId,
        Guid classRoomId,
        Guid academicYearId,
        Guid termId,
        Guid actorUserId,
        string actorName,
        CancellationToken cancellationToken = default);

    Task<Result<ClassReportCardJobDto>> GetStatusAsync(
        Guid schoolId,
        Guid jobId,
        CancellationToken cancellationToken = default);
}

/*
 * Declares producing one student's report card for a term as a downloadable file, given an actor
 * name.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Students;

public interface IAdminReportCardService
{
    Task<Result<FileDownloadDto>> GenerateAsync(Guid schoolId, Guid studentId, Guid termId, string actorName, CancellationToken cancellationToken = default);
}

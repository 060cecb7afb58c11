/*
 * Declares student data report generation as a downloadable file, either for one student or in
 * bulk for a list of ids.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Students;

public interface IStudentDataReportService
{
    Task<Result<FileDownloadDto>> GenerateAsync(Guid schoolId, Guid studentId, string actorName, CancellationToken cancellationToken = default);
    Task<Result<FileDownloadDto>> GenerateBulkAsync(Guid schoolId, IReadOnlyList<Guid> studentIds, string actorName, CancellationToken cancellationToken = default);
}

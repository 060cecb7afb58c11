/*
 * Declares a student's bills report as a downloadable file, where the academic year and term ids
 * are optional and default to null.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Students;

public interface IStudentBillsReportService
{
    Task<Result<FileDownloadDto>> GenerateAsync(
        Guid schoolId,
        Guid studentId,
        string actorName,
        Guid? academicYearId = null,
        Guid? termId = null,
        CancellationToken cancellationToken = default);
}

/*
 * Declares building one downloadable file for the chosen student ids of a school, given an actor
 * name.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Students;

public interface IBulkStudentExcelService
{
    Task<Result<FileDownloadDto>> GenerateAsync(Guid schoolId, IReadOnlyList<Guid> studentIds, string actorName, CancellationToken cancellationToken = default);
}

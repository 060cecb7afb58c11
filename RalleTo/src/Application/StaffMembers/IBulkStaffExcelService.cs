/*
 * Declares building one downloadable file for the chosen staff ids of a school, given an actor
 * name.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.StaffMembers;

public interface IBulkStaffExcelService
{
    Task<Result<FileDownloadDto>> GenerateAsync(Guid schoolId, IReadOnlyList<Guid> staffIds, string actorName, CancellationToken cancellationToken = default);
}

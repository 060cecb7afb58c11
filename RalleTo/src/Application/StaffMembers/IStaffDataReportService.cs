/*
 * Declares staff data report generation as a downloadable file, either for one staff member or in
 * bulk for a list of ids, with each call taking the actor name.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.StaffMembers;

public interface IStaffDataReportService
{
    Task<Result<FileDownloadDto>> GenerateAsync(Guid schoolId, Guid staffId, string actorName, CancellationToken cancellationToken = default);
    Task<Result<FileDownloadDto>> GenerateBulkAsync(Guid schoolId, IReadOnlyList<Guid> staffIds, string actorName, CancellationToken cancellationToken = default);
}

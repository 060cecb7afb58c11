/*
 * Creates data export requests for a school and lists that school's existing requests. Creation
 * takes the requesting user's id, name and email and returns a Result, while listing returns a
 * plain list.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.SchoolDataExports;

public interface ISchoolDataExportService
{
    Task<Result<SchoolDataExportRequestDto>> RequestAsync(
        Guid schoolId,
        Guid userId,
        string userName,
        string userEmail,
        CreateExportRequest request,
        CancellationToken cancellationToken = default);

    Task<List<SchoolDataExportRequestDto>> GetForSchoolAsync(Guid schoolId, CancellationToken cancellationToken = default);
}

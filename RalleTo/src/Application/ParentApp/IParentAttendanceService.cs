/*
 * Declares parent-app attendance reads for one child: a recent run of days, fourteen by default,
 * or a single date.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.ParentApp;

public interface IParentAttendanceService
{
    Task<Result<List<ParentAttendanceDayDto>>> GetRecentAsync(Guid parentId, Guid studentId, int count = 14,
        CancellationToken cancellationToken = default);

    Task<Result<ParentAttendanceDayDto>> GetDayAsync(Guid parentId, Guid studentId, DateOnly date,
        CancellationToken cancellationToken = default);
}

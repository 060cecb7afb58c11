/*
 * Contract for school attendance: a roster query, marking, submitting and reopening a day
 * identified by an AttendanceContext, and a per-student summary for one enrollment and term.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Attendance;

public interface IAttendanceService
{
    Task<Result<AttendanceRosterResult>> GetRosterAsync(Guid schoolId, AttendanceRosterQuery query, CancellationToken cancellationToken = default);

    /// <summary>
    /// Marking takes the actor and returns an int in a Result, while the day actions return a bare
    /// Result.
    /// </summary>
    Task<Result<int>> MarkAsync(Guid schoolId, MarkAttendanceRequest request, string actor, CancellationToken cancellationToken = default);

    Task<Result> SubmitDayAsync(Guid schoolId, AttendanceContext context, string actor, CancellationToken cancellationToken = default);

    Task<Result> UnsubmitDayAsync(Guid schoolId, AttendanceContext context, string actor, CancellationToken cancellationToken = default);

    Task<Result<StudentAttendanceSummaryDto>> GetStudentSummaryAsync(Guid schoolId, Guid enrollmentId, Guid termId, CancellationToken cancellationToken = default);
}

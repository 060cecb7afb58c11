/*
 * Reads one student's attendance for a parent, either as the most recent days or as a single date.
 * Both queries first pass the parent and student through ParentAccessGuard, and a null school id
 * from it becomes a "Student not found." failure. The returned school id then scopes the
 * attendance rows. Rows belong to the student when some enrollment with the record's enrollment id
 * has that student.
 */
using RalleTo.Application.Common;
using RalleTo.Domain.Enums;
using Microsoft.EntityFrameworkCore;
namespace RalleTo.Application.ParentApp;

public class ParentAttendanceService : IParentAttendanceService
{
    private readonly IApplicationDbContext _db;

    public ParentAttendanceService(IApplicationDbContext db)
    {
        _db = db;
    }

    public async Task<Result<List<ParentAttendanceDayDto>>> GetRecentAsync(
        Guid parentId, Guid studentId, int count = 14, CancellationToken cancellationToken = default)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, parentId, studentId, cancellationToken);
        if (schoolId is null)
            return Result<List<ParentAttendanceDayDto>>.Failure("Student not found.");

        // Clamping keeps the result between 1 and 60 rows, so a request for 0 returns one day and
        // a request for 100 returns 60.
        count = Math.Clamp(count, 1, 60);

        // Ordering by date descending before Take means the newest count records are returned,
        // latest first.
        var rows = await _db.AttendanceRecords
            .Where(a => a.SchoolId == schoolId && _db.Enrollments.Any(e => e.Id == a.EnrollmentId && e.StudentId == studentId))
            .OrderByDescending(a => a.Date)
            .Take(count)
            .Select(a => new ParentAttendanceDayDto
            {
                Date = a.Date,
                Status = a.Status.ToString(),
                Note = a.Note,
                IsRecorded = true
            })
            .ToListAsync(cancellationToken);

        return Result<List<ParentAttendanceDayDto>>.Success(rows);
    }

    public async Task<Result<ParentAttendanceDayDto>> GetDayAsync(
        Guid parentId, Guid studentId, DateOnly date, CancellationToken cancellationToken = default)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, parentId, studentId, cancellationToken);
        if (schoolId is null)
            return Result<ParentAttendanceDayDto>.Failure("Student not found.");

        var record = await _db.AttendanceRecords
            .AsNoTracking()
            .Where(a => a.SchoolId == schoolId && a.Date == date && _db.Enrollments.Any(e => e.Id == a.EnrollmentId && e.StudentId == studentId))
            .FirstOrDefaultAsync(cancellationToken);

        // A date with no record still succeeds, with IsRecorded false and a null status and note,
        // so callers can tell an unmarked day from a failed lookup.
        return Result<ParentAttendanceDayDto>.Success(new ParentAttendanceDayDto
        {
            Date = date,
            Status = record?.Status.ToString(),
            Note = record?.Note,
            IsRecorded = record is not null
        });
    }
}

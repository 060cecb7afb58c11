/*
 * Records and reports daily class attendance for a school, with absence alerts to parents and
 * staff. GetRosterAsync and MarkAsync validate the year, class and term through
 * ValidateContextAsync, then read or write AttendanceRecords for one date. An
 * AttendanceSubmissions row for a class and date locks that day: MarkAsync refuses changes while
 * it exists, GetRosterAsync flags each row as locked, SubmitDayAsync creates it and
 * UnsubmitDayAsync removes it. When MarkAsync turns a student absent, AlertParentsAsync tries push
 * to parents first, queues an SMS when no push went out, then sends one summary push to staff.
 * GetStudentSummaryAsync counts a student's statuses over a term and turns present days into a
 * percentage.
 */
using Hangfire;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Application.PushNotifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Push;
using Microsoft.Extensions.Logging;

namespace RalleTo.Application.Attendance;

public class AttendanceService : IAttendanceService
{
    private readonly IApplicationDbContext _db;
    private readonly IActivityLogger _activityLogger;
    /// <summary>
    /// Hangfire client; absence SMS messages are queued here as background jobs rather than sent
    /// inline.
    /// </summary>
    private readonly IBackgroundJobClient _backgroundJobs;
    /// <summary>
    /// Told after marking and submitting so connected clients of the school can refresh.
    /// </summary>
    private readonly INotificationBroadcaster _broadcaster;
    private readonly IPushDeviceService _pushDevices;
    private readonly IPushSender _pushSender;
    private readonly ILogger<AttendanceService> _logger;

    public AttendanceService(
        IApplicationDbContext db,
        IActivityLogger activityLogger,
        IBackgroundJobClient backgroundJobs,
        INotificationBroadcaster broadcaster, 
        IPushDeviceService pushDevices, 
        IPushSender pushSender, 
        ILogger<AttendanceService> logger)
    {
        _db = db;
        _activityLogger = activityLogger;
        _backgroundJobs = backgroundJobs;
        _broadcaster = broadcaster;
        _pushDevices = pushDevices;
        _pushSender = pushSender;
        _logger = logger;
    }

    public async Task<Result<AttendanceRosterResult>> GetRosterAsync(Guid schoolId, AttendanceRosterQuery query, CancellationToken cancellationToken = default)
    {
        // A null result means the year, class or term is missing, belongs to another school, or
        // the term is not in the year; all give one message.
        if (await ValidateContextAsync(schoolId, query, cancellationToken) == null)
        {
            return Result<AttendanceRosterResult>.Failure("Academic year, class or term not found.");
        }

        // Page below 1 becomes 1 and page size is held to 1..100, so a PageSize of 500 yields 100
        // and 0 yields 1.
        var page = Math.Max(1, query.Page);
        var pageSize = Math.Clamp(query.PageSize, 1, 100);

        // Kept as an unexecuted query so the total count, the marked count and the page query
        // below each reuse it; each use runs its own database round trip.
        var enrolled = _db.Enrollments
            .Where(e => e.SchoolId == schoolId
                && e.ClassRoomId == query.ClassRoomId
                && e.AcademicYearId == query.AcademicYearId
                && (int)e.Status == 0);
        // Compares the enrollment status with the value 0 as stored, without search applied, so
        // TotalStudents counts the whole class.
        var total = await enrolled.CountAsync(cancellationToken);

        // Counts records for the date among all enrolled students, ignoring the search filter, so
        // the marked count stays the same as the user types a search.
        var marked = await _db.AttendanceRecords.CountAsync(a =>
            a.Date == query.Date &&
            enrolled.Select(e => e.Id).Contains(a.EnrollmentId),
            cancellationToken);

        var enrolledPage = enrolled;
        if (!string.IsNullOrWhiteSpace(query.Search))
        {
            // The pattern is matched case-insensitively with ILike on first name, last name or
            // admission number, using backslash as the escape character.
            var pattern = SearchPattern.Contains(query.Search);
            enrolledPage = enrolledPage.Where(e =>
                EF.Functions.ILike(e.Student.FirstName, pattern, "\\")
                || EF.Functions.ILike(e.Student.LastName, pattern, "\\")
                || EF.Functions.ILike(e.Student.AdmissionNumber, pattern, "\\"));
        }

        // TotalCount in the result uses this filtered count, while TotalStudents keeps the
        // unfiltered one.
        var filteredTotal = await enrolledPage.CountAsync(cancellationToken);
        // Sorted by last then first name before paging; with page 3 and size 20 this skips 40 rows
        // and takes up to 20.
        var enrollments = await enrolledPage
            .OrderBy(e => e.Student.LastName)
            .ThenBy(e => e.Student.FirstName)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(e => new
            {
                EnrollmentId = e.Id,
                e.StudentId,
                e.Student.AdmissionNumber,
                e.Student.FirstName,
                e.Student.LastName,
                e.Student.ImageUrl
            })
            .ToListAsync(cancellationToken);

        var enrollmentIds = enrollments.Select(r => r.EnrollmentId).ToList();
        // Only records for enrollments on the current page are loaded, keeping the query bounded
        // by the page size.
        var records = await _db.AttendanceRecords.AsNoTracking()
            .Where(a => a.Date == query.Date && enrollmentIds.Contains(a.EnrollmentId))
            .ToListAsync(cancellationToken);
        // ToDictionary throws on a repeated key, so this expects at most one record per enrollment
        // per date.
        var byEnrollment = records.ToDictionary(a => a.EnrollmentId);

        var submission = await _db.AttendanceSubmissions.AsNoTracking()
            .FirstOrDefaultAsync(s => s.ClassRoomId == query.ClassRoomId && s.Date == query.Date, cancellationToken);
        // The lock is per class and date, so every row on the page gets the same IsLocked value.
        var isLocked = submission is not null;

        var students = enrollments
            .Select(r =>
            {
                // A student with no record keeps null AttendanceId, Status and Note, which reads
                // as not yet marked.
                byEnrollment.TryGetValue(r.EnrollmentId, out var record);
                return new RosterAttendanceDto
                {
                    EnrollmentId = r.EnrollmentId,
                    StudentId = r.StudentId,
                    AdmissionNumber = r.AdmissionNumber,
                    FullName = $"{r.LastName}, {r.FirstName}",
                    ImageUrl = r.ImageUrl,
                    AttendanceId = record?.Id,
                    Status = record is null ? null : record.Status.ToString(),
                    Note = record?.Note,
                    IsLocked = isLocked
                };
            }).ToList();

        return Result<AttendanceRosterResult>.Success(new AttendanceRosterResult
        {
            Students = new PagedResult<RosterAttendanceDto>
            {
                Items = students,
                Page = page,
                PageSize = pageSize,
                TotalCount = filteredTotal
            },
            MarkedCount = marked,
            TotalStudents = total,
            IsDaySubmitted = submission is not null,
            SubmittedAt = submission?.SubmittedAt,
            SubmittedBy = submission?.SubmittedBy
        });
    }

    public async Task<Result<int>> MarkAsync(Guid schoolId, MarkAttendanceRequest request, string actor, CancellationToken cancellationToken = default)
    {
        // Checks run in order: context, day lock, status names, enrollment membership; any failure
        // returns before anything is written, so a request is applied in full or not at all.
        if (await ValidateContextAsync(schoolId, request, cancellationToken) == null)
        {
            return Result<int>.Failure("Academic year, class or term not found.");
        }

        var isLocked = await _db.AttendanceSubmissions.AnyAsync(
            s => s.ClassRoomId == request.ClassRoomId && s.Date == request.Date, cancellationToken);
        if (isLocked)
        {
            return Result<int>.Failure("Attendance for this day has already been submitted. Ask an admin to unsubmit it before making changes.");
        }

        // Only enum names pass, matched case-insensitively, so "absent" is accepted but a numeric
        // string such as "1" is rejected even though Enum.Parse alone would accept it.
        var validStatuses = Enum.GetNames<AttendanceStatus>();
        var statusErrors = request.Entries
            .Where(e => !validStatuses.Contains(e.Status, StringComparer.OrdinalIgnoreCase))
            .Select(e => $"'{e.Status}' is not a valid attendance status.")
            .Distinct().ToArray();
        if (statusErrors.Length > 0)
        {
            return Result<int>.Failure(statusErrors);
        }

        // The active class list is kept in memory as enrollment and student pairs and reused later
        // to find the students to alert.
        var validEnrollments = await _db.Enrollments
            .Where(e => e.SchoolId == schoolId && e.ClassRoomId == request.ClassRoomId
                && e.AcademicYearId == request.AcademicYearId && (int)e.Status == 0)
            .Select(e => new EnrollmentStudentPair(e.Id, e.StudentId))
            .ToListAsync(cancellationToken);

        var validEnrollmentIds = validEnrollments.Select(e => e.EnrollmentId).ToHashSet();
        var invalid = request.Entries
            .Where(e => !validEnrollmentIds.Contains(e.EnrollmentId))
            .Select(e => $"Enrollment {e.EnrollmentId} is not an active student in this class.")
            .ToArray();
        if (invalid.Length > 0)
        {
            return Result<int>.Failure(invalid);
        }

        var entryEnrollmentIds = request.Entries.Select(e => e.EnrollmentId).ToList();
        var existing = await _db.AttendanceRecords
            .Where(a => a.Date == request.Date && entryEnrollmentIds.Contains(a.EnrollmentId))
            .ToListAsync(cancellationToken);
        // Loaded with tracking, so changing these entities below is enough for SaveChangesAsync to
        // update them.
        var byEnrollment = existing.ToDictionary(a => a.EnrollmentId);

        var now = DateTimeOffset.UtcNow;
        var marked = 0;
        
        // Track newly absent enrollments for the alert
        var newlyAbsentEnrollments = new List<Guid>();

        foreach (var entry in request.Entries)
        {
            // Cannot fail here because every status name was checked above.
            var status = Enum.Parse<AttendanceStatus>(entry.Status, ignoreCase: true);
            if (byEnrollment.TryGetValue(entry.EnrollmentId, out var record))
            {
                // If it is newly marked as absent (wasn't absent before)
                if (status == AttendanceStatus.Absent && record.Status != AttendanceStatus.Absent)
                {
                    newlyAbsentEnrollments.Add(entry.EnrollmentId);
                }

                record.Status = status;
                record.Note = Clean(entry.Note);
                record.MarkedBy = actor;
                record.MarkedAt = now;
                record.UpdatedAt = now;
            }
            else
            {
                // It's a brand-new record
                if (status == AttendanceStatus.Absent)
                {
                    newlyAbsentEnrollments.Add(entry.EnrollmentId);
                }

                // New records take their term and date from the request; UpdatedAt is set only on
                // the update path.
                _db.AttendanceRecords.Add(new AttendanceRecord
                {
                    SchoolId = schoolId,
                    EnrollmentId = entry.EnrollmentId,
                    TermId = request.TermId,
                    Date = request.Date,
                    Status = status,
                    Note = Clean(entry.Note),
                    MarkedBy = actor,
                    MarkedAt = now
                });
            }

            // Counts every entry in the request, whether it updated or inserted a record.
            marked++;
        }

        // Records are saved before any logging or alerts, so a failure in those later steps comes
        // after the attendance is stored.
        await _db.SaveChangesAsync(cancellationToken);

        var className = await _db.ClassRooms
            .Where(c => c.Id == request.ClassRoomId)
            .Select(c => c.ClassName)
            .FirstOrDefaultAsync(cancellationToken) ?? "a class";

        await _activityLogger.LogAsync(schoolId, actor, "attendance.marked",
            $"marked attendance for {marked} student(s) in {className} on {request.Date:dd MMM yyyy}", cancellationToken: cancellationToken);

        // Trigger the parent alert if there are newly absent students
        if (newlyAbsentEnrollments.Count > 0)
        {
            // Passes the already-loaded enrollment pairs so student ids need no second enrollment
            // query.
            await AlertParentsAsync(schoolId, request.ClassRoomId, newlyAbsentEnrollments, validEnrollments, request.Date, cancellationToken);
        }
        
        await _broadcaster.NotifySchoolAsync(schoolId, cancellationToken);
        return Result<int>.Success(marked);
    }

    /// <summary>
    /// Maps an enrollment id to its student id for the absence alert lookup.
    /// </summary>
    private readonly record struct EnrollmentStudentPair(Guid EnrollmentId, Guid StudentId);
    
    private async Task AlertParentsAsync(
        Guid schoolId,
        Guid classRoomId,
        List<Guid> absentEnrollmentIds,
        List<EnrollmentStudentPair> validEnrollments,
        DateOnly date,
        CancellationToken cancellationToken)
    {
        // Turns the newly absent enrollment ids into student ids using the list MarkAsync already
        // loaded.
        var studentIds = validEnrollments
            .Where(e => absentEnrollmentIds.Contains(e.EnrollmentId))
            .Select(e => e.StudentId)
            .ToList();
            
        var studentsToAlert = await _db.Students
            .Where(s => studentIds.Contains(s.Id))
            .Select(s => new { s.Id, s.FirstName, s.LastName, s.EmergencyName, s.EmergencyNumber })
            .ToListAsync(cancellationToken);

        var school = await _db.Schools
            .Where(s => s.Id == schoolId)
            .Select(s => new { s.Name, s.AttendanceAbsentPushEnabled, s.AttendanceAbsentSmsEnabled })
            .FirstOrDefaultAsync(cancellationToken);

        _logger.LogInformation(
            "AttendanceService.AlertParentsAsync: school {SchoolId} date {Date} - {StudentCount} newly-absent student(s), pushEnabled={PushEnabled}, smsEnabled={SmsEnabled}.",
            schoolId, date, studentsToAlert.Count, school?.AttendanceAbsentPushEnabled, school?.AttendanceAbsentSmsEnabled);

        foreach (var student in studentsToAlert)
        {
            // The && chain stops early: with no school row or push switched off, no push is tried
            // and pushed stays false.
            var pushed = school is not null
                && school.AttendanceAbsentPushEnabled
                && await PushAbsenceToParentAsync(student.Id, student.FirstName, student.LastName, date, cancellationToken);

            // SMS is a fallback, sent only when no push went out, SMS is switched on and the
            // emergency number is not blank; with both channels on and a parent token present,
            // only push is used.
            if (!pushed && school is not null && school.AttendanceAbsentSmsEnabled
                && !string.IsNullOrWhiteSpace(student.EmergencyNumber))
            {
                // The message is built now, so the queued job carries the final text rather than
                // reading the student again.
                var message = $"{school.Name}: Hello {student.EmergencyName}, your ward {student.FirstName} {student.LastName} was marked absent today, {date:dd MMM yyyy}.";
                // Hangfire stores the call and its arguments and runs it later outside this
                // request, which is why CancellationToken.None is passed instead of the request
                // token.
                _backgroundJobs.Enqueue<ISchoolSmsService>(sms => sms.SendAsync(
                    schoolId,
                    student.EmergencyNumber,
                    message,
                    "Attendance Absence Alert",
                    CancellationToken.None));
            }
        }

        // Runs after the per-student loop whatever the school's push and SMS switches are,
        // reporting the number of students found for the alert.
        await PushAbsenceToSchoolAsync(schoolId, classRoomId, studentsToAlert.Count, date, cancellationToken);
    }

    /// <summary>
    /// Delivers a day's-absence notice to one student's parent(s) over push.
    /// Returns true when at least one push token exists for that student's
    /// parents; false makes the caller fall back to SMS.
    /// </summary>
    private async Task<bool> PushAbsenceToParentAsync(
        Guid studentId,
        string firstName,
        string lastName,
        DateOnly date,
        CancellationToken cancellationToken)
    {
        // Looks up tokens for one student at a time, so each student gets their own push and their
        // own SMS decision.
        var tokens = await _pushDevices.GetActiveTokensForParentsOfStudentsAsync(new[] { studentId }, cancellationToken);
        if (tokens.Count == 0)
        {
            _logger.LogInformation(
                "AttendanceService.PushAbsenceToParentAsync: student {StudentId} has no active parent push token(s), falling back per SMS setting.",
                studentId);
            return false;
        }

        // The event name and payload keys form what receiving apps read; the date is sent as
        // yyyy-MM-dd whatever the culture.
        var dead = await _pushSender.SendAsync(tokens, "attendance_absent", new Dictionary<string, string>
        {
            ["studentId"] = studentId.ToString(),
            ["studentName"] = $"{firstName} {lastName}",
            ["date"] = date.ToString("yyyy-MM-dd")
        }, cancellationToken);

        _logger.LogInformation(
            "AttendanceService.PushAbsenceToParentAsync: student {StudentId} - sent to {TokenCount} token(s), {FailedCount} failed.",
            studentId, tokens.Count, dead.Count);

        // Tokens handed back by SendAsync, logged as failed, are deactivated so later lookups skip
        // them; true is still returned because tokens existed.
        await _pushDevices.DeactivateTokensAsync(dead, cancellationToken);
        return true;
    }

    /// <summary>
    /// Pushes a single aggregate absence event to staff tokens holding the
    /// attendance.view permission, carrying classRoomId and absentCount in
    /// the data payload. Awaited inline.
    /// </summary>
    private async Task PushAbsenceToSchoolAsync(
        Guid schoolId,
        Guid classRoomId,
        int absentCount,
        DateOnly date,
        CancellationToken cancellationToken)
    {
        // Only staff tokens tied to the attendance.view permission are fetched; with none, nothing
        // is sent.
        var tokens = await _pushDevices.GetActiveTokensForSchoolAsync(schoolId, "attendance.view", cancellationToken);
        if (tokens.Count == 0)
        {
            return;
        }

        // Uses the same event name as the parent push but carries classRoomId and absentCount
        // instead of a student.
        var dead = await _pushSender.SendAsync(tokens, "attendance_absent", new Dictionary<string, string>
        {
            ["classRoomId"] = classRoomId.ToString(),
            ["absentCount"] = absentCount.ToString(),
            ["date"] = date.ToString("yyyy-MM-dd")
        }, cancellationToken);

        await _pushDevices.DeactivateTokensAsync(dead, cancellationToken);
    }

public async Task<Result> SubmitDayAsync(Guid schoolId, AttendanceContext context, string actor, CancellationToken cancellationToken = default)
{
    if (await ValidateContextAsync(schoolId, context, cancellationToken) == null)
    {
        return Result.Failure("Academic year, class or term not found.");
    }

    // The lock is checked by class and date, the same key MarkAsync and GetRosterAsync use.
    var alreadySubmitted = await _db.AttendanceSubmissions.AnyAsync(
        s => s.ClassRoomId == context.ClassRoomId && s.Date == context.Date, cancellationToken);
    if (alreadySubmitted)
    {
        return Result.Failure("Attendance for this day has already been submitted.");
    }

    // Ties each record to the class through its enrollment, since records store the enrollment
    // rather than the class; an empty day cannot be submitted.
    var hasRecords = await _db.AttendanceRecords.AnyAsync(a =>
        a.SchoolId == schoolId && a.TermId == context.TermId && a.Date == context.Date &&
        _db.Enrollments.Any(e => e.Id == a.EnrollmentId && e.ClassRoomId == context.ClassRoomId),
        cancellationToken);

    if (!hasRecords)
    {
        return Result.Failure("Mark at least one student before submitting.");
    }

    // Adding this row is what locks the day against further marking until it is unsubmitted.
    _db.AttendanceSubmissions.Add(new AttendanceSubmission
    {
        SchoolId = schoolId,
        ClassRoomId = context.ClassRoomId,
        TermId = context.TermId,
        Date = context.Date,
        SubmittedBy = actor
    });

    await _db.SaveChangesAsync(cancellationToken);

    await _activityLogger.LogAsync(schoolId, actor, "attendance.submitted",
        $"submitted attendance for {context.Date:dd MMM yyyy}", cancellationToken: cancellationToken);
    await _broadcaster.NotifySchoolAsync(schoolId, cancellationToken);
    return Result.Success();
}

public async Task<Result> UnsubmitDayAsync(Guid schoolId, AttendanceContext context, string actor, CancellationToken cancellationToken = default)
{
    // Does not run ValidateContextAsync; it only needs the school, class and date to find the
    // submission row.
    var submission = await _db.AttendanceSubmissions.FirstOrDefaultAsync(
        s => s.SchoolId == schoolId && s.ClassRoomId == context.ClassRoomId && s.Date == context.Date,
        cancellationToken);

    if (submission is null)
    {
        return Result.Failure("This day has not been submitted.");
    }

    // Deleting the row unlocks the day; the attendance records themselves stay unchanged.
    _db.AttendanceSubmissions.Remove(submission);
    await _db.SaveChangesAsync(cancellationToken);

    await _activityLogger.LogAsync(schoolId, actor, "attendance.unsubmitted",
        $"unsubmitted attendance for {context.Date:dd MMM yyyy}", cancellationToken: cancellationToken);
    
    return Result.Success();
}

    public async Task<Result<StudentAttendanceSummaryDto>> GetStudentSummaryAsync(Guid schoolId, Guid enrollmentId, Guid termId, CancellationToken cancellationToken = default)
    {
        // Checks that the enrollment belongs to this school before any counts are taken.
        var enrollmentExists = await _db.Enrollments.AsNoTracking()
            .FirstOrDefaultAsync(e => e.Id == enrollmentId && e.SchoolId == schoolId, cancellationToken);

        if (enrollmentExists == null)
            return Result<StudentAttendanceSummaryDto>.Failure("Enrollment not found.");

        // Yields null when the term is missing or in another school, or when its day count is
        // unset, and the percentage then stays null.
        var totalSchoolDays = await _db.Terms
            .Where(t => t.Id == termId && t.SchoolId == schoolId)
            .Select(t => t.TotalSchoolDays)
            .FirstOrDefaultAsync(cancellationToken);

        var statuses = await _db.AttendanceRecords
            .Where(a => a.SchoolId == schoolId && a.EnrollmentId == enrollmentId && a.TermId == termId)
            .Select(a => a.Status)
            .ToListAsync(cancellationToken);

        // Statuses are counted in memory after a single query for the student's term records.
        var present = statuses.Count(s => s == AttendanceStatus.Present);
        var absent = statuses.Count(s => s == AttendanceStatus.Absent);
        var excused = statuses.Count(s => s == AttendanceStatus.Excused);

        decimal? percentage = null;
        // Guards against dividing by zero or by a null day count.
        if (totalSchoolDays is > 0)
        {
            // Only Present days count toward the percentage; 45 present of 60 days gives 75.0, and
            // 47 of 60 gives 78.333, rounded to 78.3. Decimal Math.Round rounds midpoints to even
            // by default, so 1 of 400 days, 0.25, becomes 0.2.
            percentage = Math.Round((decimal)present * 100 / totalSchoolDays.Value, 1);
        }

        return Result<StudentAttendanceSummaryDto>.Success(new StudentAttendanceSummaryDto
        {
            DaysPresent = present,
            DaysAbsent = absent,
            DaysExcused = excused,
            TotalSchoolDays = totalSchoolDays,
            AttendancePercent = percentage
        });
    }

    /// <summary>Verifies the academic year, class and term exist and that the term is in the year.</summary>
    private async Task<Term?> ValidateContextAsync(Guid schoolId, AttendanceContext context, CancellationToken cancellationToken)
    {
        // The checks run one after another and stop at the first miss, so a missing year never
        // queries the class or term.
        var yearExists = await _db.AcademicYears.AnyAsync(
            a => a.Id == context.AcademicYearId && a.SchoolId == schoolId, cancellationToken);
        if (!yearExists)
        {
            return null;
        }

        var classExists = await _db.ClassRooms.AnyAsync(
            c => c.Id == context.ClassRoomId && c.SchoolId == schoolId, cancellationToken);
        if (!classExists)
        {
            return null;
        }

        // The roster query and the mark request are passed in here as an AttendanceContext, so one
        // check serves both.
        var term = await _db.Terms.FirstOrDefaultAsync(
            t => t.Id == context.TermId && t.SchoolId == schoolId, cancellationToken);

        // A term that exists but belongs to another academic year is treated like a missing one.
        return term is not null && term.AcademicYearId == context.AcademicYearId ? term : null;
    }

    /// <summary>
    /// Blank or whitespace-only notes are stored as null and others trimmed, so "  late bus "
    /// becomes "late bus".
    /// </summary>
    private static string? Clean(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}

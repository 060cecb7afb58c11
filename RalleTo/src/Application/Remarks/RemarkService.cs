/*
 * Manages per-term student remarks for a class: it reads a paged roster, saves drafts in bulk, and
 * moves remarks through a workflow of Draft or Returned to Submitted, then to Approved, then to
 * Closed, with Approved able to go back to Submitted and Submitted able to go back to Returned.
 * Roster and save calls first pass ValidateContextAsync, which checks that the academic year,
 * class and term belong to the school and agree with each other. Workflow calls instead load
 * remarks by id through LoadForActionAsync, check the status of every remark, and fail the whole
 * batch if any one does not fit. Changes are written with one SaveChangesAsync per call; submit,
 * approve, unapprove and return then notify the school, and submit, approve and return also write
 * an activity entry named after the first remark's class.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Enums;
using RalleTo.Application.Common;
using RalleTo.Application.Activity;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Remarks;

public class RemarkService : IRemarkService
{
    private readonly IApplicationDbContext _db;
    /// <summary>
    /// Receives the submit, approve and return events, with the acting user and, for approve and
    /// return, the resolved submitter id.
    /// </summary>
    private readonly IActivityLogger _activityLogger;
    /// <summary>
    /// Called with the school id after submit, approve, unapprove and return have been saved.
    /// </summary>
    private readonly INotificationBroadcaster _broadcaster;

    public RemarkService(IApplicationDbContext db, IActivityLogger activityLogger, INotificationBroadcaster broadcaster)
    {
        _db = db;
        _activityLogger = activityLogger;
        _broadcaster = broadcaster;
    }

    /// <summary>
    /// Builds one page of active enrollments for the class and year, each joined with its remark
    /// for the term if one exists, plus class-wide progress counts that ignore the search filter.
    /// </summary>
    public async Task<Result<RemarkRosterResult>> GetRosterAsync(Guid schoolId, RemarkRosterQuery query, CancellationToken cancellationToken = default)
    {
        // The roster is read-only, so the term does not have to be active.
        var context = await ValidateContextAsync(schoolId, query, cancellationToken, requireActiveTerm: false);
        if (context is not null)
            return Result<RemarkRosterResult>.Failure(context);

        // Out-of-range paging is clamped rather than rejected: page 0 or -3 becomes 1, a page size
        // of 500 becomes 100, and a page size of 0 becomes 1.
        var page = Math.Max(1, query.Page);
        var pageSize = Math.Clamp(query.PageSize, 1, 100);

        // Left as an unexecuted query so it can be counted, reused as a subquery for completed
        // remarks, and narrowed by the search below.
        var enrolled = _db.Enrollments.Where(e =>
            e.SchoolId == schoolId && e.ClassRoomId == query.ClassRoomId &&
            e.AcademicYearId == query.AcademicYearId && e.Status == EnrollmentStatus.Active);

        // Counts every active enrollment regardless of the search text; totalCount below is the
        // filtered count used for paging.
        var totalStudents = await enrolled.CountAsync(cancellationToken);

        // A missing term gives null instead of 0, so the client can tell an unknown total apart
        // from zero school days.
        var totalSchoolDays = await _db.Terms.Where(t => t.Id == query.TermId).Select(t => t.TotalSchoolDays).FirstOrDefaultAsync(cancellationToken);

        // A remark counts as completed when any of its four text fields is non-null; days present
        // alone does not count here. Saved text passes through Clean, so blank text is stored as
        // null and is not counted.
        var completedCount = await _db.StudentRemarks.CountAsync(r => r.TermId == query.TermId && enrolled.Select(e => e.Id).Contains(r.EnrollmentId) &&
            (r.Conduct != null || r.Interest != null || r.Attitude != null || r.TeachersRemarks != null), cancellationToken);

        var pageQuery = enrolled;
        if (!string.IsNullOrWhiteSpace(query.Search))
        {
            var pattern = SearchPattern.Contains(query.Search);
            // ILike is a case-insensitive LIKE with backslash declared as the escape character,
            // matched against first name, last name or admission number.
            pageQuery = pageQuery.Where(e => EF.Functions.ILike(e.Student.FirstName, pattern, "\\") || EF.Functions.ILike(e.Student.LastName, pattern, "\\") || EF.Functions.ILike(e.Student.AdmissionNumber, pattern, "\\"));
        }

        var totalCount = await pageQuery.CountAsync(cancellationToken);

        // Sorting by last name and then first name before Skip/Take keeps page contents stable;
        // for page 3 with size 20 the query skips 40 rows and takes up to 20.
        var pageRows = await pageQuery
            .OrderBy(e => e.Student.LastName).ThenBy(e => e.Student.FirstName)
            .Skip((page - 1) * pageSize).Take(pageSize)
            .Select(e => new { e.Id, e.StudentId, e.Student.AdmissionNumber, e.Student.FirstName, e.Student.LastName, e.Student.ImageUrl })
            .ToListAsync(cancellationToken);

        // Only the remarks for this page's enrollments are fetched, and they are untracked because
        // nothing here is saved.
        var enrollmentIds = pageRows.Select(r => r.Id).ToList();
        var remarks = await _db.StudentRemarks.AsNoTracking()
            .Where(r => r.TermId == query.TermId && enrollmentIds.Contains(r.EnrollmentId))
            .ToListAsync(cancellationToken);

        // Keyed by enrollment id so each row below can look up its remark for the term; students
        // without a remark get no entry.
        var byEnrollment = remarks.ToDictionary(r => r.EnrollmentId);

        var dto = pageRows.Select(r =>
        {
            // When no remark exists, remark stays null, so the row reports Draft, unlocked and not
            // closed, with every remark field null.
            byEnrollment.TryGetValue(r.Id, out var remark);
            return new RosterRemarkDto
            {
                EnrollmentId = r.Id, StudentId = r.StudentId, AdmissionNumber = r.AdmissionNumber,
                FullName = $"{r.LastName}, {r.FirstName}", ImageUrl = r.ImageUrl,
                RemarkId = remark?.Id, Conduct = remark?.Conduct, Interest = remark?.Interest, Attitude = remark?.Attitude,
                TeachersRemarks = remark?.TeachersRemarks, DaysPresent = remark?.DaysPresent,
                Status = (remark?.Status ?? ApprovalStatus.Draft).ToString(),
                IsLocked = remark?.Status is ApprovalStatus.Approved or ApprovalStatus.Closed,
                IsClosed = remark?.Status == ApprovalStatus.Closed,
                ReturnedReason = remark?.ReturnedReason
            };
        }).ToList();

        return Result<RemarkRosterResult>.Success(new RemarkRosterResult
        {
            Students = new PagedResult<RosterRemarkDto> { Items = dto, Page = page, PageSize = pageSize, TotalCount = totalCount },
            CompletedCount = completedCount,
            TotalStudents = totalStudents,
            TotalSchoolDays = totalSchoolDays
        });
    }

    /// <summary>
    /// Validates every entry before writing anything; an invalid enrollment or an attendance count
    /// over the limit rejects the whole request. The result is the number of entries applied.
    /// </summary>
    public async Task<Result<int>> SaveRemarksAsync(Guid schoolId, SaveRemarksRequest request, CancellationToken cancellationToken = default)
    {
        var context = await ValidateContextAsync(schoolId, request, cancellationToken);
        if (context is not null)
            return Result<int>.Failure(context);

        // The request's enrollment ids are used later to find the remarks that already exist for
        // the term.
        var entryEnrollmentIds = request.Entries.Select(e => e.EnrollmentId).ToList();
        var validEnrollmentIds = (await _db.Enrollments.Where(e =>
            e.SchoolId == schoolId && e.ClassRoomId == request.ClassRoomId && e.AcademicYearId == request.AcademicYearId &&
            e.Status == EnrollmentStatus.Active).Select(e => e.Id).ToListAsync(cancellationToken)).ToHashSet();

        // Each bad entry yields its own message, so the caller sees all problems at once rather
        // than only the first.
        var invalidEnrollments = request.Entries.Where(e => !validEnrollmentIds.Contains(e.EnrollmentId)).Select(e => $"Enrollment {e.EnrollmentId} is not an active student in this class.").ToArray();
        if (invalidEnrollments.Length > 0)
            return Result<int>.Failure(invalidEnrollments);

        // Days present are only checked when the term has a total school days count.
        var totalSchoolDays = (await _db.Terms.Where(t => t.Id == request.TermId).Select(t => t.TotalSchoolDays).FirstOrDefaultAsync(cancellationToken));
        if (totalSchoolDays is not null)
        {
            // A null DaysPresent compares false and passes; with 60 school days, 60 passes and 61
            // is rejected.
            var invalidDays = request.Entries.Where(e => e.DaysPresent > totalSchoolDays).Select(e => $"Days present {e.DaysPresent} exceeds the term's total school days of {totalSchoolDays}.").ToArray();
            if (invalidDays.Length > 0)
                return Result<int>.Failure(invalidDays);
        }

        // Existing remarks are loaded tracked, so the edits made in the loop are written by the
        // single SaveChangesAsync at the end.
        var existing = await _db.StudentRemarks.Where(r => r.TermId == request.TermId && entryEnrollmentIds.Contains(r.EnrollmentId)).ToListAsync(cancellationToken);
        // If the same enrollment appears twice in one request, the first entry is added as a new
        // row and later entries update that same row. Each entry is counted.
        var byEnrollment = existing.ToDictionary(r => r.EnrollmentId);

        var now = DateTimeOffset.UtcNow;
        var saved = 0;

        foreach (var entry in request.Entries)
        {
            if (byEnrollment.TryGetValue(entry.EnrollmentId, out var remark))
            {
                // A skipped entry jumps past saved++, so locked rows are left out of the returned
                // count.
                if (remark.Status is ApprovalStatus.Approved or ApprovalStatus.Closed) continue; // locked — approved or closed remarks are not edited here
                // Clean trims the text and turns blank or whitespace-only input into null, so
                // sending an empty field clears the stored value.
                remark.Conduct = Clean(entry.Conduct);
                remark.Interest = Clean(entry.Interest);
                remark.Attitude = Clean(entry.Attitude);
                remark.TeachersRemarks = Clean(entry.TeachersRemarks);
                remark.DaysPresent = entry.DaysPresent;
                remark.UpdatedAt = now;
            }
            else
            {
                // New rows start as Draft and carry the school id, which LoadForActionAsync later
                // filters on.
                _db.StudentRemarks.Add(remark = new StudentRemark
                {
                    SchoolId = schoolId, EnrollmentId = entry.EnrollmentId, TermId = request.TermId,
                    Conduct = Clean(entry.Conduct), Interest = Clean(entry.Interest), Attitude = Clean(entry.Attitude),
                    TeachersRemarks = Clean(entry.TeachersRemarks), DaysPresent = entry.DaysPresent, Status = ApprovalStatus.Draft
                });
                byEnrollment[entry.EnrollmentId] = remark;
            }
            saved++;
        }

        // All inserts and updates are written together; nothing reaches this point if validation
        // failed above.
        await _db.SaveChangesAsync(cancellationToken);
        return Result<int>.Success(saved);
    }

    /// <summary>
    /// Moves draft or returned remarks to Submitted, stamps who submitted them and when, and clears
    /// any earlier return reason. The batch fails as a whole if any remark has another status or
    /// has no content.
    /// </summary>
    public async Task<Result<int>> SubmitAsync(Guid schoolId, RemarkActionRequest request, string actor, CancellationToken cancellationToken = default)
    {
        var (remarks, error) = await LoadForActionAsync(schoolId, request.RemarkIds, cancellationToken);
        if (error is not null) return Result<int>.Failure(error);
        // remarks is non-null here because LoadForActionAsync returns null only together with an
        // error.
        if (remarks!.Any(r => r.Status is not (ApprovalStatus.Draft or ApprovalStatus.Returned)))
            return Result<int>.Failure("Only draft or returned remarks can be submitted.");
        // Require some remark content before submitting; attendance alone counts as content.
        if (remarks.Any(IsEmpty))
            return Result<int>.Failure("A remark must have some content before it can be submitted.");

        var now = DateTimeOffset.UtcNow;
        foreach (var remark in remarks)
        {
            remark.Status = ApprovalStatus.Submitted;
            remark.SubmittedAt = now;
            remark.SubmittedBy = actor;
            remark.ReturnedReason = null;
            remark.UpdatedAt = now;
        }
        // The status change is saved before the broadcast and the activity log, so a failure in
        // either of those comes after the remarks are already submitted.
        await _db.SaveChangesAsync(cancellationToken);
        await _broadcaster.NotifySchoolAsync(schoolId, cancellationToken);

        var className = await DescribeContextAsync(remarks, cancellationToken);
        await _activityLogger.LogAsync(schoolId, actor, "remark.submitted", $"submitted {remarks.Count} remark(s) for {className}", cancellationToken: cancellationToken);
        return Result<int>.Success(remarks.Count);
    }

    /// <summary>
    /// Approves a batch of submitted remarks and records the approver and time on each one.
    /// </summary>
    public async Task<Result<int>> ApproveAsync(Guid schoolId, RemarkActionRequest request, string actor, CancellationToken cancellationToken = default)
    {
        var (remarks, error) = await LoadForActionAsync(schoolId, request.RemarkIds, cancellationToken);
        if (error is not null) return Result<int>.Failure(error);
        if (remarks!.Any(r => r.Status != ApprovalStatus.Submitted))
            return Result<int>.Failure("Only submitted remarks can be approved.");

        // Captured before the loop; the activity entry is linked only to the submitter of the
        // first remark, even if the batch spans several submitters.
        var submittedBy = remarks.First().SubmittedBy;
        var now = DateTimeOffset.UtcNow;
        foreach (var remark in remarks)
        {
            remark.Status = ApprovalStatus.Approved;
            remark.ApprovedAt = now;
            remark.ApprovedBy = actor;
            remark.UpdatedAt = now;
        }
        await _db.SaveChangesAsync(cancellationToken);
        await _broadcaster.NotifySchoolAsync(schoolId, cancellationToken);

        var className = await DescribeContextAsync(remarks, cancellationToken);
        // Yields null when no user of the school has that email, and the log entry then carries no
        // submitter id.
        var submitterId = await ResolveUserIdByEmailAsync(schoolId, submittedBy, cancellationToken);
        await _activityLogger.LogAsync(schoolId, actor, "remark.approved", $"approved {remarks.Count} remark(s) for {className}", submitterId, cancellationToken);
        return Result<int>.Success(remarks.Count);
    }

    /// <summary>
    /// Returns approved remarks to Submitted and clears the approval stamp, leaving the submission
    /// details as they were; it notifies the school but writes no activity entry.
    /// </summary>
    public async Task<Result<int>> UnapproveAsync(Guid schoolId, RemarkActionRequest request, string actor, CancellationToken cancellationToken = default)
    {
        var (remarks, error) = await LoadForActionAsync(schoolId, request.RemarkIds, cancellationToken);
        if (error is not null) return Result<int>.Failure(error);
        if (remarks!.Any(r => r.Status != ApprovalStatus.Approved))
            return Result<int>.Failure("Only approved remarks can be unapproved.");

        var now = DateTimeOffset.UtcNow;
        foreach (var remark in remarks)
        {
            remark.Status = ApprovalStatus.Submitted;
            remark.ApprovedAt = null;
            remark.ApprovedBy = null;
            remark.UpdatedAt = now;
        }
        await _db.SaveChangesAsync(cancellationToken);
        await _broadcaster.NotifySchoolAsync(schoolId, cancellationToken);
        return Result<int>.Success(remarks.Count);
    }

    /// <summary>
    /// Closes approved remarks, after which both the roster and SaveRemarksAsync treat them as
    /// locked, and no action in this class accepts a Closed remark. This call saves without
    /// notifying or logging.
    /// </summary>
    public async Task<Result<int>> CloseAsync(Guid schoolId, RemarkActionRequest request, string actor, CancellationToken cancellationToken = default)
    {
        var (remarks, error) = await LoadForActionAsync(schoolId, request.RemarkIds, cancellationToken);
        if (error is not null) return Result<int>.Failure(error);
        if (remarks!.Any(r => r.Status != ApprovalStatus.Approved))
            return Result<int>.Failure("Only approved remarks can be closed.");

        var now = DateTimeOffset.UtcNow;
        foreach (var remark in remarks)
        {
            remark.Status = ApprovalStatus.Closed;
            remark.ClosedAt = now;
            remark.ClosedBy = actor;
            remark.UpdatedAt = now;
        }
        await _db.SaveChangesAsync(cancellationToken);
        return Result<int>.Success(remarks.Count);
    }

    /// <summary>
    /// Sends submitted remarks back for correction with one shared reason, trimmed, or null when
    /// blank; the roster shows it as ReturnedReason until the next submit clears it.
    /// </summary>
    public async Task<Result<int>> ReturnAsync(Guid schoolId, RemarkActionRequest request, string actor, CancellationToken cancellationToken = default)
    {
        var (remarks, error) = await LoadForActionAsync(schoolId, request.RemarkIds, cancellationToken);
        if (error is not null) return Result<int>.Failure(error);
        if (remarks!.Any(r => r.Status != ApprovalStatus.Submitted))
            return Result<int>.Failure("Only submitted remarks can be returned. Approved remarks are locked and cannot be returned.");

        var submittedBy = remarks.First().SubmittedBy;
        var now = DateTimeOffset.UtcNow;
        foreach (var remark in remarks)
        {
            remark.Status = ApprovalStatus.Returned;
            remark.ReturnedReason = string.IsNullOrWhiteSpace(request.Reason) ? null : request.Reason.Trim();
            remark.ApprovedAt = null;
            remark.ApprovedBy = null;
            remark.UpdatedAt = now;
        }
        await _db.SaveChangesAsync(cancellationToken);
        await _broadcaster.NotifySchoolAsync(schoolId, cancellationToken);

        var className = await DescribeContextAsync(remarks, cancellationToken);
        var submitterId = await ResolveUserIdByEmailAsync(schoolId, submittedBy, cancellationToken);
        await _activityLogger.LogAsync(schoolId, actor, "remark.returned", $"returned {remarks.Count} remark(s) for {className} for correction", submitterId, cancellationToken);
        return Result<int>.Success(remarks.Count);
    }

    /// <summary>
    /// Loads the requested remarks for this school, tracked so that callers can change and save
    /// them. Ids are de-duplicated first so that a repeated id does not cause a count mismatch: for
    /// [A, A, B] two remarks are expected, and if B belongs to another school or does not exist,
    /// only one is found and the call fails.
    /// </summary>
    private async Task<(List<StudentRemark>? remarks, string? error)> LoadForActionAsync(Guid schoolId, List<Guid> ids, CancellationToken cancellationToken)
    {
        var distinctIds = ids.Distinct().ToList();
        var remarks = await _db.StudentRemarks.Where(r => r.SchoolId == schoolId && distinctIds.Contains(r.Id)).ToListAsync(cancellationToken);
        if (remarks.Count != distinctIds.Count) return (null, "One or more remarks were not found.");
        return (remarks, null);
    }

    /// <summary>
    /// Names the class of the first remark's enrollment for log messages and falls back to "a
    /// class" when that enrollment is not found; the other remarks in the batch are not consulted.
    /// </summary>
    private async Task<string> DescribeContextAsync(List<StudentRemark> remarks, CancellationToken cancellationToken)
    {
        var first = remarks.First();
        var enrollment = await _db.Enrollments.Where(e => e.Id == first.EnrollmentId).Select(e => e.ClassRoom.ClassName).FirstOrDefaultAsync(cancellationToken);
        return enrollment ?? "a class";
    }

    /// <summary>
    /// Resolves the submitter's user id within the school by email.
    /// </summary>
    private async Task<Guid?> ResolveUserIdByEmailAsync(Guid schoolId, string? email, CancellationToken cancellationToken)
    {
        // A blank email skips the query; the cast to Guid? makes a missing user come back as null
        // rather than an empty Guid.
        if (string.IsNullOrWhiteSpace(email)) return null;
        return await _db.SchoolUsers.Where(u => u.SchoolId == schoolId && u.Email == email).Select(u => (Guid?)u.Id).FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Returns null when the context is usable, or otherwise the message for the first failed
    /// check. Checks run in the order year, class, term, so a bad year hides any problem with the
    /// class.
    /// </summary>
    private async Task<string?> ValidateContextAsync(Guid schoolId, RemarkContext context, CancellationToken cancellationToken, bool requireActiveTerm = true)
    {
        if (!await _db.AcademicYears.AnyAsync(a => a.Id == context.AcademicYearId && a.SchoolId == schoolId, cancellationToken))
            return "Academic year not found.";
        if (!await _db.ClassRooms.AnyAsync(c => c.Id == context.ClassRoomId && c.SchoolId == schoolId, cancellationToken))
            return "Class not found.";
        // Unless the caller opts out, the term must be active.
        var termAcademicYear = await _db.Terms
            .Where(t => t.Id == context.TermId && t.SchoolId == schoolId && (t.IsActive || !requireActiveTerm))
            .Select(t => (Guid?)t.AcademicYearId)
            .FirstOrDefaultAsync(cancellationToken);

        // The projection to Guid? lets a missing term be told apart from a found one; with
        // requireActiveTerm false the IsActive test is bypassed, so the roster accepts an inactive
        // term.
        if (termAcademicYear is null)
            return requireActiveTerm ? "Term not found or no longer active." : "Term not found.";
        // The term must belong to the selected academic year.
        if (termAcademicYear != context.AcademicYearId)
            return "The selected term doesn't belong to the selected academic year.";

        return null;
    }

    /// <summary>
    /// Whitespace-only text counts as blank here, matching how Clean stores it, so a remark holding
    /// only spaces cannot be submitted.
    /// </summary>
    private static bool IsEmpty(StudentRemark remark) =>
        string.IsNullOrWhiteSpace(remark.Conduct) &&
        string.IsNullOrWhiteSpace(remark.Interest) &&
        string.IsNullOrWhiteSpace(remark.Attitude) &&
        string.IsNullOrWhiteSpace(remark.TeachersRemarks) &&
        !remark.DaysPresent.HasValue;

    /// <summary>
    /// Applied to every text field that is saved; it returns null for null, empty or
    /// whitespace-only input and the trimmed text otherwise, so "  Good " becomes "Good".
    /// </summary>
    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}

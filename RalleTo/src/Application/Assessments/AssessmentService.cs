/*
 * Loads, saves and moves student assessment scores through a fixed approval cycle, scoped to one
 * school. The roster and score-saving paths first pass the request's academic year, class, term
 * and subject through ValidateContextAsync. Saving upserts one row per enrollment for the subject
 * and term, and scores are checked against the school's configured weights. The status actions
 * (submit, approve, unapprove, close, return) each load every requested row through
 * LoadForActionAsync and reject the whole batch if any row is in the wrong status. Only after
 * saving do they broadcast a school notification and write an activity entry.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assessments;

/// <summary>
/// Every query filters by the caller's schoolId, so ids from another school behave as not found.
/// Status moves Draft or Returned to Submitted, Submitted to Approved or Returned, Approved back to
/// Submitted or on to Closed.
/// </summary>
public class AssessmentService : IAssessmentService
{
    private readonly IApplicationDbContext _db;
    /// <summary>
    /// Used only by Submit, Approve and Return to record what happened and whom to notify.
    /// </summary>
    private readonly IActivityLogger _activityLogger;
    /// <summary>
    /// Called after the save in Submit, Approve, Unapprove and Return, but not in Close.
    /// </summary>
    private readonly INotificationBroadcaster _broadcaster;

    public AssessmentService(IApplicationDbContext db, IActivityLogger activityLogger, INotificationBroadcaster broadcaster)
    {
        _db = db;
        _activityLogger = activityLogger;
        _broadcaster = broadcaster;
    }

    /// <summary>
    /// Builds one page of a class's students with their score row for the subject and term, plus
    /// class-wide counts. Inactive terms pass validation here, so past terms stay viewable.
    /// </summary>
    public async Task<Result<AssessmentRosterResult>> GetRosterAsync(Guid schoolId, AssessmentRosterQuery query, CancellationToken cancellationToken = default)
    {
        var contextError = await ValidateContextAsync(schoolId, query, cancellationToken, requireActiveTerm: false);
        if (contextError is not null) return Result<AssessmentRosterResult>.Failure(contextError);

        // Out-of-range paging is clamped rather than rejected: Page 0 becomes 1, and PageSize 500
        // becomes 100.
        var page = Math.Max(1, query.Page);
        var pageSize = Math.Clamp(query.PageSize, 1, 100);

        var weights = await _db.AssessmentWeights.AsNoTracking().FirstOrDefaultAsync(w => w.SchoolId == schoolId, cancellationToken);

        // Counts every enrollment of the class and year regardless of enrollment status or the
        // search text.
        var totalStudents = await _db.Enrollments.CountAsync(
            e => e.SchoolId == schoolId && e.ClassRoomId == query.ClassRoomId && e.AcademicYearId == query.AcademicYearId, cancellationToken);
        // Counts scored rows (AssessedAt set) across the whole class, not just the current page,
        // so it can sit beside TotalStudents as a progress figure.
        var assessedCount = await _db.StudentAssessments.CountAsync(
            a => a.SubjectId == query.SubjectId && a.TermId == query.TermId && a.AssessedAt != null
                 && _db.Enrollments.Where(e => e.SchoolId == schoolId && e.ClassRoomId == query.ClassRoomId && e.AcademicYearId == query.AcademicYearId).Select(e => e.Id).Contains(a.EnrollmentId), cancellationToken);

        var enrolled = _db.Enrollments.Where(e => e.SchoolId == schoolId && e.ClassRoomId == query.ClassRoomId && e.AcademicYearId == query.AcademicYearId);
        if (!string.IsNullOrWhiteSpace(query.Search))
        {
            var pattern = SearchPattern.Contains(query.Search);
            // ILike is PostgreSQL's case-insensitive LIKE. The third argument makes backslash the
            // escape character in the pattern, matching against first name, last name or admission
            // number.
            enrolled = enrolled.Where(e => EF.Functions.ILike(e.Student.FirstName, pattern, "\\") || EF.Functions.ILike(e.Student.LastName, pattern, "\\") || EF.Functions.ILike(e.Student.AdmissionNumber, pattern, "\\"));
        }
        // Unlike totalStudents, this count honours the search filter, so it matches the pages
        // being served.
        var totalCount = await enrolled.CountAsync(cancellationToken);
        // Sorting by last then first name before Skip/Take keeps paging consistent. For example,
        // page 3 with size 25 skips 50 rows and takes the next 25.
        var pageRows = await enrolled.OrderBy(e => e.Student.LastName).ThenBy(e => e.Student.FirstName)
            .Skip((page - 1) * pageSize).Take(pageSize)
            .Select(e => new { e.Id, e.StudentId, e.Student.AdmissionNumber, e.Student.FirstName, e.Student.LastName, e.Student.ImageUrl })
            .ToListAsync(cancellationToken);

        var enrollmentIds = pageRows.Select(r => r.Id).ToList();
        // Fetches score rows only for the enrollments on this page, not the whole class.
        var assessments = await _db.StudentAssessments.AsNoTracking()
            .Where(a => a.SubjectId == query.SubjectId && a.TermId == query.TermId && enrollmentIds.Contains(a.EnrollmentId))
            .ToListAsync(cancellationToken);
        var byEnrollment = assessments.ToDictionary(a => a.EnrollmentId);

        var students = pageRows.Select(r =>
        {
            // Students with no score row keep assessment null, so their score fields come out null
            // and their Status reads "Draft".
            byEnrollment.TryGetValue(r.Id, out var assessment);
            return new RosterStudentDto
            {
                EnrollmentId = r.Id,
                StudentId = r.StudentId,
                AdmissionNumber = r.AdmissionNumber,
                FullName = $"{r.LastName}, {r.FirstName}",
                ImageUrl = r.ImageUrl,
                AssessmentId = assessment?.Id,
                ClassWork = assessment?.ClassWork,
                Exam = assessment?.Exam,
                TotalScore = assessment?.TotalScore,
                Status = (assessment?.Status ?? ApprovalStatus.Draft).ToString(),
                IsLocked = assessment?.Status is ApprovalStatus.Approved or ApprovalStatus.Closed,
                IsClosed = assessment?.Status == ApprovalStatus.Closed,
                AssessedAt = assessment?.AssessedAt,
                ReturnedReason = assessment?.ReturnedReason
            };
        }).ToList();

        return Result<AssessmentRosterResult>.Success(new AssessmentRosterResult
        {
            Students = new PagedResult<RosterStudentDto> { Items = students, Page = page, PageSize = pageSize, TotalCount = totalCount },
            AssessedCount = assessedCount,
            TotalStudents = totalStudents,
            ClassWorkMax = weights?.ClassScore ?? 0,
            ExamMax = weights?.ExamScore ?? 0
        });
    }

    // Batch upsert scores for one class's students: one row per student per subject per term.
    // Any invalid entry fails the whole batch before anything is written.
    public async Task<Result<int>> SaveScoresAsync(Guid schoolId, SaveScoresRequest request, CancellationToken cancellationToken = default)
    {
        var contextError = await ValidateContextAsync(schoolId, request, cancellationToken);
        if (contextError is not null) return Result<int>.Failure(contextError);

        // Weights are required here because they supply the upper limit for each score.
        // GetRosterAsync, by contrast, tolerates them being absent.
        var weight = await _db.AssessmentWeights.FirstOrDefaultAsync(w => w.SchoolId == schoolId, cancellationToken);
        if (weight is null) return Result<int>.Failure("Assessment weights are not configured for this school.");

        // Only Active enrollments in this class and year may receive scores, even though the
        // roster lists all enrollments.
        var validEnrollmentIds = (await _db.Enrollments
            .Where(e => e.SchoolId == schoolId && e.ClassRoomId == request.ClassRoomId && e.AcademicYearId == request.AcademicYearId && e.Status == EnrollmentStatus.Active)
            .Select(e => e.Id).ToListAsync(cancellationToken)).ToHashSet();

        var errors = new List<string>();
        foreach (var entry in request.Entries)
        {
            // An unknown or inactive enrollment adds one error and skips the score checks for that
            // entry.
            if (!validEnrollmentIds.Contains(entry.EnrollmentId))
            {
                errors.Add($"Enrollment {entry.EnrollmentId} is not an active student in this class.");
                continue;
            }

            // A null score means the field was left blank and is not checked. Only the upper limit
            // is tested: with ClassScore 30, an entry of 32.5 gives "Class-work score 32.5 exceeds
            // the maximum of 30."
            if (entry.ClassWork is not null && entry.ClassWork > weight.ClassScore)
                errors.Add($"Class-work score {entry.ClassWork:0.##} exceeds the maximum of {weight.ClassScore:0.##}.");
            if (entry.Exam is not null && entry.Exam > weight.ExamScore)
                errors.Add($"Exam score {entry.Exam:0.##} exceeds the maximum of {weight.ExamScore:0.##}.");
        }
        // Every collected message is returned together, and nothing has been changed yet.
        if (errors.Count > 0) return Result<int>.Failure(errors.ToArray());

        var entryEnrollmentIds = request.Entries.Select(e => e.EnrollmentId).ToList();
        // Loads the tracked rows for this subject and term, so the edits below are picked up by
        // SaveChangesAsync.
        var existing = await _db.StudentAssessments
            .Where(a => a.SubjectId == request.SubjectId && a.TermId == request.TermId && entryEnrollmentIds.Contains(a.EnrollmentId))
            .ToListAsync(cancellationToken);
        var existingByEnrollment = existing.ToDictionary(a => a.EnrollmentId);

        var now = DateTimeOffset.UtcNow;
        var saved = 0;
        foreach (var entry in request.Entries)
        {
            if (existingByEnrollment.TryGetValue(entry.EnrollmentId, out var assessment))
            {
                // Skip rather than fail the batch: approved or closed assessments are locked.
                if (assessment.Status is ApprovalStatus.Approved or ApprovalStatus.Closed)
                    continue;

                // The status is left as it was, so editing a Submitted or Returned row keeps that
                // status. The scores are assigned before Recompute so it works from the new
                // values.
                assessment.ClassWork = entry.ClassWork;
                assessment.Exam = entry.Exam;
                assessment.Recompute();
                // Each save stamps AssessedAt again, and the roster's assessed count relies on
                // this.
                assessment.AssessedAt = now;
                assessment.UpdatedAt = now;
            }
            else
            {
                // New rows always start as Draft, scoped to this school, subject and term.
                assessment = new StudentAssessment
                {
                    SchoolId = schoolId,
                    EnrollmentId = entry.EnrollmentId,
                    SubjectId = request.SubjectId,
                    TermId = request.TermId,
                    ClassWork = entry.ClassWork,
                    Exam = entry.Exam,
                    AssessedAt = now,
                    Status = ApprovalStatus.Draft
                };
                assessment.Recompute();
                _db.StudentAssessments.Add(assessment);
            }
            // Counts written rows only. With 5 entries where 1 is approved, the result is 4.
            saved++;
        }

        // All inserts and updates are sent in a single SaveChangesAsync call at the end.
        await _db.SaveChangesAsync(cancellationToken);
        return Result<int>.Success(saved);
    }

    /// <summary>
    /// Moves Draft or Returned rows to Submitted and records the actor as submitter. A later
    /// approve or return looks up that actor string as an email.
    /// </summary>
    public async Task<Result<int>> SubmitAsync(Guid schoolId, AssessmentActionRequest request, string? actor, CancellationToken cancellationToken = default)
    {
        var (assessments, error) = await LoadForActionAsync(schoolId, request.AssessmentIds, cancellationToken);
        if (error is not null) return Result<int>.Failure(error);

        // A single row in another status rejects the whole request, and no row changes.
        if (assessments!.Where(a => a.Status is not (ApprovalStatus.Draft or ApprovalStatus.Returned)).ToList().Count > 0)
            return Result<int>.Failure("Only draft or returned assessments can be submitted.");
        // Both scores must be present. A zero counts as present, but null does not.
        if (assessments!.Where(a => a.ClassWork is null || a.Exam is null).ToList().Count > 0)
            return Result<int>.Failure("Every assessment must have both a class-work and an exam score before it can be submitted.");

        var now = DateTimeOffset.UtcNow;
        foreach (var assessment in assessments!)
        {
            assessment.Status = ApprovalStatus.Submitted;
            assessment.SubmittedAt = now;
            assessment.SubmittedBy = actor;
            // Clearing the return reason means a resubmitted row no longer shows the earlier
            // correction note.
            assessment.ReturnedReason = null;
            assessment.UpdatedAt = now;
        }
        // The change is persisted before broadcasting, so notified clients read the new status.
        await _db.SaveChangesAsync(cancellationToken);
        await _broadcaster.NotifySchoolAsync(schoolId, cancellationToken);

        // The log message is built from the first assessment's subject and class only.
        var (subjectName, className) = await DescribeContextAsync(assessments!, cancellationToken);
        await _activityLogger.LogAsync(schoolId, actor, "assessment.submitted",
            $"submitted {assessments.Count} {subjectName} assessment score(s) for {className}", cancellationToken: cancellationToken);

        return Result<int>.Success(assessments.Count);
    }

    /// <summary>
    /// Approves Submitted rows, fixes the subject name onto each one, and notifies the submitter
    /// through the activity log.
    /// </summary>
    public async Task<Result<int>> ApproveAsync(Guid schoolId, AssessmentActionRequest request, string? actor, CancellationToken cancellationToken = default)
    {
        var (assessments, error) = await LoadForActionAsync(schoolId, request.AssessmentIds, cancellationToken);
        if (error is not null) return Result<int>.Failure(error);

        if (assessments!.Where(a => a.Status != ApprovalStatus.Submitted).ToList().Count > 0)
            return Result<int>.Failure("Only submitted assessments can be approved.");

        // The notification target comes from the first loaded row's SubmittedBy only.
        var submittedBy = assessments!.First().SubmittedBy;

        // Snapshot each subject's name onto the assessment as it's approved, unless one is
        // already recorded.
        var subjectIds = assessments.Select(a => a.SubjectId).Distinct().ToList();
        var subjectNames = await _db.Subjects.Where(s => s.SchoolId == schoolId && subjectIds.Contains(s.Id))
            .ToDictionaryAsync(s => s.Id, s => s.SubjectName, cancellationToken);
        // A subject missing from this school fails the request before any status changes.
        if (subjectNames.Count != subjectIds.Count)
            return Result<int>.Failure("One or more assessment subjects were not found.");

        var now = DateTimeOffset.UtcNow;
        foreach (var assessment in assessments)
        {
            // The indexer cannot miss here, because the count check above confirmed every subject
            // id was found.
            assessment.SubjectNameSnapshot ??= subjectNames[assessment.SubjectId];
            assessment.Status = ApprovalStatus.Approved;
            assessment.ApprovedAt = now;
            assessment.ApprovedBy = actor;
            assessment.UpdatedAt = now;
        }
        await _db.SaveChangesAsync(cancellationToken);
        await _broadcaster.NotifySchoolAsync(schoolId, cancellationToken);

        var (subjectName, className) = await DescribeContextAsync(assessments, cancellationToken);
        // Looked up after saving. If no user matches, the log entry is written without a user to
        // notify.
        var notifyUserId = await ResolveUserIdByEmailAsync(schoolId, submittedBy, cancellationToken);
        await _activityLogger.LogAsync(schoolId, actor, "assessment.approved",
            $"approved {assessments.Count} {subjectName} assessment score(s) for {className}", notifyUserId, cancellationToken);

        return Result<int>.Success(assessments.Count);
    }

    /// <summary>
    /// Sends Approved rows back to Submitted and clears the approval stamp. No activity entry is
    /// written.
    /// </summary>
    public async Task<Result<int>> UnapproveAsync(Guid schoolId, AssessmentActionRequest request, string? actor, CancellationToken cancellationToken = default)
    {
        var (assessments, error) = await LoadForActionAsync(schoolId, request.AssessmentIds, cancellationToken);
        if (error is not null) return Result<int>.Failure(error);

        if (assessments!.Where(a => a.Status != ApprovalStatus.Approved).ToList().Count > 0)
            return Result<int>.Failure("Only approved assessments can be unapproved.");

        var now = DateTimeOffset.UtcNow;
        foreach (var assessment in assessments!)
        {
            assessment.Status = ApprovalStatus.Submitted;
            assessment.ApprovedAt = null;
            assessment.ApprovedBy = null;
            assessment.UpdatedAt = now;
        }
        await _db.SaveChangesAsync(cancellationToken);
        await _broadcaster.NotifySchoolAsync(schoolId, cancellationToken);
        return Result<int>.Success(assessments.Count);
    }

    /// <summary>
    /// Locks Approved rows permanently as Closed, since no action here accepts a Closed row. It
    /// neither broadcasts nor logs.
    /// </summary>
    public async Task<Result<int>> CloseAsync(Guid schoolId, AssessmentActionRequest request, string? actor, CancellationToken cancellationToken = default)
    {
        var (assessments, error) = await LoadForActionAsync(schoolId, request.AssessmentIds, cancellationToken);
        if (error is not null) return Result<int>.Failure(error);

        if (assessments!.Where(a => a.Status != ApprovalStatus.Approved).ToList().Count > 0)
            return Result<int>.Failure("Only approved assessments can be closed.");

        var now = DateTimeOffset.UtcNow;
        foreach (var assessment in assessments!)
        {
            assessment.Status = ApprovalStatus.Closed;
            assessment.ClosedAt = now;
            assessment.ClosedBy = actor;
            assessment.UpdatedAt = now;
        }
        await _db.SaveChangesAsync(cancellationToken);
        return Result<int>.Success(assessments.Count);
    }

    /// <summary>
    /// Sends Submitted rows back to the teacher as Returned, with an optional reason, making them
    /// editable and resubmittable.
    /// </summary>
    public async Task<Result<int>> ReturnAsync(Guid schoolId, AssessmentActionRequest request, string? actor, CancellationToken cancellationToken = default)
    {
        var (assessments, error) = await LoadForActionAsync(schoolId, request.AssessmentIds, cancellationToken);
        if (error is not null) return Result<int>.Failure(error);

        if (assessments!.Where(a => a.Status != ApprovalStatus.Submitted).ToList().Count > 0)
            return Result<int>.Failure("Only submitted assessments can be returned. Approved assessments are locked and cannot be returned.");

        var submittedBy = assessments!.First().SubmittedBy;
        var now = DateTimeOffset.UtcNow;
        foreach (var assessment in assessments!)
        {
            assessment.Status = ApprovalStatus.Returned;
            // A blank or whitespace reason is stored as null, and any other reason is trimmed
            // first.
            assessment.ReturnedReason = string.IsNullOrWhiteSpace(request.Reason) ? null : request.Reason.Trim();
            // These are cleared even though only Submitted rows reach this loop.
            assessment.ApprovedAt = null;
            assessment.ApprovedBy = null;
            assessment.UpdatedAt = now;
        }
        await _db.SaveChangesAsync(cancellationToken);
        await _broadcaster.NotifySchoolAsync(schoolId, cancellationToken);

        var (subjectName, className) = await DescribeContextAsync(assessments!, cancellationToken);
        var notifyUserId = await ResolveUserIdByEmailAsync(schoolId, submittedBy, cancellationToken);
        await _activityLogger.LogAsync(schoolId, actor, "assessment.returned",
            $"returned {assessments.Count} {subjectName} assessment score(s) for {className} for correction", notifyUserId, cancellationToken);

        return Result<int>.Success(assessments.Count);
    }

    /// <summary>
    /// Resolves ids to tracked rows in this school. Duplicates are collapsed first: [A, A, B]
    /// becomes [A, B], and if only A is found, 1 ≠ 2 gives the not-found error.
    /// </summary>
    private async Task<(List<StudentAssessment>? Assessments, string? Error)> LoadForActionAsync(Guid schoolId, List<Guid> ids, CancellationToken cancellationToken)
    {
        var distinctIds = ids.Distinct().ToList();
        var assessments = await _db.StudentAssessments.Where(a => a.SchoolId == schoolId && distinctIds.Contains(a.Id)).ToListAsync(cancellationToken);
        if (assessments.Count != distinctIds.Count) return (null, "One or more assessments were not found.");
        return (assessments, null);
    }

    private async Task<(string SubjectName, string ClassName)> DescribeContextAsync(List<StudentAssessment> assessments, CancellationToken cancellationToken)
    {
        // The subject and class names come from this one row. When a lookup finds nothing, the
        // message uses the fallbacks "a" and "a class".
        var first = assessments.First();
        var subjectName = await _db.Subjects.Where(s => s.Id == first.SubjectId).Select(s => s.SubjectName).FirstOrDefaultAsync(cancellationToken) ?? "a";
        var className = await _db.Enrollments.Where(e => e.Id == first.EnrollmentId).Select(e => e.ClassRoom.ClassName).FirstOrDefaultAsync(cancellationToken) ?? "a class";
        return (subjectName, className);
    }

    /// <summary>
    /// Matches the stored actor string against SchoolUsers.Email within the school. A null or blank
    /// value, or no match, returns null.
    /// </summary>
    private async Task<Guid?> ResolveUserIdByEmailAsync(Guid schoolId, string? email, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(email)) return null;
        return await _db.SchoolUsers.Where(u => u.SchoolId == schoolId && u.Email == email).Select(u => (Guid?)u.Id).FirstOrDefaultAsync(cancellationToken);
    }

    // requireActiveTerm defaults to true for saving scores; GetRoster passes false so
    // past terms can still be viewed.
    private async Task<string?> ValidateContextAsync(Guid schoolId, AssessmentContext context, CancellationToken cancellationToken, bool requireActiveTerm = true)
    {
        // The checks run in this order, and the first failure's message is returned.
        if (!await _db.AcademicYears.AnyAsync(a => a.Id == context.AcademicYearId && a.SchoolId == schoolId, cancellationToken))
            return "Academic year not found.";
        if (!await _db.ClassRooms.AnyAsync(c => c.Id == context.ClassRoomId && c.SchoolId == schoolId, cancellationToken))
            return "Class not found.";

        // With requireActiveTerm true, an inactive term is filtered out and reported as "Term not
        // found or no longer active." With false, any term of the school matches.
        var termYearId = await _db.Terms
            .Where(t => t.Id == context.TermId && t.SchoolId == schoolId && (t.IsActive || !requireActiveTerm))
            .Select(t => (Guid?)t.AcademicYearId)
            .FirstOrDefaultAsync(cancellationToken);
        if (termYearId is null) return requireActiveTerm ? "Term not found or no longer active." : "Term not found.";
        // A term from another year is rejected. For example, a valid term picked alongside a
        // different year's id fails here.
        if (termYearId != context.AcademicYearId) return "The selected term doesn't belong to the selected academic year.";

        // The subject must be assigned to this class for this academic year before it can be
        // viewed or scored.
        if (!await _db.ClassSubjects.AnyAsync(cs => cs.SchoolId == schoolId && cs.ClassRoomId == context.ClassRoomId
            && cs.SubjectId == context.SubjectId && cs.AcademicYearId == context.AcademicYearId, cancellationToken))
            return "This subject is not assigned to the selected class for this academic year.";

        return null;
    }
}

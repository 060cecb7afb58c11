/*
 * Manages students' enrollments in a class for an academic year: creating one, listing them with
 * filters and paging, promoting, graduating or withdrawing them in bulk, and moving a student to
 * another class. Each write method checks the request against the school's records, changes
 * tracked entities, and saves them in one SaveChangesAsync call. Enrolling, promoting and changing
 * class also set the student's CurrentClassId to match, while graduating and withdrawing archive
 * the student instead. Promotion and class change call the bill service only after saving, and
 * promotion also calls the announcement service then.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Announcements;
using RalleTo.Application.Common;
using RalleTo.Application.StudentBills;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Enrollments;

/// <summary>
/// Each method that changes data first checks the student, class, academic year or enrollments
/// named in the request against schoolId, and returns a failure Result rather than throwing when
/// one isn't found.
/// </summary>
public class EnrollmentService : IEnrollmentService
{
    private readonly IApplicationDbContext _db;
    private readonly IAnnouncementService _announcements;
    private readonly IStudentBillService _studentBills;

    public EnrollmentService(IApplicationDbContext db, IAnnouncementService announcements, IStudentBillService studentBills)
    {
        _db = db;
        _announcements = announcements;
        _studentBills = studentBills;
    }

    public async Task<Result<EnrollmentDto>> EnrollAsync(Guid schoolId, EnrollStudentRequest request, CancellationToken cancellationToken = default)
    {
        // The student is loaded as a tracked entity so the CurrentClassId change below is saved in
        // the same SaveChangesAsync as the new enrollment.
        var student = await _db.Students.FirstOrDefaultAsync(s => s.Id == request.StudentId && s.SchoolId == schoolId, cancellationToken);
        if (student == null) return Result<EnrollmentDto>.Failure("Student not found.");

        var classRoomExists = await _db.ClassRooms.AnyAsync(c => c.Id == request.ClassRoomId && c.SchoolId == schoolId, cancellationToken);
        if (!classRoomExists) return Result<EnrollmentDto>.Failure("Class not found.");

        var academicYear = await _db.AcademicYears.FirstOrDefaultAsync(a => a.Id == request.AcademicYearId && a.SchoolId == schoolId, cancellationToken);
        if (academicYear == null) return Result<EnrollmentDto>.Failure("Academic year not found.");

        // The duplicate check is by student and year only; schoolId isn't needed here because the
        // student was already matched to this school above.
        var alreadyEnrolled = await _db.Enrollments.AnyAsync(e => e.StudentId == request.StudentId && e.AcademicYearId == request.AcademicYearId, cancellationToken);
        if (alreadyEnrolled) return Result<EnrollmentDto>.Failure("Student is already enrolled in this academic year.");

        var enrollment = new Enrollment
        {
            SchoolId = schoolId,
            StudentId = student.Id,
            ClassRoomId = request.ClassRoomId,
            AcademicYearId = request.AcademicYearId,
            EnrollmentDate = DateOnly.FromDateTime(DateTime.UtcNow),
            Status = EnrollmentStatus.Active
        };

        // Keeps the student's current class in step with the newest enrollment; without this the
        // student record would still point to the old class.
        student.CurrentClassId = request.ClassRoomId;
        student.UpdatedAt = DateTimeOffset.UtcNow;

        _db.Enrollments.Add(enrollment);
        await _db.SaveChangesAsync(cancellationToken);

        // Only existence was checked earlier, so the class name is fetched here for the DTO;
        // FirstAsync can't come back empty because the class was found above.
        var className = await _db.ClassRooms.Where(c => c.Id == request.ClassRoomId).Select(c => c.ClassName).FirstAsync(cancellationToken);

        // Id and CreatedAt are read after the save, so any values set while saving appear in the
        // result.
        return Result<EnrollmentDto>.Success(new EnrollmentDto
        {
            Id = enrollment.Id,
            StudentId = student.Id,
            StudentName = $"{student.FirstName} {student.LastName}",
            AdmissionNumber = student.AdmissionNumber,
            StudentImageUrl = student.ImageUrl,
            StudentGender = student.Gender,
            ClassRoomId = enrollment.ClassRoomId,
            ClassName = className,
            AcademicYearId = enrollment.AcademicYearId,
            AcademicYearName = academicYear.Name,
            EnrollmentDate = enrollment.EnrollmentDate,
            Status = enrollment.Status.ToString(),
            CreatedAt = enrollment.CreatedAt
        });
    }

    /// <summary>
    /// Returns one page of the school's enrollments, newest CreatedAt first, with the total count
    /// of all matches for the pager.
    /// </summary>
    public async Task<PagedResult<EnrollmentDto>> GetAllAsync(Guid schoolId, int page = 1, int pageSize = 20, StudentSearchCategory? searchCategory = null, string? searchTerm = null, Guid? academicYearId = null, Guid? classRoomId = null, EnrollmentStatus? status = null, CancellationToken cancellationToken = default)
    {
        // Bad paging input is corrected rather than rejected, e.g. page 0 becomes 1 and pageSize
        // 500 becomes 100.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var enrollments = _db.Enrollments.Where(e => e.SchoolId == schoolId);

        // Apply student search filter through the IDs of the matching students
        if (searchCategory.HasValue && !string.IsNullOrWhiteSpace(searchTerm))
        {
            // ILike is a case-insensitive LIKE, with the backslash given as its escape character.
            var pattern = SearchPattern.Contains(searchTerm);
            var studentQuery = _db.Students.Where(s => s.SchoolId == schoolId);

            // A category with no branch leaves the query matching every student of the school, so
            // the search term then filters nothing out.
            studentQuery = searchCategory.Value switch
            {
                StudentSearchCategory.FirstName => studentQuery.Where(s => EF.Functions.ILike(s.FirstName, pattern, "\\")),
                StudentSearchCategory.LastName => studentQuery.Where(s => EF.Functions.ILike(s.LastName, pattern, "\\")),
                StudentSearchCategory.AdmissionNumber => studentQuery.Where(s => EF.Functions.ILike(s.AdmissionNumber, pattern, "\\")),
                _ => studentQuery
            };

            // The matching IDs are loaded into memory and then used in a Contains filter on the
            // enrollments, so a broad term that matches many students makes a long ID list.
            var matchingStudentIds = await studentQuery.Select(s => s.Id).ToListAsync(cancellationToken);
            enrollments = enrollments.Where(e => matchingStudentIds.Contains(e.StudentId));
        }

        if (academicYearId.HasValue) enrollments = enrollments.Where(e => e.AcademicYearId == academicYearId.Value);
        if (classRoomId.HasValue) enrollments = enrollments.Where(e => e.ClassRoomId == classRoomId.Value);
        if (status.HasValue) enrollments = enrollments.Where(e => e.Status == status.Value);

        // The count is taken before Skip/Take so TotalCount covers all matches, not just this
        // page.
        var totalCount = await enrollments.CountAsync(cancellationToken);
        // With page 3 and pageSize 20 this skips 40 rows and takes the next 20; the projection
        // pulls names from Student, ClassRoom and AcademicYear in the same query without loading
        // whole entities.
        var items = await enrollments.OrderByDescending(e => e.CreatedAt)
            .Skip((page - 1) * pageSize).Take(pageSize)
            .Select(e => new
            {
                e.Id,
                e.StudentId,
                StudentName = e.Student.FirstName + " " + e.Student.LastName,
                e.Student.AdmissionNumber,
                StudentImageUrl = e.Student.ImageUrl,
                StudentGender = e.Student.Gender,
                e.ClassRoomId,
                ClassName = e.ClassRoom.ClassName,
                e.AcademicYearId,
                AcademicYearName = e.AcademicYear.Name,
                e.EnrollmentDate,
                e.Status,
                e.CreatedAt
            })
            .ToListAsync(cancellationToken);

        // Status is turned into its enum name here, after the query, so the string conversion runs
        // in memory.
        return new PagedResult<EnrollmentDto>
        {
            Items = items.Select(e => new EnrollmentDto
            {
                Id = e.Id,
                StudentId = e.StudentId,
                StudentName = e.StudentName,
                AdmissionNumber = e.AdmissionNumber,
                StudentImageUrl = e.StudentImageUrl,
                StudentGender = e.StudentGender,
                ClassRoomId = e.ClassRoomId,
                ClassName = e.ClassName,
                AcademicYearId = e.AcademicYearId,
                AcademicYearName = e.AcademicYearName,
                EnrollmentDate = e.EnrollmentDate,
                Status = e.Status.ToString(),
                CreatedAt = e.CreatedAt
            }).ToList(),
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }

    /// <summary>
    /// Checks run in order: target class, target year, selected enrollments, active status, same
    /// class, different target, pending work. Nothing is changed unless all pass.
    /// </summary>
    public async Task<Result> BulkPromoteAsync(Guid schoolId, BulkPromoteRequest request, CancellationToken cancellationToken = default)
    {
        var targetClassExists = await _db.ClassRooms.AnyAsync(c => c.Id == request.TargetClassRoomId && c.SchoolId == schoolId, cancellationToken);
        if (!targetClassExists) return Result.Failure("Target class not found.");

        // The source academic year (each enrollment's own) is whatever the students are currently in;
        // the target must be the school's current academic year.
        var targetYearIsCurrent = await _db.AcademicYears.AnyAsync(a => a.Id == request.TargetAcademicYearId && a.SchoolId == schoolId && a.IsCurrent, cancellationToken);
        if (!targetYearIsCurrent) return Result.Failure("Target academic year not found or is not the current academic year.");

        // Also loads ClassRoom so the result message can name the class students were in.
        var enrollments = await _db.Enrollments.Include(e => e.Student).Include(e => e.ClassRoom)
            .Where(e => request.EnrollmentIds.Contains(e.Id) && e.SchoolId == schoolId)
            .ToListAsync(cancellationToken);
        // IDs from other schools or unknown IDs are dropped by the query; only an empty result
        // fails.
        if (enrollments.Count == 0) return Result.Failure("No matching enrollments found.");

        // Only currently-active enrollments can be promoted; block the whole batch if any aren't,
        // so the count matches exactly what was selected.
        var notActive = enrollments.Where(e => e.Status != EnrollmentStatus.Active).ToList();
        if (notActive.Count > 0)
        {
            // Lists names alphabetically; with 7 names the message shows the first 5 and then ",
            // +2 more".
            var names = notActive
                .Select(e => $"{e.Student.FirstName} {e.Student.LastName}")
                .OrderBy(n => n)
                .ToList();
            var shown = string.Join(", ", names.Take(5));
            var extra = names.Count > 5 ? $", +{names.Count - 5} more" : "";
            var noun = notActive.Count == 1 ? "enrollment has" : "enrollments have";
            return Result.Failure($"{notActive.Count} selected {noun} already been promoted, withdrawn, or graduated: {shown}{extra}. Refresh the list and select only active enrollments.");
        }

        // All selected students must share the same current class; promotion moves them together to one target class.
        var distinctClassIds = enrollments.Select(e => e.ClassRoomId).Distinct().ToList();
        // The failure message lists the distinct class names, sorted.
        if (distinctClassIds.Count > 1)
        {
            var names = enrollments.Select(e => e.ClassRoom.ClassName).Distinct().OrderBy(n => n).ToList();
            return Result.Failure($"Selected students are in different classes ({string.Join(", ", names)}). Promote one class at a time.");
        }
        // Indexing [0] is safe here: the list has exactly one entry, since enrollments is
        // non-empty and more than one class was rejected above.
        if (distinctClassIds[0] == request.TargetClassRoomId)
            return Result.Failure("Target class must be different from the students' current class.");

        // Pending assessments/remarks otherwise become invisible to teachers (which scope to the class
        // headteacher/subject teachers actually saved them as) and so can't be approved anymore.
        var enrollmentIds = enrollments.Select(e => e.Id).ToList();
        // Counts, per enrollment, the assessments whose status value is neither 2 nor 4; any
        // enrollment with one or more such rows blocks the whole batch.
        var assessmentsPerEnrollment = await _db.StudentAssessments
            .Where(a => enrollmentIds.Contains(a.EnrollmentId) && (int)a.Status != 2 && (int)a.Status != 4)
            .GroupBy(a => a.EnrollmentId)
            .Select(g => new { EnrollmentId = g.Key, Count = g.Count() })
            .ToListAsync(cancellationToken);
        var remarksPerEnrollment = await _db.StudentRemarks
            .Where(r => enrollmentIds.Contains(r.EnrollmentId) && (int)r.Status != 2 && (int)r.Status != 4)
            .GroupBy(r => r.EnrollmentId)
            .Select(g => new { EnrollmentId = g.Key, Count = g.Count() })
            .ToListAsync(cancellationToken);
        // An enrollment with both pending assessments and pending remarks is counted once, because
        // Union and the HashSet remove the duplicate ID.
        var blockedIds = assessmentsPerEnrollment.Select(x => x.EnrollmentId).Union(remarksPerEnrollment.Select(x => x.EnrollmentId)).ToHashSet();
        if (blockedIds.Count > 0)
        {
            var names = enrollments.Where(e => blockedIds.Contains(e.Id))
                .Select(e => $"{e.Student.FirstName} {e.Student.LastName}")
                .OrderBy(n => n)
                .ToList();
            var shown = string.Join(", ", names.Take(5));
            var extra = names.Count > 5 ? $", +{names.Count - 5} more" : "";
            // The count is of students, not rows: one student with 3 pending remarks still counts
            // as 1.
            var noun = blockedIds.Count == 1 ? "student has" : "students have";
            return Result.Failure($"{blockedIds.Count} {noun} pending assessments or remarks from their current academic year: {shown}{extra}. Review or approve them before promoting.");
        }

        // One timestamp is shared by every row changed in this batch.
        var now = DateTimeOffset.UtcNow;
        var studentIds = enrollments.Select(e => e.StudentId).ToList();
        // Finds enrollments the students already have in the target year, so they are reused
        // instead of a second enrollment being created for the same student and year.
        var existing = await _db.Enrollments.Where(e => studentIds.Contains(e.StudentId) && e.AcademicYearId == request.TargetAcademicYearId)
            .ToDictionaryAsync(e => e.StudentId, cancellationToken);

        foreach (var enrollment in enrollments)
        {
            // The source enrollment is kept, marked Promoted, so the old year's record stays.
            enrollment.Status = EnrollmentStatus.Promoted;
            enrollment.UpdatedAt = now;

            // An existing target-year enrollment is reactivated and moved to the target class,
            // with a fresh enrollment date.
            if (existing.TryGetValue(enrollment.StudentId, out var target))
            {
                target.ClassRoomId = request.TargetClassRoomId;
                target.EnrollmentDate = DateOnly.FromDateTime(DateTime.UtcNow);
                target.Status = EnrollmentStatus.Active;
                target.UpdatedAt = now;
            }
            else
            {
                _db.Enrollments.Add(new Enrollment
                {
                    SchoolId = schoolId,
                    StudentId = enrollment.StudentId,
                    ClassRoomId = request.TargetClassRoomId,
                    AcademicYearId = request.TargetAcademicYearId,
                    EnrollmentDate = DateOnly.FromDateTime(DateTime.UtcNow),
                    Status = EnrollmentStatus.Active
                });
            }

            // Student was loaded through Include, so this change is tracked and saved with the
            // enrollments.
            enrollment.Student.CurrentClassId = request.TargetClassRoomId;
            enrollment.Student.UpdatedAt = now;
        }

        // All status changes, new enrollments and student updates are saved together here. If
        // billing or the announcement below throws, the promotion has already been stored.
        await _db.SaveChangesAsync(cancellationToken);

        // Bill the newly enrolled class now, and notify each guardian of the promotion.
        await _studentBills.GenerateBillsAsync(schoolId, "System (promotion)", cancellationToken);

        // Falls back to the text "a new class" if the name can't be read, so the announcement is
        // still sent.
        var className = await _db.ClassRooms.Where(c => c.Id == request.TargetClassRoomId).Select(c => c.ClassName).FirstOrDefaultAsync(cancellationToken) ?? "a new class";
        // Recipients are given as the promoted students' IDs, one per selected enrollment.
        await _announcements.CreateSystemAnnouncementAsync(schoolId, "Student Promoted", $"Your ward has been promoted to {className}.", enrollments.Select(e => e.StudentId).ToList(), false, cancellationToken);

        return Result.Success();
    }

    /// <summary>
    /// Marks each matched enrollment Graduated and archives its student with the same timestamp.
    /// Unlike promotion, the current status isn't checked first.
    /// </summary>
    public async Task<Result> BulkGraduateAsync(Guid schoolId, BulkGraduateRequest request, CancellationToken cancellationToken = default)
    {
        // An empty list is rejected before any query runs.
        if (request.EnrollmentIds.Count == 0)
            return Result.Failure("No enrollment IDs provided.");

        var enrollments = await _db.Enrollments.Include(e => e.Student)
            .Where(e => request.EnrollmentIds.Contains(e.Id) && e.SchoolId == schoolId)
            .ToListAsync(cancellationToken);

        // Succeeds if at least one ID matches; e.g. of 3 IDs with one from another school, 2 are
        // graduated and the result is success.
        if (enrollments.Count == 0)
            return Result.Failure("No matching enrollments found.");

        var now = DateTimeOffset.UtcNow;
        foreach (var e in enrollments)
        {
            e.Status = EnrollmentStatus.Graduated;
            e.UpdatedAt = now;

            // The student is archived together with the enrollment change, so the two are saved in
            // the same call.
            e.Student.IsArchived = true;
            e.Student.ArchivedAt = now;
            e.Student.Status = StudentStatus.Graduated;
            e.Student.UpdatedAt = now;
        }

        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Mirrors BulkGraduateAsync, except that enrollments and students are set to Withdrawn.
    /// </summary>
    public async Task<Result> BulkWithdrawAsync(Guid schoolId, BulkWithdrawRequest request, CancellationToken cancellationToken = default)
    {
        if (request.EnrollmentIds.Count == 0)
            return Result.Failure("No enrollment IDs provided.");

        var enrollments = await _db.Enrollments.Include(e => e.Student)
            .Where(e => request.EnrollmentIds.Contains(e.Id) && e.SchoolId == schoolId)
            .ToListAsync(cancellationToken);

        if (enrollments.Count == 0)
            return Result.Failure("No matching enrollments found.");

        var now = DateTimeOffset.UtcNow;
        foreach (var e in enrollments)
        {
            e.Status = EnrollmentStatus.Withdrawn;
            e.UpdatedAt = now;

            // Withdrawal archives the student just as graduation does, with ArchivedAt equal to
            // the enrollment's UpdatedAt.
            e.Student.IsArchived = true;
            e.Student.ArchivedAt = now;
            e.Student.Status = StudentStatus.Withdrawn;
            e.Student.UpdatedAt = now;
        }

        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Moves a student to another class within the school's current academic year, cancels
    /// outstanding bills that don't apply to the new class, and reports how many were cancelled.
    /// </summary>
    public async Task<Result<ChangeClassResultDto>> ChangeClassAsync(Guid schoolId, ChangeClassRequest request, string actor, CancellationToken cancellationToken = default)
    {
        var student = await _db.Students.FirstOrDefaultAsync(s => s.Id == request.StudentId && s.SchoolId == schoolId, cancellationToken);
        if (student == null) return Result<ChangeClassResultDto>.Failure("Student not found.");
        // Only Graduated is blocked here; any other student status may change class.
        if (student.Status is StudentStatus.Graduated) return Result<ChangeClassResultDto>.Failure("Graduated students can't change classes.");

        var newClassRoom = await _db.ClassRooms.FirstOrDefaultAsync(c => c.Id == request.NewClassRoomId && c.SchoolId == schoolId, cancellationToken);
        if (newClassRoom == null) return Result<ChangeClassResultDto>.Failure("Class not found.");
        // Compared with the student's CurrentClassId, not the enrollment's class, before the
        // enrollment is loaded.
        if (student.CurrentClassId == request.NewClassRoomId) return Result<ChangeClassResultDto>.Failure("Student is already in this class.");

        // Class change is always within the current academic year, not the student's own original enrollment year.
        var currentAcademicYear = await _db.AcademicYears.FirstOrDefaultAsync(a => a.SchoolId == schoolId && a.IsCurrent, cancellationToken);
        if (currentAcademicYear == null) return Result<ChangeClassResultDto>.Failure("No current academic year is set for this school.");

        // The student may have no enrollment in the current year; one is then created below
        // instead of failing.
        var enrollment = await _db.Enrollments.FirstOrDefaultAsync(e => e.StudentId == student.Id && e.AcademicYearId == currentAcademicYear.Id && e.SchoolId == schoolId, cancellationToken);

        // The enrollment's class is preferred for the old class; the student's CurrentClassId is
        // used only when there is no current-year enrollment.
        var oldClassRoomId = enrollment?.ClassRoomId ?? student.CurrentClassId;
        // Used only in the text of the cancellation reason; "their previous class" is used when no
        // class row is found.
        var oldClassName = await _db.ClassRooms.Where(c => c.Id == oldClassRoomId).Select(c => c.ClassName).FirstOrDefaultAsync(cancellationToken) ?? "their previous class";

        var now = DateTimeOffset.UtcNow;
        if (enrollment == null)
        {
            enrollment = new Enrollment
            {
                SchoolId = schoolId,
                StudentId = student.Id,
                ClassRoomId = request.NewClassRoomId,
                AcademicYearId = currentAcademicYear.Id,
                EnrollmentDate = DateOnly.FromDateTime(DateTime.UtcNow),
                Status = EnrollmentStatus.Active
            };
            _db.Enrollments.Add(enrollment);
        }
        else
        {
            enrollment.ClassRoomId = request.NewClassRoomId;
            enrollment.UpdatedAt = now;
        }

        student.CurrentClassId = request.NewClassRoomId;
        student.UpdatedAt = now;

        // Saved before the bills are handled, so the enrollment and its new class are stored
        // before bills are queried by enrollment.Id and regenerated.
        await _db.SaveChangesAsync(cancellationToken);

        // Anything still owing under a fee that doesn't cover the new class no longer applies, so cancel it
        // and generate the right amount for the new class. A bill that can't be cancelled just keeps its
        // old amount rather than failing the whole class change.
        var outstanding = (await _db.StudentBills
                .Include(b => b.FeeTemplate).ThenInclude(t => t.Classes)
                .Where(b => b.EnrollmentId == enrollment.Id && b.Status != BillStatus.Cancelled && b.AmountDue > 0)
                .ToListAsync(cancellationToken))
            .Where(b => !b.FeeTemplate.Classes.Any(c => c.ClassRoomId == request.NewClassRoomId))
            .ToList();

        // Counts only successful cancellations; with 3 outstanding bills and one failed cancel,
        // BillsCancelled is 2.
        var cancelledCount = 0;
        foreach (var bill in outstanding)
        {
            var cancelResult = await _studentBills.CancelAsync(schoolId, bill.Id, new CancelBillRequest { CancellationReason = $"Class changed from {oldClassName} to {newClassRoom.ClassName}; this fee no longer applies." }, actor, cancellationToken);
            if (cancelResult.Succeeded) cancelledCount++;
        }

        // Runs after the cancellations, so new bills are generated once the bills that no longer
        // apply are cancelled.
        await _studentBills.GenerateBillsAsync(schoolId, actor, cancellationToken);

        var dto = new EnrollmentDto
        {
            Id = enrollment.Id,
            StudentId = student.Id,
            StudentName = $"{student.FirstName} {student.LastName}",
            AdmissionNumber = student.AdmissionNumber,
            StudentImageUrl = student.ImageUrl,
            StudentGender = student.Gender,
            ClassRoomId = enrollment.ClassRoomId,
            ClassName = newClassRoom.ClassName,
            AcademicYearId = enrollment.AcademicYearId,
            AcademicYearName = currentAcademicYear.Name,
            EnrollmentDate = enrollment.EnrollmentDate,
            Status = enrollment.Status.ToString(),
            CreatedAt = enrollment.CreatedAt
        };

        // The DTO's ClassName comes from the class row loaded at the start, not from a fresh
        // query.
        return Result<ChangeClassResultDto>.Success(new ChangeClassResultDto { Enrollment = dto, BillsCancelled = cancelledCount });
    }
}

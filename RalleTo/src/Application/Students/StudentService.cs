/*
 * Manages a school's student records: creating, editing, suspending and bulk-deleting students,
 * plus paged lists and per-student billing, payment and assessment histories. Every query is
 * scoped to the given school, and read results go back as DTOs built by Map or by EF projections
 * rather than as tracked entities. Creation checks the plan's roll limit and the target class,
 * uploads any photo through the file proxy, assigns a unique admission number and, when a current
 * academic year exists, adds an active enrollment in the same save. Updates are logged through the
 * activity logger only after they have been saved.
 */
using System.Text.RegularExpressions;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Activity;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Domain.Constants;

namespace RalleTo.Application.Students;

/// <summary>
/// Application service behind IStudentService. It holds no state of its own besides the three
/// injected collaborators, so each call reads what it needs fresh from the database context.
/// </summary>
public class StudentService(IApplicationDbContext db, IFileProxyService files, IActivityLogger activityLogger) : IStudentService
{
    /// <summary>
    /// The injected dependencies are copied into readonly fields so that every method uses the same
    /// context instance, which lets pending changes from one call be committed together by a single
    /// SaveChangesAsync.
    /// </summary>
    private readonly IApplicationDbContext _db = db;
    private readonly IFileProxyService _files = files;
    private readonly IActivityLogger _activityLogger = activityLogger;

    /// <summary>
    /// Returns a failure Result rather than throwing for a missing school, a full roll, a missing
    /// class or a rejected photo. Nothing is written to the database until the final
    /// SaveChangesAsync, so an early return leaves no student behind.
    /// </summary>
    public async Task<Result<StudentDto>> CreateAsync(Guid schoolId, CreateStudentRequest request, CancellationToken cancellationToken = default)
    {
        // Refuse to add a student once the plan's student allowance is used up.
        // The roll is every non-archived student, active or suspended.
        var school = await _db.Schools.Include(s => s.PlanRef)
            .FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
        {
            return Result<StudentDto>.Failure("School not found.");
        }
        // Limits are taken from the school together with its plan reference, which is why PlanRef
        // was included in the query above.
        var limits = school.GetEffectiveLimits();
        var currentOnRoll = await StudentLimits.CountOnRollAsync(_db, schoolId, cancellationToken);
        // Example: with MaxActiveStudents 50, a roll of 50 is refused with no "over" text, while a
        // roll of 52 (possible after a plan downgrade) adds "You currently have 52, so you are 2
        // over."
        if (currentOnRoll >= limits.MaxActiveStudents)
        {
            var over = currentOnRoll > limits.MaxActiveStudents
                ? $" You currently have {currentOnRoll}, so you are {currentOnRoll - limits.MaxActiveStudents} over."
                : string.Empty;
            return Result<StudentDto>.Failure(
                $"Your plan allows up to {limits.MaxActiveStudents} students on the roll (suspended students count).{over} " +
                "Upgrade your plan to add more.");
        }

        // The class must belong to this same school, so a class id taken from another school reads
        // as not found.
        var classExists = await _db.ClassRooms.AnyAsync(c => c.Id == request.CurrentClassId && c.SchoolId == schoolId, cancellationToken);
        if (!classExists)
        {
            return Result<StudentDto>.Failure("Class not found.");
        }

        // Activate every new student in the school's current academic year. If there is no
        // current year, the student is still created but isn't enrolled anywhere until one
        // is marked current.
        var currentYear = await _db.AcademicYears.FirstOrDefaultAsync(
            a => a.SchoolId == schoolId && a.IsCurrent, cancellationToken);
        string? imageUrl = null;
        // The photo is uploaded before the student is built so that its returned URL can go
        // straight into ImageUrl; an upload error ends the call with the exception's message as
        // the failure text.
        if (request.Photo is not null)
        {
            try
            {
                imageUrl = await _files.UploadAsync(schoolId, request.Photo.OpenReadStream(), "student", request.Photo.FileName, request.Photo.ContentType, cancellationToken: cancellationToken);
            }
            catch (FileUploadException ex)
            {
                return Result<StudentDto>.Failure(ex.Message);
            }
        }

        // Required text fields are trimmed, while the optional ones either turn blank input into
        // null (OtherNames, Religion, PreviousSchool, BloodGroup) or only trim it, so
        // whitespace-only parent or note fields are stored as empty strings. DateOfBirth is
        // relabelled as UTC without shifting its clock value.
        var student = new Student
        {
            SchoolId = schoolId,
            AdmissionNumber = await GenerateAdmissionNumberAsync(schoolId, cancellationToken),
            FirstName = request.FirstName.Trim(),
            LastName = request.LastName.Trim(),
            OtherNames = string.IsNullOrWhiteSpace(request.OtherNames) ? null : request.OtherNames.Trim(),
            DateOfBirth = DateTime.SpecifyKind(request.DateOfBirth, DateTimeKind.Utc),
            ImageUrl = imageUrl,
            Gender = request.Gender.Trim(),
            Religion = string.IsNullOrWhiteSpace(request.Religion) ? null : request.Religion.Trim(),
            PreviousSchool = string.IsNullOrWhiteSpace(request.PreviousSchool) ? null : request.PreviousSchool.Trim(),
            BloodGroup = string.IsNullOrWhiteSpace(request.BloodGroup) ? null : request.BloodGroup.Trim(),
            MotherName = request.MotherName?.Trim(),
            MotherNumber = request.MotherNumber?.Trim(),
            FatherName = request.FatherName?.Trim(),
            FatherNumber = request.FatherNumber?.Trim(),
            Address = request.Address.Trim(),
            EmergencyName = request.EmergencyName.Trim(),
            EmergencyNumber = request.EmergencyNumber.Trim(),
            EmergencyRelationship = request.EmergencyRelationship.Trim(),
            EmergencyAddress = request.EmergencyAddress?.Trim(),
            WhatsAppNumber = NormalizeWhatsAppNumber(request.WhatsAppNumber),
            Notes = request.Notes?.Trim(),
            CurrentClassId = request.CurrentClassId
        };

        _db.Students.Add(student);

        // Status is not set in the initializer, so this branch depends on the Student type's
        // default status being Active. The enrollment uses the requested class, today's UTC date
        // and the current year found earlier.
        if (student.Status == StudentStatus.Active && currentYear is not null)
        {
            _db.Enrollments.Add(new Enrollment
            {
                SchoolId = schoolId,
                StudentId = student.Id,
                ClassRoomId = request.CurrentClassId,
                AcademicYearId = currentYear.Id,
                EnrollmentDate = DateOnly.FromDateTime(DateTime.UtcNow),
                Status = EnrollmentStatus.Active
            });
        }

        // One save writes the student and its enrollment together, so an enrollment is never
        // stored without its student.
        await _db.SaveChangesAsync(cancellationToken);

        return Result<StudentDto>.Success(Map(student));
    }

    /// <summary>
    /// Lists a school's non-archived students with optional class filter and single-field search.
    /// Page is forced to at least 1 and pageSize into 1..100, so page 0 with pageSize 500 becomes
    /// page 1 with 100 items.
    /// </summary>
    public async Task<PagedResult<StudentListItemDto>> GetAllAsync(Guid schoolId, int page = 1, int pageSize = 20, StudentSearchField? searchField = null, string? search = null, Guid? classId = null, CancellationToken cancellationToken = default)
    {
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = _db.Students
            .Where(s => s.SchoolId == schoolId && !s.IsArchived);

        // filter by class if provided
        if (classId.HasValue)
        {
            query = query.Where(s => s.CurrentClassId == classId.Value);
        }

        // Search applies only when both a field and non-blank text are given; an unknown field
        // value leaves the query unchanged. ILike matches case-insensitively and the "\\" argument
        // makes backslash the escape character for the pattern built by SearchPattern.Contains.
        if (searchField.HasValue && !string.IsNullOrWhiteSpace(search))
        {
            var pattern = SearchPattern.Contains(search);
            query = searchField.Value switch
            {
                StudentSearchField.FirstName => query.Where(s => EF.Functions.ILike(s.FirstName, pattern, "\\")),
                StudentSearchField.LastName => query.Where(s => EF.Functions.ILike(s.LastName, pattern, "\\")),
                StudentSearchField.AdmissionNumber => query.Where(s => EF.Functions.ILike(s.AdmissionNumber, pattern, "\\")),
                _ => query
            };
        }

        // The total is counted after all filters but before paging, so it reflects every matching
        // student, not just the current page.
        var totalCount = await query.CountAsync(cancellationToken);

        // Active students sort first, then the most recently changed, using CreatedAt when
        // UpdatedAt is null. Example: page 3 with pageSize 20 skips 40 rows and takes the next 20.
        // The approved-certificate count is a per-row subquery inside the same SQL projection.
        var items = await query
            .OrderBy(s => s.Status == StudentStatus.Active ? 0 : 1)
            .ThenByDescending(s => s.UpdatedAt ?? s.CreatedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(s => new StudentListItemDto
            {
                Id = s.Id,
                AdmissionNumber = s.AdmissionNumber,
                ImageUrl = s.ImageUrl,
                FirstName = s.FirstName,
                LastName = s.LastName,
                Gender = s.Gender,
                ClassName = s.CurrentClass.ClassName,
                Status = s.Status.ToString(),
                ArchivedAt = s.ArchivedAt,
                ApprovedCertCount = _db.Certificates.Count(c => c.StudentId == s.Id && c.Status == ApprovalStatus.Approved)
            })
            .ToListAsync(cancellationToken);

        return new PagedResult<StudentListItemDto>
        {
            Items = items,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }

    /// <summary>
    /// Same paging, clamping and search rules as GetAllAsync, but over archived students only and
    /// sorted by ArchivedAt, newest first; there is no class filter here.
    /// </summary>
    public async Task<PagedResult<StudentListItemDto>> GetArchivedAsync(Guid schoolId, int page = 1, int pageSize = 20, StudentSearchField? searchField = null, string? search = null, CancellationToken cancellationToken = default)
    {
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = _db.Students
            .Where(s => s.SchoolId == schoolId && s.IsArchived);

        // The archive is a time-boxed view: it only shows students who left within the plan's
        // record retention window (RecordRetentionYears). A zero, negative or very large value
        // leaves the archive unfiltered.
        var school = await _db.Schools.AsNoTracking()
            .Include(s => s.PlanRef)
            .FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        // A missing school yields 0 retention years, which leaves the archive unfiltered rather
        // than failing.
        var retentionYears = school?.GetEffectiveLimits().RecordRetentionYears ?? 0;
        if (retentionYears > 0 && retentionYears < 1000)
        {
            // Example: with 7 retention years, a call made now keeps only students archived within
            // the last 7 years. While this filter is on, archived students with a null ArchivedAt
            // are dropped too.
            var cutoff = DateTimeOffset.UtcNow.AddYears(-retentionYears);
            query = query.Where(s => s.ArchivedAt != null && s.ArchivedAt >= cutoff);
        }

        if (searchField.HasValue && !string.IsNullOrWhiteSpace(search))
        {
            var pattern = SearchPattern.Contains(search);
            query = searchField.Value switch
            {
                StudentSearchField.FirstName => query.Where(s => EF.Functions.ILike(s.FirstName, pattern, "\\")),
                StudentSearchField.LastName => query.Where(s => EF.Functions.ILike(s.LastName, pattern, "\\")),
                StudentSearchField.AdmissionNumber => query.Where(s => EF.Functions.ILike(s.AdmissionNumber, pattern, "\\")),
                _ => query
            };
        }

        var totalCount = await query.CountAsync(cancellationToken);

        var items = await query
            .OrderByDescending(s => s.ArchivedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(s => new StudentListItemDto
            {
                Id = s.Id,
                AdmissionNumber = s.AdmissionNumber,
                ImageUrl = s.ImageUrl,
                FirstName = s.FirstName,
                LastName = s.LastName,
                Gender = s.Gender,
                ClassName = s.CurrentClass.ClassName,
                Status = s.Status.ToString(),
                ArchivedAt = s.ArchivedAt,
                ApprovedCertCount = _db.Certificates.Count(c => c.StudentId == s.Id && c.Status == ApprovalStatus.Approved)
            })
            .ToListAsync(cancellationToken);

        return new PagedResult<StudentListItemDto>
        {
            Items = items,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }

    /// <summary>
    /// Reads without tracking since nothing is changed. The approved-certificate count is fetched
    /// by a second query and merged into the mapped record with a with-expression, because Map
    /// itself does not set it.
    /// </summary>
    public async Task<Result<StudentDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        var student = await _db.Students.AsNoTracking()
            .FirstOrDefaultAsync(s => s.Id == id && s.SchoolId == schoolId, cancellationToken);
        if (student is null)
        {
            return Result<StudentDto>.Failure("Student not found.");
        }

        var approvedCertCount = await _db.Certificates.CountAsync(c => c.StudentId == student.Id && c.Status == ApprovalStatus.Approved, cancellationToken);
        return Result<StudentDto>.Success(Map(student) with { ApprovedCertCount = approvedCertCount });
    }

    /// <summary>
    /// Overwrites every editable field from the request, so callers must send the full record;
    /// CurrentClassId, Status and archive fields are left untouched. The actor string is used only
    /// for the activity log entry.
    /// </summary>
    public async Task<Result<StudentDto>> UpdateAsync(Guid schoolId, Guid id, UpdateStudentRequest request, string actor, CancellationToken cancellationToken = default)
    {
        var student = await _db.Students.FirstOrDefaultAsync(s => s.Id == id && s.SchoolId == schoolId, cancellationToken);
        if (student is null)
        {
            return Result<StudentDto>.Failure("Student not found.");
        }
        // Graduated students are read-only; this check runs before any upload so a rejected edit
        // never stores a new photo.
        if (student.Status == StudentStatus.Graduated)
        {
            return Result<StudentDto>.Failure("Graduated students can't be edited.");
        }

        // A photo is replaced only when one is sent; with no photo the existing ImageUrl stays as
        // it is.
        if (request.Photo is not null)
        {
            try
            {
                student.ImageUrl = await _files.UploadAsync(schoolId, request.Photo.OpenReadStream(), "student", request.Photo.FileName, request.Photo.ContentType, cancellationToken: cancellationToken);
            }
            catch (FileUploadException ex)
            {
                return Result<StudentDto>.Failure(ex.Message);
            }
        }

        student.FirstName = request.FirstName.Trim();
        student.LastName = request.LastName.Trim();
        student.OtherNames = string.IsNullOrWhiteSpace(request.OtherNames) ? null : request.OtherNames.Trim();
        student.DateOfBirth = DateTime.SpecifyKind(request.DateOfBirth, DateTimeKind.Utc);
        student.Gender = request.Gender.Trim();
        student.Religion = string.IsNullOrWhiteSpace(request.Religion) ? null : request.Religion.Trim();
        student.PreviousSchool = string.IsNullOrWhiteSpace(request.PreviousSchool) ? null : request.PreviousSchool.Trim();
        student.BloodGroup = string.IsNullOrWhiteSpace(request.BloodGroup) ? null : request.BloodGroup.Trim();
        student.MotherName = request.MotherName?.Trim();
        student.MotherNumber = request.MotherNumber?.Trim();
        student.FatherName = request.FatherName?.Trim();
        student.FatherNumber = request.FatherNumber?.Trim();
        student.Address = request.Address.Trim();
        student.EmergencyName = request.EmergencyName.Trim();
        student.EmergencyNumber = request.EmergencyNumber.Trim();
        student.EmergencyRelationship = request.EmergencyRelationship.Trim();
        student.EmergencyAddress = request.EmergencyAddress?.Trim();
        student.WhatsAppNumber = NormalizeWhatsAppNumber(request.WhatsAppNumber);
        student.Notes = request.Notes?.Trim();
        // UpdatedAt is set by hand here, and it feeds the "most recently changed" ordering in
        // GetAllAsync.
        student.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);

        // Logging happens after the save, so a failed save never produces an activity entry. The
        // message uses the trimmed names just stored.
        await _activityLogger.LogAsync(schoolId, actor, "student.updated",
            $"updated {student.FirstName} {student.LastName}'s information",
            cancellationToken: cancellationToken);

        return Result<StudentDto>.Success(Map(student));
    }

    /// <summary>
    /// Checks run in order: missing student, then archived (already left), then already suspended.
    /// Only the status and UpdatedAt change, and no activity entry is written.
    /// </summary>
    public async Task<Result<StudentDto>> SuspendAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        var student = await _db.Students.FirstOrDefaultAsync(s => s.Id == id && s.SchoolId == schoolId, cancellationToken);
        if (student is null)
        {
            return Result<StudentDto>.Failure("Student not found.");
        }
        if (student.IsArchived)
        {
            return Result<StudentDto>.Failure("This student has already left the school and can't be suspended.");
        }
        if (student.Status == StudentStatus.Suspended)
        {
            return Result<StudentDto>.Failure("This student is already suspended.");
        }

        student.Status = StudentStatus.Suspended;
        student.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        return Result<StudentDto>.Success(Map(student));
    }

    /// <summary>
    /// Deletes the requested students that belong to this school and reports those it refused. Ids
    /// from another school or that don't exist are silently skipped: they appear in neither Deleted
    /// nor Failed. An empty id list gives zero deleted and no failures.
    /// </summary>
    public async Task<BulkDeleteResult> BulkDeleteAsync(Guid schoolId, List<Guid> ids, CancellationToken cancellationToken = default)
    {
        var students = await _db.Students
            .Where(s => ids.Contains(s.Id) && s.SchoolId == schoolId)
            .ToListAsync(cancellationToken);

        // The bill lookup is not filtered by school, but it is only compared against students
        // already loaded for this school, so bills elsewhere can't block or allow a delete here.
        var billedStudentIds = (await _db.StudentBills
            .Where(b => ids.Contains(b.StudentId))
            .Select(b => b.StudentId)
            .Distinct()
            .ToListAsync(cancellationToken))
            .ToHashSet();
        // Visitor-log entries (a pickup at the gate) and store orders also keep their student.
        var keptStudentIds = (await _db.VisitorLogEntries
            .Where(e => e.StudentId != null && ids.Contains(e.StudentId.Value))
            .Select(e => e.StudentId!.Value)
            .Union(_db.InventoryOrders.Where(o => ids.Contains(o.StudentId)).Select(o => o.StudentId))
            .ToListAsync(cancellationToken))
            .ToHashSet();

        var failed = new List<BulkDeleteFailure>();
        var toDelete = new List<Student>();

        // Billing is checked first, so a student with both bills and visitor-log or store records
        // is reported with the billing reason only.
        foreach (var student in students)
        {
            if (billedStudentIds.Contains(student.Id))
            {
                failed.Add(new BulkDeleteFailure { Id = student.Id, Reason = "Student has billing records and cannot be deleted." });
            }
            else if (keptStudentIds.Contains(student.Id))
            {
                failed.Add(new BulkDeleteFailure { Id = student.Id, Reason = "Student has visitor-log entries or store orders and cannot be deleted." });
            }
            else
            {
                toDelete.Add(student);
            }
        }

        // All allowed deletions are committed in one save, and the save is skipped when nothing
        // qualifies.
        if (toDelete.Count > 0)
        {
            _db.Students.RemoveRange(toDelete);
            await _db.SaveChangesAsync(cancellationToken);
        }

        return new BulkDeleteResult { Deleted = toDelete.Count, Failed = failed };
    }

    /// <summary>
    /// Generates a random admission number, retrying a bounded number of times against
    /// any number already used in this school.
    /// </summary>
    private async Task<string> GenerateAdmissionNumberAsync(Guid schoolId, CancellationToken cancellationToken)
    {
        // Candidates run from S0000 to S9999, giving 10,000 numbers per school. Up to ten random
        // draws are tried, each with its own existence query, before falling back to a full scan.
        const int maxAttempts = 10;

        for (var attempt = 0; attempt < maxAttempts; attempt++)
        {
            // Next(0, 10000) has an exclusive upper bound and D4 pads with zeros, so a draw of 42
            // yields "S0042".
            var candidate = $"S{Random.Shared.Next(0, 10000):D4}";

            var exists = await _db.Students.AnyAsync(
                s => s.SchoolId == schoolId && s.AdmissionNumber == candidate,
                cancellationToken);

            if (!exists)
            {
                return candidate;
            }
        }

        // Fallback: load every existing number for this school and pick one of the
        // remaining free values. Reachable only if random draws kept colliding.
        var usedNumbers = (await _db.Students
            .Where(s => s.SchoolId == schoolId)
            .Select(s => s.AdmissionNumber)
            .ToListAsync(cancellationToken))
            .ToHashSet();

        // Scans upward and returns the lowest free number, e.g. if S0000 and S0001 are taken the
        // result is "S0002".
        for (var n = 0; n <= 9999; n++)
        {
            var candidate = $"S{n:D4}";
            if (!usedNumbers.Contains(candidate))
            {
                return candidate;
            }
        }

        // Thrown, not returned as a Result, so CreateAsync lets it propagate to its caller.
        throw new InvalidOperationException($"This school has used all available admission numbers (S0000-S9999).");
    }

    /// <summary>
    /// Lists a student's bills, optionally narrowed by academic year (through the bill's
    /// enrollment) and term. Page is at least 1.
    /// </summary>
    public async Task<PagedResult<StudentBillingItemDto>> GetBillingHistoryAsync(Guid schoolId, Guid studentId, int page = 1, int pageSize = 5, Guid? academicYearId = null, Guid? termId = null, CancellationToken cancellationToken = default)
    {
        page = Math.Max(1, page);
        // Billing rows are dense, so pages are smaller and capped lower than other lists.
        pageSize = Math.Clamp(pageSize, 1, 50);

        var query = _db.StudentBills
            .Where(b => b.SchoolId == schoolId && b.StudentId == studentId);

        if (academicYearId.HasValue)
        {
            query = query.Where(b => b.Enrollment.AcademicYearId == academicYearId.Value);
        }

        if (termId.HasValue)
        {
            query = query.Where(b => b.TermId == termId.Value);
        }

        var totalCount = await query.CountAsync(cancellationToken);

        // Ordering is newest academic year first, then term order within the year, then fee
        // category name. Amounts are converted with Money.ToMajor inside the projection, and each
        // bill carries its own payment list.
        var items = await query
            .OrderByDescending(b => b.Enrollment.AcademicYear.StartYear)
            .ThenBy(b => b.Term.Order)
            .ThenBy(b => b.FeeCategoryName)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(b => new StudentBillingItemDto
            {
                Id = b.Id,
                BillNumber = b.BillNumber,
                FeeCategoryName = b.FeeCategoryName,
                AcademicYearName = b.Enrollment.AcademicYear.Name,
                TermName = b.Term.Name,
                OriginalAmount = Money.ToMajor(b.OriginalAmount),
                AmountPaid = Money.ToMajor(b.AmountPaid),
                AmountDue = Money.ToMajor(b.AmountDue),
                IsExcluded = b.IsExcluded,
                Status = b.Status.ToString(),
                Payments = b.Payments.Select(p => new StudentBillPaymentDto
                {
                    Id = p.Id,
                    AmountPaid = Money.ToMajor(p.AmountPaid),
                    PaymentDate = p.PaymentDate,
                    ReferenceNo = p.ReferenceNo,
                    Method = p.Method.ToString(),
                    Note = p.Note
                }).ToList()
            })
            .ToListAsync(cancellationToken);

        return new PagedResult<StudentBillingItemDto>
        {
            Items = items,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }

    /// <summary>
    /// Lists individual payments for a student; year and term filters reach the payment through its
    /// bill, since the payment is matched via StudentBill's enrollment and term.
    /// </summary>
    public async Task<PagedResult<StudentPaymentHistoryItemDto>> GetPaymentHistoryAsync(Guid schoolId, Guid studentId, int page = 1, int pageSize = 10, Guid? academicYearId = null, Guid? termId = null, CancellationToken cancellationToken = default)
    {
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = _db.FeePayments
            .Where(p => p.SchoolId == schoolId && p.StudentId == studentId);

        if (academicYearId.HasValue)
        {
            query = query.Where(p => p.StudentBill.Enrollment.AcademicYearId == academicYearId.Value);
        }

        if (termId.HasValue)
        {
            query = query.Where(p => p.StudentBill.TermId == termId.Value);
        }

        var totalCount = await query.CountAsync(cancellationToken);

        // Newest payment date first; CreatedAt breaks ties between payments made on the same date
        // so paging stays stable.
        var items = await query
            .OrderByDescending(p => p.PaymentDate)
            .ThenByDescending(p => p.CreatedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(p => new StudentPaymentHistoryItemDto
            {
                Id = p.Id,
                StudentBillId = p.StudentBillId,
                BillNumber = p.StudentBill.BillNumber,
                FeeCategoryName = p.StudentBill.FeeCategoryName,
                AcademicYearName = p.StudentBill.Enrollment.AcademicYear.Name,
                TermName = p.StudentBill.Term.Name,
                AmountPaid = Money.ToMajor(p.AmountPaid),
                PaymentDate = p.PaymentDate,
                ReferenceNo = p.ReferenceNo,
                Method = p.Method.ToString(),
                Note = p.Note
            })
            .ToListAsync(cancellationToken);

        return new PagedResult<StudentPaymentHistoryItemDto>
        {
            Items = items,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }

    /// <summary>
    /// Totals cover every matching bill regardless of status, so cancelled bills still add to the
    /// amount sums while also being counted separately. No bills gives zero counts and zero totals.
    /// </summary>
    public async Task<StudentBillingSummaryDto> GetBillingSummaryAsync(Guid schoolId, Guid studentId, Guid? academicYearId = null, Guid? termId = null, CancellationToken cancellationToken = default)
    {
        var query = _db.StudentBills
            .Where(b => b.SchoolId == schoolId && b.StudentId == studentId);

        if (academicYearId.HasValue)
        {
            query = query.Where(b => b.Enrollment.AcademicYearId == academicYearId.Value);
        }

        if (termId.HasValue)
        {
            query = query.Where(b => b.TermId == termId.Value);
        }

        // Only the five needed columns are loaded and then counted and summed in memory,
        // converting each sum with Money.ToMajor once rather than per bill.
        var totals = await query
            .Select(b => new
            {
                b.OriginalAmount,
                b.ExclusionAmount,
                b.AmountPaid,
                b.AmountDue,
                b.Status
            })
            .ToListAsync(cancellationToken);

        return new StudentBillingSummaryDto
        {
            BillCount = totals.Count,
            PendingBillCount = totals.Count(b => b.Status == BillStatus.Pending || b.Status == BillStatus.PartiallyPaid),
            PaidBillCount = totals.Count(b => b.Status == BillStatus.Paid),
            CancelledBillCount = totals.Count(b => b.Status == BillStatus.Cancelled),
            TotalOriginalAmount = Money.ToMajor(totals.Sum(b => b.OriginalAmount)),
            TotalExclusionAmount = Money.ToMajor(totals.Sum(b => b.ExclusionAmount)),
            TotalAmountPaid = Money.ToMajor(totals.Sum(b => b.AmountPaid)),
            TotalAmountDue = Money.ToMajor(totals.Sum(b => b.AmountDue))
        };
    }

    /// <summary>
    /// Pages a student's assessments with the same page and size clamping as other lists, ordered
    /// by newest year, then term order, then subject name.
    /// </summary>
    public async Task<PagedResult<StudentAssessmentHistoryItemDto>> GetAssessmentHistoryAsync(Guid schoolId, Guid studentId, int page = 1, int pageSize = 10, Guid? academicYearId = null, Guid? termId = null, CancellationToken cancellationToken = default)
    {
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        // Grade against the school's default grading system scales. Only approved and
        // published assessments are shown; a score that falls outside every band gets no grade.
        var gradingScales = await _db.GradingSystems
            .Where(g => g.SchoolId == schoolId && g.IsDefault)
            .SelectMany(g => g.Scales)
            .OrderBy(s => s.MinScore)
            .Select(s => new { s.Grade, s.MinScore, s.MaxScore, s.Remark })
            .ToListAsync(cancellationToken);

        // Matches through the enrollment's student rather than a student id on the assessment, and
        // keeps only Approved or Closed assessments.
        var query = _db.StudentAssessments
            .Where(a => a.SchoolId == schoolId && a.Enrollment.StudentId == studentId
                && (a.Status == ApprovalStatus.Approved || a.Status == ApprovalStatus.Closed));

        if (academicYearId.HasValue)
        {
            query = query.Where(a => a.Enrollment.AcademicYearId == academicYearId.Value);
        }

        if (termId.HasValue)
        {
            query = query.Where(a => a.TermId == termId.Value);
        }

        var totalCount = await query.CountAsync(cancellationToken);

        var items = await query
            .OrderByDescending(a => a.Enrollment.AcademicYear.StartYear)
            .ThenBy(a => a.Term.Order)
            .ThenBy(a => a.SubjectNameSnapshot ?? a.Subject.SubjectName)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(a => new
            {
                a.Id,
                a.Enrollment.AcademicYearId,
                a.Enrollment.AcademicYear.Name,
                a.TermId,
                TermName = a.Term.Name,
                TermOrder = a.Term.Order,
                a.SubjectId,
                SubjectName = a.SubjectNameSnapshot ?? a.Subject.SubjectName,
                a.ClassWork,
                a.Exam,
                a.TotalScore,
                a.Status
            })
            .ToListAsync(cancellationToken);

        // Grades are worked out in memory after paging, since the scale list is a local
        // collection. Bounds are inclusive and scales are sorted by MinScore, so the first band
        // holding the score wins; with bands 0-49 and 50-100, a score of 50 gets the second band.
        var paged = new PagedResult<StudentAssessmentHistoryItemDto>
        {
            Items = items.Select(a => new StudentAssessmentHistoryItemDto
            {
                Id = a.Id,
                AcademicYearId = a.AcademicYearId,
                AcademicYearName = a.Name,
                TermId = a.TermId,
                TermName = a.TermName,
                TermOrder = a.TermOrder,
                SubjectId = a.SubjectId,
                SubjectName = a.SubjectName,
                ClassScore = a.ClassWork,
                ExamScore = a.Exam,
                TotalScore = a.TotalScore,
                Grade = a.TotalScore is null ? null : gradingScales.FirstOrDefault(s => a.TotalScore >= s.MinScore && a.TotalScore <= s.MaxScore)?.Grade,
                GradeRemark = a.TotalScore is null ? null : gradingScales.FirstOrDefault(s => a.TotalScore >= s.MinScore && a.TotalScore <= s.MaxScore)?.Remark,
                Status = a.Status.ToString()
            }).ToList(),
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };

        return paged;
    }

    /// <summary>
    /// Keeps digits only, e.g. "+12 345-678" becomes "12345678". Null or blank input gives null,
    /// but input with no digits at all, such as "+", gives an empty string.
    /// </summary>
    private static string? NormalizeWhatsAppNumber(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : Regex.Replace(value, @"[^0-9]", "");

    /// <summary>
    /// Copies the entity into a StudentDto with Status as its enum name. ApprovedCertCount is left
    /// at its default, so callers needing it set it themselves, as GetByIdAsync does.
    /// </summary>
    private static StudentDto Map(Student s) => new()
    {
        Id = s.Id,
        AdmissionNumber = s.AdmissionNumber,
        FirstName = s.FirstName,
        LastName = s.LastName,
        OtherNames = s.OtherNames,
        DateOfBirth = s.DateOfBirth,
        ImageUrl = s.ImageUrl,
        Gender = s.Gender,
        Religion = s.Religion,
        PreviousSchool = s.PreviousSchool,
        BloodGroup = s.BloodGroup,
        MotherName = s.MotherName,
        MotherNumber = s.MotherNumber,
        FatherName = s.FatherName,
        FatherNumber = s.FatherNumber,
        Address = s.Address,
        EmergencyName = s.EmergencyName,
        EmergencyNumber = s.EmergencyNumber,
        EmergencyRelationship = s.EmergencyRelationship,
        EmergencyAddress = s.EmergencyAddress,
        WhatsAppNumber = s.WhatsAppNumber,
        Notes = s.Notes,
        CurrentClassId = s.CurrentClassId,
        Status = s.Status.ToString(),
        IsArchived = s.IsArchived,
        ArchivedAt = s.ArchivedAt,
        CreatedAt = s.CreatedAt,
        UpdatedAt = s.UpdatedAt
    };
}

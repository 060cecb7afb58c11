/*
 * Manages student fee bills: it generates them from active fee templates, lists and searches them,
 * shows one bill, applies exclusions, cancellations and amount changes, and reads the fee audit
 * trail. Generation runs in this order: backfill missing enrollments, load templates and all
 * lookup data in a few batch queries, build bills in memory with numbers unique within the run,
 * check those numbers against each school's stored bills, save bills and audit entries together,
 * then post one announcement per school. Each mutation reloads the tracked bill, recomputes the
 * paid total from payments, appends an audit entry and saves, retrying on concurrency conflicts.
 * Stored amounts are in the units returned by Money.ToMinor and are converted back with
 * Money.ToMajor for every DTO.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Announcements;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.StudentBills;

public class StudentBillService : IStudentBillService
{
    /// <summary>
    /// Database context shared by every method; entities loaded through it are tracked unless
    /// AsNoTracking is used, which the mutation retry loops rely on.
    /// </summary>
    private readonly IApplicationDbContext _db;
    /// <summary>
    /// Used only after generation has saved, to notify guardians of the affected students.
    /// </summary>
    private readonly IAnnouncementService _announcements;

    public StudentBillService(IApplicationDbContext db, IAnnouncementService announcements)
    {
        _db = db;
        _announcements = announcements;
    }

    /// <summary>
    /// Alphabet of 36 symbols for bill numbers; with 12 positions this gives 36^12 possible
    /// numbers.
    /// </summary>
    private const string BillNumberChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

    /// <summary>
    /// Total number of save attempts in each mutation loop, counting the first. The exception
    /// filter lets attempts 1 and 2 retry, so a third conflict is rethrown to the caller.
    /// </summary>
    private const int MaxConcurrencyRetries = 3;

    // Creates missing bills for enrolled students across every school (or just one, when the caller is a school-scoped
    // School Admin) covered by an active fee template that targets their class. Idempotent: a (template, term, enrollment)
    // triple that already has a bill is never regenerated.
    public async Task<int> GenerateBillsAsync(
        Guid? schoolId, string actor, CancellationToken cancellationToken = default)
    {
        // Runs and saves before templates are read, so students who were just backfilled are
        // picked up by the enrollment query below in the same run.
        await BackfillMissingEnrollmentsAsync(schoolId, cancellationToken);

        var templates = _db.FeeTemplates
            .Where(t => t.IsActive)
            .Include(t => t.FeeCategory)
            .Include(t => t.Classes)
            .AsQueryable();
        // A null schoolId leaves the query unfiltered, covering templates of every school.
        if (schoolId.HasValue)
            templates = templates.Where(t => t.SchoolId == schoolId.Value);

        // Loaded untracked because templates are only read here; the new bills copy the values
        // they need from them.
        var templateList = await templates.AsNoTracking().ToListAsync(cancellationToken);
        templateList.RemoveAll(t => t.Classes.Count == 0); // a template with no target classes is never in scope
        if (templateList.Count == 0)
            return 0;

        // ---- Batch-load everything the per-template/class/enrollment loop needs, instead of issuing ----
        // multiple queries per template. The `foreach` below works purely off these in-memory dictionaries/sets.
        var allClassIds = templateList.SelectMany(t => t.Classes.Select(c => c.ClassRoomId)).Distinct().ToList();
        // Class names are copied onto each bill as text. A class id with no row falls back to an
        // empty name further down.
        var classNames = await _db.ClassRooms.Where(c => allClassIds.Contains(c.Id))
            .ToDictionaryAsync(c => c.Id, c => c.ClassName, cancellationToken);

        var templateIds = templateList.Select(t => t.Id).ToList();
        // Projected to tuples in memory so the loop can test each (template, term, enrollment)
        // triple with one hash lookup and no further queries.
        var existingTriples = (await _db.StudentBills
                .Where(b => templateIds.Contains(b.FeeTemplateId))
                .Select(b => new { b.FeeTemplateId, b.TermId, b.EnrollmentId })
                .ToListAsync(cancellationToken))
            .Select(b => (b.FeeTemplateId, b.TermId, b.EnrollmentId))
            .ToHashSet();

        var academicYearIds = templateList.Select(t => t.AcademicYearId).Distinct().ToList();
        // Only Active enrollments are billed, and only in the academic years of the loaded
        // templates. Ids are projected so no enrollment entities are tracked.
        var enrollments = await _db.Enrollments
            .Where(e => allClassIds.Contains(e.ClassRoomId) && academicYearIds.Contains(e.AcademicYearId) && e.Status == EnrollmentStatus.Active)
            .Select(e => new { e.Id, e.StudentId, e.ClassRoomId, e.AcademicYearId })
            .ToListAsync(cancellationToken);
        // Keyed by (class, year) because a template bills a class only for the template's own
        // academic year.
        var enrollmentsByClassAndYear = enrollments
            .GroupBy(e => (e.ClassRoomId, e.AcademicYearId))
            .ToDictionary(g => g.Key, g => g.ToList());

        // Shared by generation and the later collision check so that no two bills created in this
        // run get the same number.
        var usedThisRun = new HashSet<string>();
        var newBills = new List<StudentBill>();

        foreach (var template in templateList)
        {
            foreach (var classId in template.Classes.Select(c => c.ClassRoomId).ToList())
            {
                // GetValueOrDefault gives null for a class with no active enrollments in that
                // year; the empty list turns that case into zero iterations.
                var classEnrollments = enrollmentsByClassAndYear.GetValueOrDefault((classId, template.AcademicYearId)) ?? new();
                foreach (var enrollment in classEnrollments)
                {
                    // Skips a triple that was stored before this run, which keeps repeated runs
                    // from creating duplicate bills.
                    if (existingTriples.Contains((template.Id, template.TermId, enrollment.Id)))
                        continue;

                    // AmountDue starts equal to OriginalAmount and AmountPaid at zero. For
                    // example, a template amount of 50000 gives a Pending bill owing 50000.
                    newBills.Add(new StudentBill
                    {
                        SchoolId = template.SchoolId,
                        EnrollmentId = enrollment.Id,
                        StudentId = enrollment.StudentId,
                        FeeTemplateId = template.Id,
                        TermId = template.TermId,
                        BillNumber = NextRunUniqueBillNumber(usedThisRun),
                        FeeCategoryName = template.FeeCategory.Name,
                        ClassName = classNames.GetValueOrDefault(enrollment.ClassRoomId, string.Empty),
                        OriginalAmount = template.Amount,
                        AmountDue = template.Amount,
                        AmountPaid = 0,
                        Status = BillStatus.Pending,
                    });
                }
            }
        }

        // Returning here, before any save, also means no announcements are sent when nothing was
        // created.
        if (newBills.Count == 0)
            return 0;

        // ---- Pre-check (once, over the whole batch) each school's existing BillNumbers for collisions ----
        // before insert. A collision at 12 chars of 36^12 randomness is virtually impossible, but this way no
        // collision on the unique index ever propagates up as a 500.
        await EnsureBillNumbersUniqueAsync(newBills, usedThisRun, cancellationToken);

        // Each bill gets a BillGenerated audit entry for its full original amount.
        foreach (var bill in newBills)
        {
            // The bill is added before its Id is copied into the audit entry, and both go into the
            // same pending unit of work.
            _db.StudentBills.Add(bill);
            _db.FeeAuditLogs.Add(new FeeAuditLog
            {
                SchoolId = bill.SchoolId,
                Action = FeeAuditAction.BillGenerated,
                StudentBillId = bill.Id,
                Actor = actor,
                Amount = bill.OriginalAmount,
                Note = $"Bill {bill.BillNumber} generated for {bill.FeeCategoryName}.",
            });
        }

        // One save commits every new bill and audit entry of the batch together.
        await _db.SaveChangesAsync(cancellationToken);

        // Called once per school in the batch, after the SaveChangesAsync above has committed.
        foreach (var schoolBills in newBills.GroupBy(b => b.SchoolId))
        {
            await _announcements.CreateSystemAnnouncementAsync(
                schoolBills.Key,
                "New Bill",
                "A new fee bill has been generated for your ward.",
                schoolBills.Select(b => b.StudentId).Distinct().ToList(),
                false,
                cancellationToken);
        }

        // Counts only bills created in this call; triples that already had bills are not included.
        return newBills.Count;
    }

    // For each active, unarchived student with no enrollment row in their school's current academic year, creates a
    // fresh Active enrollment from the student's own CurrentClassId. Scoped to a single school when `schoolId` is provided.
    private async Task BackfillMissingEnrollmentsAsync(Guid? schoolId, CancellationToken cancellationToken)
    {
        // Each school is assumed to have at most one current academic year, because the dictionary
        // built below is keyed by SchoolId and cannot hold two years for one school.
        var currentYears = _db.AcademicYears.Where(a => a.IsCurrent);
        if (schoolId.HasValue)
            currentYears = currentYears.Where(a => a.SchoolId == schoolId.Value);

        var currentYearBySchool = await currentYears
            .Select(a => new { a.SchoolId, a.Id })
            .ToDictionaryAsync(a => a.SchoolId, a => a.Id, cancellationToken);
        // If no school has a current year there is nothing to backfill against.
        if (currentYearBySchool.Count == 0) return;

        var schoolIds = currentYearBySchool.Keys.ToList();
        var activeStudents = await _db.Students
            .Where(s => schoolIds.Contains(s.SchoolId) && s.Status == StudentStatus.Active && !s.IsArchived)
            .Select(s => new { s.Id, s.SchoolId, s.CurrentClassId })
            .ToListAsync(cancellationToken);
        if (activeStudents.Count == 0) return;

        var studentIds = activeStudents.Select(s => s.Id).ToList();
        // Holds all (student, year) pairs of any status for these students. A student with, say, a
        // Withdrawn enrollment in the current year therefore counts as enrolled and gets no new
        // row.
        var enrolledStudentYearPairs = (await _db.Enrollments
                .Where(e => studentIds.Contains(e.StudentId))
                .Select(e => new { e.StudentId, e.AcademicYearId })
                .ToListAsync(cancellationToken))
            .Select(e => (e.StudentId, e.AcademicYearId))
            .ToHashSet();

        // currentYearBySchool always has the student's school, since students were queried only
        // for those school ids.
        var missing = activeStudents
            .Where(s => !enrolledStudentYearPairs.Contains((s.Id, currentYearBySchool[s.SchoolId])))
            .ToList();
        if (missing.Count == 0) return;

        // The enrollment date is the UTC calendar day of this run.
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        foreach (var s in missing)
        {
            _db.Enrollments.Add(new Enrollment
            {
                SchoolId = s.SchoolId,
                StudentId = s.Id,
                ClassRoomId = s.CurrentClassId,
                AcademicYearId = currentYearBySchool[s.SchoolId],
                EnrollmentDate = today,
                Status = EnrollmentStatus.Active,
            });
        }

        // Saved on its own, separate from the bill save in GenerateBillsAsync.
        await _db.SaveChangesAsync(cancellationToken);
    }

    public async Task<PagedResult<StudentBillListItemDto>> GetAllAsync(
        Guid schoolId, StudentBillQuery query, CancellationToken cancellationToken = default)
    {
        // Clamps paging input: Page 0 becomes 1 and PageSize 500 becomes 100. Page 3 of size 20
        // then skips 40 rows.
        var page = Math.Max(1, query.Page);
        var pageSize = Math.Clamp(query.PageSize, 1, 100);

        // Untracked because the list is only read and projected to DTOs.
        var bills = _db.StudentBills.AsNoTracking().Where(b => b.SchoolId == schoolId);

        if (query.TermId.HasValue)
            bills = bills.Where(b => b.TermId == query.TermId.Value);

        // Search needs both a field and non-blank text; if either is missing the results are not
        // narrowed.
        if (query.SearchField is { } searchField && !string.IsNullOrWhiteSpace(query.Search))
        {
            // ILike with backslash as the escape char.
            var pattern = SearchPattern.Contains(query.Search);
            bills = searchField switch
            {
                StudentSearchField.FirstName => bills.Where(b => EF.Functions.ILike(b.Student.FirstName, pattern, @"\")),
                StudentSearchField.LastName => bills.Where(b => EF.Functions.ILike(b.Student.LastName, pattern, @"\")),
                StudentSearchField.AdmissionNumber => bills.Where(b => EF.Functions.ILike(b.Student.AdmissionNumber, pattern, @"\")),
                StudentSearchField.BillNumber => bills.Where(b => EF.Functions.ILike(b.BillNumber, pattern, @"\")),
                _ => bills,
            };
        }

        // Filters through the template's current category, while FeeCategoryName on the bill is a
        // copy made when the bill was generated.
        if (query.FeeCategoryId.HasValue)
            bills = bills.Where(b => b.FeeTemplate.FeeCategoryId == query.FeeCategoryId.Value);

        // Case-insensitive parse, so "pending" matches Pending. A status that does not parse is
        // ignored and leaves the list unfiltered.
        if (!string.IsNullOrWhiteSpace(query.Status) && Enum.TryParse<BillStatus>(query.Status, true, out var status))
            bills = bills.Where(b => b.Status == status);

        // Counted over the filtered query before paging, so TotalCount covers all matches rather
        // than just this page.
        var totalCount = await bills.CountAsync(cancellationToken);
        // Sorted newest first, and projected in the database so only DTO columns are read.
        var items = await bills
            .OrderByDescending(b => b.CreatedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(b => new StudentBillListItemDto
            {
                Id = b.Id,
                BillNumber = b.BillNumber,
                StudentId = b.StudentId,
                StudentName = (b.Student.FirstName + " " + b.Student.LastName).Trim(),
                AdmissionNumber = b.Student.AdmissionNumber,
                ImageUrl = b.Student.ImageUrl,
                FeeCategoryName = b.FeeCategoryName,
                ClassName = b.ClassName,
                TermName = b.Term.Name,
                OriginalAmount = Money.ToMajor(b.OriginalAmount),
                ExclusionAmount = Money.ToMajor(b.ExclusionAmount),
                AmountPaid = Money.ToMajor(b.AmountPaid),
                AmountDue = Money.ToMajor(b.AmountDue),
                IsExcluded = b.IsExcluded,
                Status = b.Status.ToString(),
                CreatedAt = b.CreatedAt,
            })
            .ToListAsync(cancellationToken);

        return new PagedResult<StudentBillListItemDto>
        {
            Items = items, Page = page, PageSize = pageSize, TotalCount = totalCount,
        };
    }

    /// <summary>
    /// Shares LoadAsync with the mutations, so the bill must belong to the given school or it is
    /// reported as not found.
    /// </summary>
    public async Task<Result<StudentBillDto>> GetByIdAsync(
        Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        var bill = await LoadAsync(schoolId, id, cancellationToken);
        return bill is null
            ? Result<StudentBillDto>.Failure("Bill not found.")
            : Result<StudentBillDto>.Success(Map(bill));
    }

    public async Task<Result<StudentBillDto>> ExcludeAsync(
        Guid schoolId, Guid id, ExcludeBillRequest request, string actor,
        CancellationToken cancellationToken = default)
    {
        // Has no exit condition of its own: every pass either returns a result or a conflict is
        // rethrown after MaxConcurrencyRetries attempts.
        for (int attempt = 1; ; attempt++)
        {
            // Reloaded on every attempt so that checks and changes use the values current in the
            // database after a conflict.
            var bill = await LoadAsync(schoolId, id, cancellationToken);
            if (bill is null) return Result<StudentBillDto>.Failure("Bill not found.");
            if (bill.Status == BillStatus.Cancelled) return Result<StudentBillDto>.Failure("Cannot exclude a cancelled bill.");

            var exclusionMinor = Money.ToMinor(request.ExclusionAmount);
            // The exclusion is compared with the original amount, not the balance. For example,
            // with OriginalAmount 50000, an exclusion of 60000 fails and one of 50000 is accepted.
            if (exclusionMinor > bill.OriginalAmount)
                return Result<StudentBillDto>.Failure("Exclusion cannot exceed the bill's original amount.");

            bill.IsExcluded = true;
            bill.ExclusionAmount = exclusionMinor;
            bill.ExclusionReason = request.ExclusionReason.Trim();
            bill.ExcludedAt = DateTimeOffset.UtcNow;
            bill.UpdatedAt = DateTimeOffset.UtcNow;
            // The paid total is recomputed from the payment rows instead of taken from the stored
            // value, before RecalculateBalance derives the new balance.
            bill.AmountPaid = await GetPaidSoFarAsync(bill.Id, cancellationToken);
            bill.RecalculateBalance();

            _db.FeeAuditLogs.Add(new FeeAuditLog
            {
                SchoolId = schoolId,
                Action = FeeAuditAction.BillExcluded,
                StudentBillId = bill.Id,
                Actor = actor,
                Amount = exclusionMinor,
                Note = bill.ExclusionReason,
            });

            try
            {
                await _db.SaveChangesAsync(cancellationToken);
                return Result<StudentBillDto>.Success(Map(bill));
            }
            catch (DbUpdateConcurrencyException) when (attempt < MaxConcurrencyRetries)
            {
                // Clears the tracked bill and the pending audit entry, so the retry does not save
                // a second audit entry or apply changes on top of stale values.
                _db.ChangeTracker.Clear();
            }
        }
    }

    public async Task<Result<StudentBillDto>> CancelAsync(
        Guid schoolId, Guid id, CancelBillRequest request, string actor,
        CancellationToken cancellationToken = default)
    {
        for (int attempt = 1; ; attempt++)
        {
            var bill = await LoadAsync(schoolId, id, cancellationToken);
            if (bill is null) return Result<StudentBillDto>.Failure("Bill not found.");
            // Cancelling twice is rejected, so a cancelled bill gets only one BillCancelled audit
            // entry.
            if (bill.Status == BillStatus.Cancelled) return Result<StudentBillDto>.Failure("Bill is already cancelled.");

            bill.Status = BillStatus.Cancelled;
            bill.CancellationReason = request.CancellationReason.Trim();
            bill.CancelledAt = DateTimeOffset.UtcNow;
            bill.AmountPaid = await GetPaidSoFarAsync(bill.Id, cancellationToken);
            // The balance is set to zero directly rather than through RecalculateBalance, while
            // AmountPaid still keeps the money already paid.
            bill.AmountDue = 0;
            bill.UpdatedAt = DateTimeOffset.UtcNow;

            // The audit amount records the original bill amount, not the outstanding balance at
            // the time of cancelling.
            _db.FeeAuditLogs.Add(new FeeAuditLog
            {
                SchoolId = schoolId,
                Action = FeeAuditAction.BillCancelled,
                StudentBillId = bill.Id,
                Actor = actor,
                Amount = bill.OriginalAmount,
                Note = bill.CancellationReason,
            });

            try
            {
                await _db.SaveChangesAsync(cancellationToken);
                return Result<StudentBillDto>.Success(Map(bill));
            }
            catch (DbUpdateConcurrencyException) when (attempt < MaxConcurrencyRetries)
            {
                _db.ChangeTracker.Clear();
            }
        }
    }

    public async Task<Result<StudentBillDto>> UpdateAmountAsync(
        Guid schoolId, Guid id, UpdateBillAmountRequest request, string actor,
        CancellationToken cancellationToken = default)
    {
        for (int attempt = 1; ; attempt++)
        {
            var bill = await LoadAsync(schoolId, id, cancellationToken);
            if (bill is null) return Result<StudentBillDto>.Failure("Bill not found.");
            if (bill.Status == BillStatus.Cancelled)
                return Result<StudentBillDto>.Failure("Cannot update the amount of a cancelled bill.");

            // Read before validation because the new amount may not fall below what has already
            // been paid.
            var paidSoFar = await GetPaidSoFarAsync(bill.Id, cancellationToken);
            var newAmount = Money.ToMinor(request.NewAmount);
            // For example, with 30000 paid a new amount of 25000 is rejected, and the message
            // shows the paid total in major units with two decimals.
            if (newAmount < paidSoFar)
                return Result<StudentBillDto>.Failure(
                    $"New amount cannot be less than the amount already paid ({Money.ToMajor(paidSoFar):0.00}).");

            var oldAmount = bill.OriginalAmount;
            bill.OriginalAmount = newAmount;
            bill.AmountPaid = paidSoFar;
            bill.UpdatedAt = DateTimeOffset.UtcNow;
            bill.RecalculateBalance();
            // Keeps both the old and the new original amount so the audit trail shows the change.
            _db.FeeAuditLogs.Add(new FeeAuditLog
            {
                SchoolId = schoolId,
                Action = FeeAuditAction.AmountUpdated,
                StudentBillId = bill.Id,
                Actor = actor,
                OldAmount = oldAmount,
                Amount = newAmount,
                Note = request.Reason.Trim(),
            });

            try
            {
                await _db.SaveChangesAsync(cancellationToken);
                return Result<StudentBillDto>.Success(Map(bill));
            }
            catch (DbUpdateConcurrencyException) when (attempt < MaxConcurrencyRetries)
            {
                _db.ChangeTracker.Clear();
            }
        }
    }

    public async Task<Result<IReadOnlyList<FeeAuditLogDto>>> GetAuditAsync(
        Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        // Confirms the bill belongs to the school before any logs are read, and fetches only its
        // number for the DTOs.
        var bill = await _db.StudentBills
            .Where(b => b.Id == id && b.SchoolId == schoolId)
            .Select(b => new { b.BillNumber })
            .FirstOrDefaultAsync(cancellationToken);
        if (bill is null) return Result<IReadOnlyList<FeeAuditLogDto>>.Failure("Bill not found.");

        // Oldest first, so the entries read as a timeline of the bill.
        var logs = await _db.FeeAuditLogs.AsNoTracking()
            .Where(a => a.SchoolId == schoolId && a.StudentBillId == id)
            .OrderBy(a => a.CreatedAt)
            .ToListAsync(cancellationToken);
        // Resolves actor names for all entries with one query instead of one per entry.
        var actorNames = await ResolveActorNamesAsync(schoolId, logs.Select(a => a.Actor), cancellationToken);

        return Result<IReadOnlyList<FeeAuditLogDto>>.Success(
            logs.Select(a => MapAuditLog(a, bill.BillNumber, actorNames)).ToList());
    }

    public async Task<Result<FeeAuditLogDto>> GetAuditByIdAsync(
        Guid schoolId, Guid auditId, CancellationToken cancellationToken = default)
    {
        // The bill is included only for its number. An entry with no linked bill is mapped with a
        // null BillNumber.
        var log = await _db.FeeAuditLogs.AsNoTracking()
            .Include(a => a.StudentBill)
            .Where(a => a.Id == auditId && a.SchoolId == schoolId)
            .FirstOrDefaultAsync(cancellationToken);
        if (log is null) return Result<FeeAuditLogDto>.Failure("Audit entry not found.");

        var actorNames = await ResolveActorNamesAsync(schoolId, new[] { log.Actor }, cancellationToken);
        return Result<FeeAuditLogDto>.Success(MapAuditLog(log, log.StudentBill?.BillNumber, actorNames));
    }

    // School-scoped audit log, optionally narrowed to a single bill and/or a student/bill-number search.
    public async Task<PagedResult<FeeAuditLogDto>> GetGeneralAuditAsync(
        Guid schoolId, GeneralAuditQuery query, CancellationToken cancellationToken = default)
    {
        var page = Math.Max(1, query.Page);
        var pageSize = Math.Clamp(query.PageSize, 1, 100);

        var logs = _db.FeeAuditLogs.AsNoTracking().Where(a => a.SchoolId == schoolId);
        if (query.StudentBillId.HasValue)
            logs = logs.Where(a => a.StudentBillId == query.StudentBillId.Value);

        // Every search branch requires a linked bill, so audit entries without a bill drop out
        // whenever a search is applied.
        if (query.SearchField is { } searchField && !string.IsNullOrWhiteSpace(query.Search))
        {
            var pattern = SearchPattern.Contains(query.Search);
            logs = searchField switch
            {
                StudentSearchField.FirstName => logs.Where(a => a.StudentBill != null && EF.Functions.ILike(a.StudentBill.Student.FirstName, pattern, @"\")),
                StudentSearchField.LastName => logs.Where(a => a.StudentBill != null && EF.Functions.ILike(a.StudentBill.Student.LastName, pattern, @"\")),
                StudentSearchField.AdmissionNumber => logs.Where(a => a.StudentBill != null && EF.Functions.ILike(a.StudentBill.Student.AdmissionNumber, pattern, @"\")),
                StudentSearchField.BillNumber => logs.Where(a => a.StudentBill != null && EF.Functions.ILike(a.StudentBill.BillNumber, pattern, @"\")),
                _ => logs,
            };
        }

        // Counted before paging so TotalCount spans every matching entry.
        var totalCount = await logs.CountAsync(cancellationToken);
        var pageOfLogs = await logs
            .OrderByDescending(a => a.CreatedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(a => new { Log = a, BillNumber = a.StudentBill != null ? a.StudentBill.BillNumber : null })
            .ToListAsync(cancellationToken);

        var actorNames = await ResolveActorNamesAsync(
            schoolId, pageOfLogs.Select(a => a.Log.Actor), cancellationToken);

        return new PagedResult<FeeAuditLogDto>
        {
            Items = pageOfLogs.Select(a => MapAuditLog(a.Log, a.BillNumber, actorNames)).ToList(),
            Page = page, PageSize = pageSize, TotalCount = totalCount,
        };
    }

    // Batch-resolves Actor strings (a SchoolUser's email) to the friendlier `SchoolUser.Name`.
    // "System" (auto-generated bills) is left as-is.
    private async Task<Dictionary<string, string>> ResolveActorNamesAsync(
        Guid schoolId, IEnumerable<string> actors, CancellationToken cancellationToken)
    {
        // Duplicates are removed before the IN query, and the "System" actor is excluded because
        // it has no user row.
        var distinctActors = actors.Distinct().Where(a => a != "System").ToList();
        // Returns an empty map when all actors are System, which skips the database call.
        if (distinctActors.Count == 0) return new Dictionary<string, string>();

        // Matches email only within the given school, so a user with the same email in another
        // school is not used.
        return await _db.SchoolUsers.AsNoTracking()
            .Where(u => u.SchoolId == schoolId && distinctActors.Contains(u.Email))
            .ToDictionaryAsync(u => u.Email, u => u.Name, cancellationToken);
    }

    /// <summary>
    /// Shared by all three audit reads so actor and amount formatting stay the same.
    /// </summary>
    private static FeeAuditLogDto MapAuditLog(FeeAuditLog a, string? billNumber, Dictionary<string, string> actorNames) => new()
    {
        Id = a.Id,
        Action = a.Action.ToString(),
        StudentBillId = a.StudentBillId,
        BillNumber = billNumber,
        Actor = a.Actor,
        ActorName = a.Actor == "System" ? "System" : actorNames.GetValueOrDefault(a.Actor, a.Actor),
        Amount = Money.ToMajor(a.Amount),
        OldAmount = Money.ToMajor(a.OldAmount),
        Note = a.Note,
        CreatedAt = a.CreatedAt,
    };

    // ---------------------------------------------------------------- helpers

    private async Task<long> GetPaidSoFarAsync(Guid billId, CancellationToken cancellationToken) =>
        await _db.FeePayments.Where(p => p.StudentBillId == billId).SumAsync(p => p.AmountPaid, cancellationToken);

    /// <summary>
    /// Tracked query (no AsNoTracking) so the mutation methods can change the bill and save it.
    /// Student and Term are included for Map.
    /// </summary>
    private async Task<StudentBill?> LoadAsync(Guid schoolId, Guid id, CancellationToken cancellationToken) =>
        await _db.StudentBills.Include(b => b.Student).Include(b => b.Term)
            .FirstOrDefaultAsync(b => b.Id == id && b.SchoolId == schoolId, cancellationToken);

    // Dedups against the numbers already handed out in this run, since the new bills are not in the
    // database until SaveChangesAsync.
    private static string NextRunUniqueBillNumber(HashSet<string> usedThisRun)
    {
        string candidate;
        // HashSet.Add returns false for a number already used in this run, which makes the loop
        // draw again.
        do { candidate = NewBillNumber(); } while (!usedThisRun.Add(candidate));
        return candidate;
    }

    // Checks each school's existing BillNumbers in one query per school instead of one query per bill, and
    // redraws any number that collides.
    private async Task EnsureBillNumbersUniqueAsync(List<StudentBill> newBills, HashSet<string> usedThisRun, CancellationToken cancellationToken)
    {
        // Bill numbers are checked within each school, matching the SchoolId filter in the query
        // below.
        foreach (var group in newBills.GroupBy(b => b.SchoolId))
        {
            var candidates = group.Select(b => b.BillNumber).ToList();
            var existing = (await _db.StudentBills
                    .Where(b => b.SchoolId == group.Key && candidates.Contains(b.BillNumber))
                    .Select(b => b.BillNumber)
                    .ToListAsync(cancellationToken))
                .ToHashSet();
            // The usual case: no collisions, so this school's bills keep their numbers.
            if (existing.Count == 0) continue;

            // A redrawn number is checked against this school's loaded set and the run set, and is
            // not queried from the database again.
            foreach (var bill in group)
                while (existing.Contains(bill.BillNumber))
                    bill.BillNumber = NextRunUniqueBillNumber(usedThisRun);
        }
    }

    /// <summary>
    /// Builds the string in place: each of the 12 positions is an independent draw from the 36
    /// symbols using Random.Shared.
    /// </summary>
    private static string NewBillNumber() => string.Create(12, BillNumberChars, (span, source) =>
    {
        for (var i = 0; i < span.Length; i++) span[i] = source[Random.Shared.Next(source.Length)];
    });

    /// <summary>
    /// Student and Term are null-checked so a bill loaded without those navigations maps to empty
    /// strings instead of throwing.
    /// </summary>
    private static StudentBillDto Map(StudentBill b) => new()
    {
        Id = b.Id,
        BillNumber = b.BillNumber,
        StudentId = b.StudentId,
        StudentName = b.Student is null ? string.Empty : (b.Student.FirstName + " " + b.Student.LastName).Trim(),
        AdmissionNumber = b.Student?.AdmissionNumber ?? string.Empty,
        ImageUrl = b.Student?.ImageUrl,
        FeeCategoryName = b.FeeCategoryName,
        ClassName = b.ClassName,
        TermName = b.Term?.Name ?? string.Empty,
        OriginalAmount = Money.ToMajor(b.OriginalAmount),
        ExclusionAmount = Money.ToMajor(b.ExclusionAmount),
        AmountPaid = Money.ToMajor(b.AmountPaid),
        AmountDue = Money.ToMajor(b.AmountDue),
        IsExcluded = b.IsExcluded,
        ExclusionReason = b.ExclusionReason,
        ExcludedAt = b.ExcludedAt,
        Status = b.Status.ToString(),
        CancellationReason = b.CancellationReason,
        CancelledAt = b.CancelledAt,
        CreatedAt = b.CreatedAt,
    };
}

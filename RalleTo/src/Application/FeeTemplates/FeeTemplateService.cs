/*
 * Manages a school's fee templates, each of which sets an amount for one fee category in one term
 * of an academic year and applies it to a set of classes. Create, update and copy run
 * ValidateReferencesAsync or a matching in-loop check so that a class has at most one active
 * template per category, term and year. After saving changes that can produce active templates,
 * they call the bill service's GenerateBillsAsync for the whole school. Update also cancels unpaid
 * bills for classes taken off a template. Amounts are stored in minor units through Money and
 * converted back in Map.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.StudentBills;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.FeeTemplates;

public class FeeTemplateService : IFeeTemplateService
{
    private readonly IApplicationDbContext _db;
    /// <summary>
    /// Bill service used only after SaveChangesAsync, so that template changes are persisted before
    /// bill generation runs.
    /// </summary>
    private readonly IStudentBillService _bills;

    public FeeTemplateService(IApplicationDbContext db, IStudentBillService bills)
    {
        _db = db;
        _bills = bills;
    }

    /// <summary>
    /// New templates are always active, so validation runs the active-conflict check with no
    /// template excluded. The result is reloaded through GetByIdAsync to fill in names and the bill
    /// count.
    /// </summary>
    public async Task<Result<FeeTemplateDto>> CreateAsync(Guid schoolId, CreateFeeTemplateRequest request, string actorName, CancellationToken cancellationToken = default)
    {
        var error = await ValidateReferencesAsync(
            schoolId, request.FeeCategoryId, request.AcademicYearId, request.TermId,
            request.ClassRoomIds, isActive: true, excludeTemplateId: null, cancellationToken);
        if (error is not null) return Result<FeeTemplateDto>.Failure(error);

        // Duplicate class ids collapse to one join row each, so [A, A, B] yields two
        // FeeTemplateClass rows.
        var classIds = request.ClassRoomIds.Distinct().ToList();
        var template = new FeeTemplate
        {
            SchoolId = schoolId,
            FeeCategoryId = request.FeeCategoryId,
            AcademicYearId = request.AcademicYearId,
            TermId = request.TermId,
            Amount = Money.ToMinor(request.Amount),
            IsActive = true,
            Classes = classIds.Select(classId => new FeeTemplateClass
            {
                SchoolId = schoolId,
                ClassRoomId = classId
            }).ToList()
        };
        _db.FeeTemplates.Add(template);
        await _db.SaveChangesAsync(cancellationToken);

        // Bill generation is school-wide; it is not limited to the template just created.
        await _bills.GenerateBillsAsync(schoolId, actorName, cancellationToken);

        return await GetByIdAsync(schoolId, template.Id, cancellationToken);
    }

    public async Task<PagedResult<FeeTemplateDto>> GetAllAsync(Guid schoolId, int page = 1, int pageSize = 20, string? search = null,
        Guid? academicYearId = null, Guid? termId = null, bool activeOnly = false, CancellationToken cancellationToken = default)
    {
        // Out-of-range paging is clamped, not rejected: page 0 becomes 1 and pageSize 500 becomes
        // 100.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = _db.FeeTemplates.Where(t => t.SchoolId == schoolId);
        if (academicYearId.HasValue) query = query.Where(t => t.AcademicYearId == academicYearId.Value);
        if (termId.HasValue) query = query.Where(t => t.TermId == termId.Value);
        if (activeOnly) query = query.Where(t => t.IsActive);

        if (!string.IsNullOrWhiteSpace(search))
        {
            var pattern = SearchPattern.Contains(search);
            // Search matches only the fee category name, case-insensitively, with a backslash as
            // the escape character for the pattern that SearchPattern builds.
            query = query.Where(t => EF.Functions.ILike(t.FeeCategory.Name, pattern, "\\"));
        }

        // The total is counted on the filtered query before paging, so TotalCount covers every
        // match and not only this page.
        var totalCount = await query.CountAsync(cancellationToken);
        // Newest first; for example, page 3 with pageSize 20 skips 40 rows and takes the next 20.
        var templates = await query.Include(t => t.FeeCategory)
                                   .Include(t => t.Classes).ThenInclude(c => c.ClassRoom)
                                   .OrderByDescending(t => t.CreatedAt)
                                   .Skip((page - 1) * pageSize).Take(pageSize)
                                   .ToListAsync(cancellationToken);

        // Batch the bill counts for this page into one grouped query, instead of one
        // CountAsync per row inside Map() (an N+1).
        var templateIds = templates.Select(t => t.Id).ToList();
        var billCounts = await _db.StudentBills
            .Where(b => templateIds.Contains(b.FeeTemplateId))
            .GroupBy(b => b.FeeTemplateId)
            .Select(g => new { TemplateId = g.Key, Count = g.Count() })
            .ToDictionaryAsync(g => g.TemplateId, g => g.Count, cancellationToken);

        return new PagedResult<FeeTemplateDto>
        {
            Items = templates.Select(t => Map(t, billCounts.GetValueOrDefault(t.Id))).ToList(),
            Page = page, PageSize = pageSize, TotalCount = totalCount
        };
    }

    /// <summary>
    /// An id that exists but belongs to another school gets the same "not found" failure as a
    /// missing id.
    /// </summary>
    public async Task<Result<FeeTemplateDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        var t = await _db.FeeTemplates.AsNoTracking()
            .Include(x => x.FeeCategory)
            .Include(x => x.Classes).ThenInclude(c => c.ClassRoom)
            .FirstOrDefaultAsync(x => x.Id == id && x.SchoolId == schoolId, cancellationToken);
        if (t is null) return Result<FeeTemplateDto>.Failure("Fee template not found.");

        // Counts every bill that points at the template, whatever its status, including cancelled
        // ones.
        var billCount = await _db.StudentBills.CountAsync(b => b.FeeTemplateId == id, cancellationToken);
        return Result<FeeTemplateDto>.Success(Map(t, billCount));
    }

    public async Task<Result<FeeTemplateDto>> UpdateAsync(Guid schoolId, Guid id, UpdateFeeTemplateRequest request, string actorName, CancellationToken cancellationToken = default)
    {
        // Loaded with tracking and with its class rows, because the join rows are compared and
        // edited below.
        var t = await _db.FeeTemplates.Include(x => x.Classes)
            .FirstOrDefaultAsync(x => x.Id == id && x.SchoolId == schoolId, cancellationToken);
        if (t is null) return Result<FeeTemplateDto>.Failure("Fee template not found.");

        // Passing this template's id keeps it from conflicting with itself. If request.IsActive is
        // false, the conflict check is skipped entirely.
        var error = await ValidateReferencesAsync(
            schoolId, request.FeeCategoryId, request.AcademicYearId, request.TermId,
            request.ClassRoomIds, request.IsActive, excludeTemplateId: id, cancellationToken);
        if (error is not null) return Result<FeeTemplateDto>.Failure(error);

        t.FeeCategoryId = request.FeeCategoryId;
        t.AcademicYearId = request.AcademicYearId;
        t.TermId = request.TermId;
        t.Amount = Money.ToMinor(request.Amount);
        t.IsActive = request.IsActive;
        t.UpdatedAt = DateTimeOffset.UtcNow;

        // Example: existing {A, B} and desired {B, C} remove the A row, add a C row, and give
        // removedClassIds = [A].
        var desiredClassIds = request.ClassRoomIds.Distinct().ToList();
        var existingClassIds = t.Classes.Select(c => c.ClassRoomId).ToList();
        var removedClassIds = existingClassIds.Where(cid => !desiredClassIds.Contains(cid)).ToList();

        // Shrink/extend the roster by just the rows that actually changed — not a full replace.
        var removed = t.Classes.Where(c => !desiredClassIds.Contains(c.ClassRoomId)).ToList();
        foreach (var removedClass in removed) _db.FeeTemplateClasses.Remove(removedClass);

        foreach (var added in desiredClassIds.Where(cid => !existingClassIds.Contains(cid)))
            _db.FeeTemplateClasses.Add(new FeeTemplateClass { SchoolId = schoolId, FeeTemplateId = t.Id, ClassRoomId = added });

        if (removedClassIds.Count > 0)
        {
            // Only bills of this template that are not cancelled and have nothing paid are
            // cancelled, matched on the enrollment's current class. Bills with any payment stay as
            // they are.
            var stranded = await _db.StudentBills
                .Include(b => b.Enrollment)
                .Where(b => b.FeeTemplateId == t.Id
                         && b.Status != BillStatus.Cancelled
                         && b.AmountPaid == 0
                         && removedClassIds.Contains(b.Enrollment.ClassRoomId))
                .ToListAsync(cancellationToken);

            foreach (var bill in stranded)
            {
                bill.Status = BillStatus.Cancelled;
                bill.CancellationReason = "Class removed from this fee template.";
                bill.CancelledAt = DateTimeOffset.UtcNow;
                // AmountDue is zeroed, while the audit entry records OriginalAmount so the
                // cancelled value is kept.
                bill.AmountDue = 0;
                bill.UpdatedAt = DateTimeOffset.UtcNow;
                _db.FeeAuditLogs.Add(new FeeAuditLog
                {
                    SchoolId = schoolId,
                    Action = FeeAuditAction.BillCancelled,
                    StudentBillId = bill.Id,
                    Actor = actorName,
                    Amount = bill.OriginalAmount,
                    Note = bill.CancellationReason
                });
            }
        }

        // One save commits the field edits, join-row changes, cancellations and audit logs
        // together.
        await _db.SaveChangesAsync(cancellationToken);

        // Bills are generated only while the template is active. Deactivating stops new bills but
        // leaves existing ones unchanged.
        if (t.IsActive) await _bills.GenerateBillsAsync(schoolId, actorName, cancellationToken);

        return await GetByIdAsync(schoolId, t.Id, cancellationToken);
    }

    /// <summary>
    /// Deletion is refused once any bill references the template, cancelled bills included.
    /// </summary>
    public async Task<Result> DeleteAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        var t = await _db.FeeTemplates.Include(x => x.Classes).FirstOrDefaultAsync(x => x.Id == id && x.SchoolId == schoolId, cancellationToken);
        if (t is null) return Result.Failure("Fee template not found.");

        var hasBills = await _db.StudentBills.AnyAsync(b => b.FeeTemplateId == id, cancellationToken);
        if (hasBills) return Result.Failure("Cannot delete a fee template that has bills generated from it. Deactivate it instead.");

        // The class rows are removed explicitly alongside the template, in the same save.
        _db.FeeTemplateClasses.RemoveRange(t.Classes);
        _db.FeeTemplates.Remove(t);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Copies templates into another academic year in one of two modes: every copy goes into one
    /// explicit target term, or each copy goes into the target year's term with the same Order as
    /// its source term. Templates that cannot be copied are reported in Skipped rather than failing
    /// the call.
    /// </summary>
    public async Task<Result<CopyFeeTemplatesResultDto>> CopyToYearAsync(Guid schoolId, CopyFeeTemplatesRequest request, string actorName, CancellationToken cancellationToken = default)
    {
        if (!await _db.AcademicYears.AnyAsync(a => a.Id == request.TargetAcademicYearId && a.SchoolId == schoolId, cancellationToken))
            return Result<CopyFeeTemplatesResultDto>.Failure("Target academic year not found.");

        // With an explicit TargetTermId, every copied template lands in that one term regardless
        // of the source template's own term — so there's no per-term lookup table to build.
        var explicitTargetTerm = request.TargetTermId.HasValue
            ? await _db.Terms.FirstOrDefaultAsync(t => t.Id == request.TargetTermId.Value
                && t.SchoolId == schoolId && t.AcademicYearId == request.TargetAcademicYearId, cancellationToken)
            : null;
        // A TargetTermId that is outside this school or outside the target year fails the whole
        // request.
        if (request.TargetTermId.HasValue && explicitTargetTerm is null)
            return Result<CopyFeeTemplatesResultDto>.Failure("Target term not found.");

        // Keyed by Term.Order, so a source template in the term with Order 2 maps to the target
        // year's term with Order 2.
        var targetTermsByOrder = explicitTargetTerm is null
            ? await _db.Terms.Where(t => t.SchoolId == schoolId && t.AcademicYearId == request.TargetAcademicYearId)
                .ToDictionaryAsync(t => t.Order, cancellationToken)
            : new Dictionary<int, Term>();

        var requestedIds = request.TemplateIds.Distinct().ToList();
        var templates = await _db.FeeTemplates
            .Include(t => t.FeeCategory)
            .Include(t => t.Term)
            .Include(t => t.Classes).ThenInclude(c => c.ClassRoom)
            .Where(t => requestedIds.Contains(t.Id) && t.SchoolId == schoolId)
            .ToListAsync(cancellationToken);

        var skipped = new List<SkippedFeeTemplateDto>();

        // Requested ids that are missing or belong to another school are reported with the label
        // "Unknown".
        foreach (var id in requestedIds.Except(templates.Select(t => t.Id)))
            skipped.Add(new SkippedFeeTemplateDto { TemplateId = id, Label = "Unknown", Reason = "Template not found." });

        var copied = 0;
        // Records the category, term and class combinations added earlier in this loop. They are
        // not saved yet, so the database query below cannot see them.
        var addedInThisCopy = new HashSet<(Guid FeeCategoryId, Guid TermId, Guid ClassRoomId)>();
        foreach (var template in templates)
        {
            var label = $"{template.FeeCategory.Name} - {template.Term.Name}";

            Term targetTerm;
            if (explicitTargetTerm is not null)
            {
                // In explicit-term mode only a template already in that exact term is skipped. A
                // template from another term of the target year is still copied.
                if (template.TermId == explicitTargetTerm.Id)
                {
                    skipped.Add(new SkippedFeeTemplateDto { TemplateId = template.Id, Label = label, Reason = "Already in the target term." });
                    continue;
                }

                targetTerm = explicitTargetTerm;
            }
            else
            {
                // In matching-by-order mode any template already in the target year is skipped,
                // whatever its term.
                if (template.AcademicYearId == request.TargetAcademicYearId)
                {
                    skipped.Add(new SkippedFeeTemplateDto { TemplateId = template.Id, Label = label, Reason = "Already in the target academic year." });
                    continue;
                }

                if (!targetTermsByOrder.TryGetValue(template.Term.Order, out var matchingTerm))
                {
                    skipped.Add(new SkippedFeeTemplateDto { TemplateId = template.Id, Label = label, Reason = "No matching term in the target academic year." });
                    continue;
                }

                targetTerm = matchingTerm;
            }

            // A template with no classes skips the conflict check and is always copied.
            var classIds = template.Classes.Select(c => c.ClassRoomId).ToList();

            // Copying never overwrites — if any class in this template already has an active
            // template for the same category and target term, skip the whole row rather than
            // silently replacing or duplicating it.
            if (classIds.Count > 0)
            {
                // This checks templates already saved; templates added earlier in this loop are
                // checked separately below.
                var conflictingClasses = await _db.FeeTemplateClasses
                    .Where(fc => classIds.Contains(fc.ClassRoomId)
                                 && fc.FeeTemplate.SchoolId == schoolId
                                 && fc.FeeTemplate.FeeCategoryId == template.FeeCategoryId
                                 && fc.FeeTemplate.TermId == targetTerm.Id
                                 && fc.FeeTemplate.AcademicYearId == request.TargetAcademicYearId
                                 && fc.FeeTemplate.IsActive)
                    .Select(fc => fc.ClassRoom.ClassName)
                    .Distinct()
                    .OrderBy(name => name)
                    .ToListAsync(cancellationToken);

                // Example: two source templates of the same category both map to term X and both
                // include class A. The first is copied, and the second is skipped because A is
                // already in addedInThisCopy.
                conflictingClasses = conflictingClasses
                    .Concat(template.Classes
                        .Where(c => addedInThisCopy.Contains((template.FeeCategoryId, targetTerm.Id, c.ClassRoomId)))
                        .Select(c => c.ClassRoom.ClassName))
                    .Distinct()
                    .OrderBy(name => name)
                    .ToList();

                if (conflictingClasses.Count > 0)
                {
                    // One conflicting class reads "Grade 1 already has", and two read "Grade 1,
                    // Grade 2 already have".
                    var verb = conflictingClasses.Count == 1 ? "already has" : "already have";
                    skipped.Add(new SkippedFeeTemplateDto
                    {
                        TemplateId = template.Id,
                        Label = label,
                        Reason = $"{string.Join(", ", conflictingClasses)} {verb} an active fee template for this category and term."
                    });
                    continue;
                }
            }

            // The copy is always active and keeps the stored minor-unit amount unchanged, so no
            // Money conversion is needed.
            _db.FeeTemplates.Add(new FeeTemplate
            {
                SchoolId = schoolId,
                FeeCategoryId = template.FeeCategoryId,
                AcademicYearId = request.TargetAcademicYearId,
                TermId = targetTerm.Id,
                Amount = template.Amount,
                IsActive = true,
                Classes = template.Classes.Select(c => new FeeTemplateClass { SchoolId = schoolId, ClassRoomId = c.ClassRoomId }).ToList()
            });
            // Recorded only after the copy is queued, so a skipped template never blocks later
            // ones.
            foreach (var classId in classIds)
                addedInThisCopy.Add((template.FeeCategoryId, targetTerm.Id, classId));
            copied++;
        }

        // When nothing is copied, nothing is saved and no bills are generated.
        if (copied > 0)
        {
            await _db.SaveChangesAsync(cancellationToken);
            await _bills.GenerateBillsAsync(schoolId, actorName, cancellationToken);
        }

        return Result<CopyFeeTemplatesResultDto>.Success(new CopyFeeTemplatesResultDto { Copied = copied, Skipped = skipped });
    }

    /// <summary>
    /// Returns the first failing check as a user-facing message, or null when all pass. The checks
    /// run in this order: category, academic year, active term, classes, then active conflicts.
    /// </summary>
    private async Task<string?> ValidateReferencesAsync(Guid schoolId, Guid feeCategoryId, Guid academicYearId, Guid termId,
        List<Guid> classRoomIds, bool isActive, Guid? excludeTemplateId, CancellationToken cancellationToken)
    {
        if (!await _db.FeeCategories.AnyAsync(c => c.Id == feeCategoryId && c.SchoolId == schoolId, cancellationToken)) return "Fee category not found.";
        if (!await _db.AcademicYears.AnyAsync(a => a.Id == academicYearId && a.SchoolId == schoolId, cancellationToken)) return "Academic year not found.";
        // The term must belong to the school and be active; an inactive term is rejected.
        if (!await _db.Terms.AnyAsync(t => t.Id == termId && t.SchoolId == schoolId && t.IsActive, cancellationToken))
            return "Term not found or no longer active.";

        var classIds = classRoomIds.Distinct().ToList();
        // Counted after Distinct, so [A, A, B] with both classes valid gives 2 == 2. An empty list
        // gives 0 == 0 and passes.
        var validCount = await _db.ClassRooms.CountAsync(c => classIds.Contains(c.Id) && c.SchoolId == schoolId, cancellationToken);
        if (validCount != classIds.Count) return "One or more classes are invalid.";

        // A class may appear on several templates for the same category+term, but not on more
        // than one *active* one. Only classes that would actually end up active need checking.
        if (isActive && classIds.Count > 0)
        {
            var conflictingClasses = await _db.FeeTemplateClasses
                .Where(fc => classIds.Contains(fc.ClassRoomId)
                             && fc.FeeTemplate.SchoolId == schoolId
                             && fc.FeeTemplate.FeeCategoryId == feeCategoryId
                             && fc.FeeTemplate.TermId == termId
                             && fc.FeeTemplate.AcademicYearId == academicYearId
                             && fc.FeeTemplate.IsActive
                             && (excludeTemplateId == null || fc.FeeTemplateId != excludeTemplateId))
                .Select(fc => fc.ClassRoom.ClassName)
                .Distinct()
                .OrderBy(name => name)
                .ToListAsync(cancellationToken);

            if (conflictingClasses.Count > 0)
            {
                var verb = conflictingClasses.Count == 1 ? "already has" : "already have";
                return $"{string.Join(", ", conflictingClasses)} {verb} an active fee template for this category and term.";
            }
        }

        return null;
    }

    /// <summary>
    /// Category and class names fall back to empty strings when those navigations are not loaded.
    /// Classes are sorted by name, and billCount defaults to 0 when the caller supplies none.
    /// </summary>
    private static FeeTemplateDto Map(FeeTemplate t, int billCount = 0) => new()
    {
        Id = t.Id, FeeCategoryId = t.FeeCategoryId, FeeCategoryName = t.FeeCategory?.Name ?? string.Empty,
        AcademicYearId = t.AcademicYearId, TermId = t.TermId,
        Amount = Money.ToMajor(t.Amount), IsActive = t.IsActive,
        ClassCount = t.Classes.Count, BillCount = billCount,
        Classes = t.Classes.Select(c => new FeeTemplateClassDto { ClassRoomId = c.ClassRoomId, ClassName = c.ClassRoom?.ClassName ?? string.Empty })
                           .OrderBy(c => c.ClassName).ToList(),
        CreatedAt = t.CreatedAt
    };
}

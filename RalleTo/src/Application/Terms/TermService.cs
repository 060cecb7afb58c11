/*
 * Manages a school's terms and academic years through the EF Core context. It reads terms as a
 * paged list, as the active set, or as the set tied to one academic year, and it can replace the
 * active terms or roll the school into a new academic year. Every query is filtered by schoolId.
 * ChangeStructureAsync first checks the request and refuses to continue while assessments or
 * remarks in active terms are still unapproved. It then retires the current year and its terms,
 * stages the new year, terms, copied fee templates and class-subject links, saves them in one
 * call, and only after that sends a structure alert and writes an activity log entry.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Terms;

public class TermService(IApplicationDbContext db, ITermStructureAlertService structureAlerts, IActivityLogger activityLogger) : ITermService
{
    private readonly IApplicationDbContext _db = db;
    private readonly ITermStructureAlertService _structureAlerts = structureAlerts;
    private readonly IActivityLogger _activityLogger = activityLogger;

    public async Task<PagedResult<TermDto>> GetAllAsync(Guid schoolId, int page = 1, int pageSize = 20, CancellationToken cancellationToken = default)
    {
        // Bad paging input is corrected rather than rejected; for example, page 0 with pageSize
        // 500 becomes page 1 with pageSize 100.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = _db.Terms.Where(t => t.SchoolId == schoolId);
        // The total is counted over all of the school's terms before paging, so it reports the
        // full size and not the size of the current page.
        var totalCount = await query.CountAsync(cancellationToken);

        // Active terms come first, then the newest, then by Order; page 3 at size 20 skips the
        // first 40 rows.
        var items = await query
            .OrderByDescending(t => t.IsActive)
            .ThenByDescending(t => t.CreatedAt)
            .ThenBy(t => t.Order)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        return new PagedResult<TermDto>
        {
            Items = items.Select(Map).ToList(),
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }

    public async Task<List<TermDto>> GetActiveAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        // The inline projection matches Map field for field but runs inside the query, so only
        // these columns are read; a school with no active terms gets an empty list.
        return await _db.Terms
            .Where(t => t.SchoolId == schoolId && t.IsActive)
            .OrderBy(t => t.Order)
            .Select(t => new TermDto
            {
                Id = t.Id,
                AcademicYearId = t.AcademicYearId,
                Name = t.Name,
                Order = t.Order,
                IsActive = t.IsActive,
                TotalSchoolDays = t.TotalSchoolDays,
                UseRemarksForAttendance = t.UseRemarksForAttendance
            })
            .ToListAsync(cancellationToken);
    }

    public async Task<List<TermDto>> GetForAcademicYearAsync(Guid schoolId, Guid? academicYearId, CancellationToken cancellationToken = default)
    {
        Guid yearId;
        bool isCurrent;
        if (academicYearId.HasValue)
        {
            // Projecting IsCurrent to bool? lets null mean "no such year for this school", which
            // stays separate from a year whose IsCurrent is false.
            var year = await _db.AcademicYears.Where(a => a.Id == academicYearId.Value && a.SchoolId == schoolId)
                .Select(a => (bool?)a.IsCurrent)
                .FirstOrDefaultAsync(cancellationToken);
            // A year id that is unknown or belongs to another school yields an empty list, not an
            // error.
            if (year is null) return [];
            yearId = academicYearId.Value;
            isCurrent = year.Value;
        }
        else
        {
            // The Guid? cast works the same way: null means the school has no current year, and
            // the method then falls back to the plain active-term list.
            var currentId = await _db.AcademicYears.Where(a => a.SchoolId == schoolId && a.IsCurrent)
                .Select(a => (Guid?)a.Id)
                .FirstOrDefaultAsync(cancellationToken);
            if (currentId is null) return await GetActiveAsync(schoolId, cancellationToken);
            yearId = currentId.Value;
            isCurrent = true;
        }

        // Collects the ids of terms that hold any assessment or remark for enrollments in the
        // chosen year; Union removes duplicates between the two sources.
        var usedTermIds = await _db.StudentAssessments
            .Where(a => a.SchoolId == schoolId && a.Enrollment.AcademicYearId == yearId)
            .Select(a => a.TermId)
            .Union(_db.StudentRemarks.Where(r => r.SchoolId == schoolId && r.Enrollment.AcademicYearId == yearId).Select(r => r.TermId))
            .ToListAsync(cancellationToken);

        // A term is returned if it has records in that year, or if the year is current and the
        // term is active, so a past year lists only the terms that were actually used.
        return await _db.Terms
            .Where(t => t.SchoolId == schoolId && (usedTermIds.Contains(t.Id) || (isCurrent && t.IsActive)))
            .OrderBy(t => t.Order)
            .Select(t => new TermDto
            {
                Id = t.Id,
                AcademicYearId = t.AcademicYearId,
                Name = t.Name,
                Order = t.Order,
                IsActive = t.IsActive,
                TotalSchoolDays = t.TotalSchoolDays,
                UseRemarksForAttendance = t.UseRemarksForAttendance
            })
            .ToListAsync(cancellationToken);
    }

    public async Task<Result<List<TermDto>>> ChangeAsync(Guid schoolId, ChangeTermsRequest request, CancellationToken cancellationToken = default)
    {
        // Same request checks as ChangeStructureAsync, but this method only swaps terms within the
        // existing current year and does not check for open assessments.
        if (request.Terms.Count == 0)
            return Result<List<TermDto>>.Failure("At least one term is required.");
        if (request.Terms.Any(t => string.IsNullOrWhiteSpace(t.Name)))
            return Result<List<TermDto>>.Failure("Each term needs a name.");
        // Orders must not repeat; orders 1, 2, 2 give a distinct count of 2 against 3 terms and
        // are rejected.
        if (request.Terms.Select(t => t.Order).Distinct().Count() != request.Terms.Count)
            return Result<List<TermDto>>.Failure("Term order values must be unique.");

        var currentYear = await _db.AcademicYears.FirstOrDefaultAsync(
            a => a.SchoolId == schoolId && a.IsCurrent, cancellationToken);
        if (currentYear is null)
            return Result<List<TermDto>>.Failure("No current academic year found. Complete the academic year setup first.");

        var activeTerms = await _db.Terms.Where(t => t.SchoolId == schoolId && t.IsActive).ToListAsync(cancellationToken);
        // Deactivates every active term of the school regardless of its year; these tracked
        // changes are written in the same SaveChangesAsync as the new terms.
        foreach (var t in activeTerms) t.IsActive = false;

        var newTerms = request.Terms.Select(t => new Term
        {
            SchoolId = schoolId,
            AcademicYearId = currentYear.Id,
            Name = t.Name.Trim(),
            Order = t.Order,
            IsActive = true
        }).ToList();
        _db.Terms.AddRange(newTerms);
        await _db.SaveChangesAsync(cancellationToken);

        // The result lists the new terms by Order, not in request order.
        return Result<List<TermDto>>.Success(newTerms.OrderBy(t => t.Order).Select(Map).ToList());
    }

    public async Task<Result<ChangeTermStructureResultDto>> ChangeStructureAsync(Guid schoolId, ChangeTermStructureRequest request, string actor, CancellationToken cancellationToken = default)
    {
        if (request.Terms.Count == 0)
            return Result<ChangeTermStructureResultDto>.Failure("At least one term is required.");
        if (request.Terms.Any(t => string.IsNullOrWhiteSpace(t.Name)))
            return Result<ChangeTermStructureResultDto>.Failure("Each term needs a name.");
        if (request.Terms.Select(t => t.Order).Distinct().Count() != request.Terms.Count)
            return Result<ChangeTermStructureResultDto>.Failure("Term order values must be unique.");
        // Only the start year is taken from the request; the end year is always one more.
        if (request.AcademicYearStartYear <= 0)
            return Result<ChangeTermStructureResultDto>.Failure("Enter a valid start year.");

        var startYear = request.AcademicYearStartYear;
        var endYear = startYear + 1;
        // A start year Y gives the name "Y/Y+1", and that string is the only thing the duplicate
        // check below compares.
        var name = $"{startYear}/{endYear}";

        var alreadyExists = await _db.AcademicYears.AnyAsync(
            a => a.SchoolId == schoolId && a.Name == name, cancellationToken);
        if (alreadyExists)
            return Result<ChangeTermStructureResultDto>.Failure($"An academic year named {name} already exists.");

        // The currently active terms are treated as the terms of the year being closed; their ids
        // drive the open-work checks and the fee-template copy.
        var activeYearTerms = await _db.Terms.Where(t => t.SchoolId == schoolId && t.IsActive).ToListAsync(cancellationToken);

        if (activeYearTerms.Count > 0)
        {
            var activeTermIds = activeYearTerms.Select(t => t.Id).ToList();

            // Anything whose status is neither Approved nor Closed counts as open; it is grouped
            // by class and subject, with the largest groups first.
            var openAssessments = await _db.StudentAssessments
                .Where(a => a.SchoolId == schoolId && activeTermIds.Contains(a.TermId)
                            && a.Status != ApprovalStatus.Approved && a.Status != ApprovalStatus.Closed)
                .GroupBy(a => new { a.Enrollment.ClassRoom.ClassName, a.Subject.SubjectName })
                .Select(g => new { g.Key.ClassName, g.Key.SubjectName, Count = g.Count() })
                .OrderByDescending(g => g.Count)
                .ToListAsync(cancellationToken);
            if (openAssessments.Count > 0)
            {
                var totalOpen = openAssessments.Sum(g => g.Count);
                var noun = totalOpen == 1 ? "assessment hasn't" : "assessments haven't";
                // The preview names at most five groups; for example, 7 open assessments in 6
                // groups list 5 groups and then ", +1 more".
                var preview = string.Join(", ", openAssessments.Take(5).Select(g => $"{g.ClassName} {g.SubjectName} ({g.Count})"));
                var more = openAssessments.Count > 5 ? $", +{openAssessments.Count - 5} more" : "";
                return Result<ChangeTermStructureResultDto>.Failure(
                    $"{totalOpen} {noun} been approved yet: {preview}{more}. Review or approve them before closing the year.");
            }

            // Remarks are only checked once no assessments are open, and they are grouped by class
            // alone.
            var openRemarks = await _db.StudentRemarks
                .Where(r => r.SchoolId == schoolId && activeTermIds.Contains(r.TermId)
                            && r.Status != ApprovalStatus.Approved && r.Status != ApprovalStatus.Closed)
                .GroupBy(r => r.Enrollment.ClassRoom.ClassName)
                .Select(g => new { ClassName = g.Key, Count = g.Count() })
                .OrderByDescending(g => g.Count)
                .ToListAsync(cancellationToken);
            if (openRemarks.Count > 0)
            {
                var totalOpenRemarks = openRemarks.Sum(g => g.Count);
                var noun = totalOpenRemarks == 1 ? "remark hasn't" : "remarks haven't";
                var preview = string.Join(", ", openRemarks.Take(5).Select(g => $"{g.ClassName} ({g.Count})"));
                var more = openRemarks.Count > 5 ? $", +{openRemarks.Count - 5} more" : "";
                return Result<ChangeTermStructureResultDto>.Failure(
                    $"{totalOpenRemarks} {noun} been approved yet: {preview}{more}. Review or approve them before closing the year.");
            }
        }

        // Every year flagged as current is cleared, so more than one is handled; the list is kept
        // for copying class subjects and for the log text.
        var currentYears = await _db.AcademicYears.Where(a => a.SchoolId == schoolId && a.IsCurrent).ToListAsync(cancellationToken);
        foreach (var y in currentYears) y.IsCurrent = false;

        var academicYear = new AcademicYear
        {
            SchoolId = schoolId,
            Name = name,
            StartYear = startYear,
            EndYear = endYear,
            IsCurrent = true
        };
        // The new year, its terms and every copy below are only staged here; nothing is written
        // until the single save further down.
        _db.AcademicYears.Add(academicYear);

        var feeTemplatesCopied = 0;
        List<FeeTemplate> previousTemplates = [];
        // Templates are copied only when the request asks for it and there were active terms;
        // Classes are loaded so each template's class links can be cloned.
        if (request.CopyFeeTemplatesFromPreviousYear && activeYearTerms.Count > 0)
        {
            var previousTermIds = activeYearTerms.Select(t => t.Id).ToList();
            previousTemplates = await _db.FeeTemplates
                .Include(ft => ft.Classes)
                .Where(ft => ft.SchoolId == schoolId && ft.IsActive && previousTermIds.Contains(ft.TermId))
                .ToListAsync(cancellationToken);
        }

        foreach (var t in activeYearTerms)
            t.IsActive = false;

        var newTerms = request.Terms.Select(t => new Term
        {
            SchoolId = schoolId,
            AcademicYearId = academicYear.Id,
            Name = t.Name.Trim(),
            Order = t.Order,
            IsActive = true
        }).ToList();
        _db.Terms.AddRange(newTerms);

        if (previousTemplates.Count > 0)
        {
            // Despite their names, the first map goes from old term id to Order and the second
            // from Order to new term. A template on an old term with Order 2 moves to the new term
            // with Order 2, and templates whose order has no new match are skipped. Unique orders
            // were checked earlier, so the second ToDictionary cannot hit a duplicate key.
            var termIdByOrder = activeYearTerms.ToDictionary(t => t.Id, t => t.Order);
            var newTermIdByOrder = newTerms.ToDictionary(t => t.Order);
            foreach (var template in previousTemplates)
            {
                if (termIdByOrder.TryGetValue(template.TermId, out var order) && newTermIdByOrder.TryGetValue(order, out var newTerm))
                {
                    _db.FeeTemplates.Add(new FeeTemplate
                    {
                        SchoolId = schoolId,
                        FeeCategoryId = template.FeeCategoryId,
                        AcademicYearId = academicYear.Id,
                        TermId = newTerm.Id,
                        Amount = template.Amount,
                        IsActive = true,
                        Classes = template.Classes.Select(c => new FeeTemplateClass
                        {
                            SchoolId = schoolId,
                            ClassRoomId = c.ClassRoomId
                        }).ToList()
                    });
                    feeTemplatesCopied++;
                }
            }
        }

        var previousYearIds = currentYears.Select(y => y.Id).ToList();

        // Class-subject links are copied from every year that was current; when none was, nothing
        // is copied.
        var previousClassSubjects = previousYearIds.Count > 0
            ? await _db.ClassSubjects
                .Where(cs => cs.SchoolId == schoolId && previousYearIds.Contains(cs.AcademicYearId))
                .ToListAsync(cancellationToken)
            : [];

        var classSubjectsCopied = 0;
        // DistinctBy keeps one link per class and subject, so a pair that appears in several
        // previous years is copied only once.
        foreach (var classSubject in previousClassSubjects
            .DistinctBy(cs => new { cs.ClassRoomId, cs.SubjectId }))
        {
            _db.ClassSubjects.Add(new ClassSubject
            {
                SchoolId = schoolId,
                ClassRoomId = classSubject.ClassRoomId,
                SubjectId = classSubject.SubjectId,
                AcademicYearId = academicYear.Id
            });
            classSubjectsCopied++;
        }

        // One save writes the deactivations, the new year, the terms, the templates and the class
        // subjects together; the alert and the log below run only after it succeeds.
        await _db.SaveChangesAsync(cancellationToken);

        var newTermNames = newTerms.OrderBy(t => t.Order).Select(t => t.Name).ToList();
        // The alert receives the term names in Order sequence.
        await _structureAlerts.SendStructureChangedAlertAsync(schoolId, academicYear.Name, newTermNames, cancellationToken);

        // If several years had been current, the first one's name is used; with none, the text
        // only says a year was started.
        var previousYearName = currentYears.FirstOrDefault()?.Name;
        var description = previousYearName is null
            ? $"started the {academicYear.Name} academic year"
            : $"closed the {previousYearName} academic year and started {academicYear.Name}";
        await _activityLogger.LogAsync(schoolId, actor, "academic_year.closed", description, cancellationToken: cancellationToken);

        return Result<ChangeTermStructureResultDto>.Success(new ChangeTermStructureResultDto
        {
            AcademicYearId = academicYear.Id,
            AcademicYearName = academicYear.Name,
            Terms = newTerms.OrderBy(t => t.Order).Select(Map).ToList(),
            FeeTemplatesCopied = feeTemplatesCopied,
            ClassSubjectsCopied = classSubjectsCopied
        });
    }

    public async Task<Result<TermDto>> UpdateAttendanceSettingsAsync(Guid schoolId, Guid termId, UpdateTermAttendanceSettingsRequest request, CancellationToken cancellationToken = default)
    {
        // Looks the term up by both id and school, so a term from another school reads as not
        // found.
        var term = await _db.Terms.FirstOrDefaultAsync(t => t.Id == termId && t.SchoolId == schoolId, cancellationToken);
        if (term is null)
            return Result<TermDto>.Failure("Term not found.");
        // Rejects counts of zero or below, such as 0 or -5.
        if (request.TotalSchoolDays is <= 0)
            return Result<TermDto>.Failure("Total school days must be greater than zero.");

        term.TotalSchoolDays = request.TotalSchoolDays;
        term.UseRemarksForAttendance = request.UseRemarksForAttendance;
        await _db.SaveChangesAsync(cancellationToken);

        return Result<TermDto>.Success(Map(term));
    }

    /// <summary>
    /// Builds a TermDto from an entity already in memory, for example after a load or a save; the
    /// query projections above produce the same fields.
    /// </summary>
    private static TermDto Map(Term t) => new()
    {
        Id = t.Id,
        AcademicYearId = t.AcademicYearId,
        Name = t.Name,
        Order = t.Order,
        IsActive = t.IsActive,
        TotalSchoolDays = t.TotalSchoolDays,
        UseRemarksForAttendance = t.UseRemarksForAttendance
    };
}

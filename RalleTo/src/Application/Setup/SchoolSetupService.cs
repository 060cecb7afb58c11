/*
 * Runs a school's step-by-step setup by copying shared subject and grading-system templates into
 * rows the school owns, recording a current academic year and handing term changes to the term
 * service. Templates and school rows are linked by name, not by id: case-insensitively for
 * subjects, exactly for grading systems. The Get...Selection methods follow that name link
 * backwards to report which template ids look chosen. GetCurrentSetupStepAsync checks subjects,
 * grading, the current academic year and terms in that order and returns the number of the first
 * step still missing.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Subjects;
using RalleTo.Application.Terms;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Setup;

public class SchoolSetupService : ISchoolSetupService
{
    private readonly IApplicationDbContext _db;
    /// <summary>
    /// Terms are not written here; SetupTermsAsync passes them to this service.
    /// </summary>
    private readonly ITermService _terms;

    public SchoolSetupService(IApplicationDbContext db, ITermService terms)
    {
        _db = db;
        _terms = terms;
    }

    // ---- Subject Setup ----

    public async Task<List<SetupSubjectTemplateDto>> GetSubjectTemplatesAsync(
        CancellationToken cancellationToken = default)
    {
        // Core subjects come first, then alphabetical, the same order SetupSubjectsAsync uses when
        // creating subjects.
        return await _db.SubjectTemplates
            .OrderByDescending(t => t.IsCore)
            .ThenBy(t => t.Name)
            .Select(t => new SetupSubjectTemplateDto
            {
                Id = t.Id,
                Name = t.Name,
                Code = t.Code,
                IsCore = t.IsCore
            })
            .ToListAsync(cancellationToken);
    }

    public async Task<Result<List<SubjectDto>>> SetupSubjectsAsync(
        Guid schoolId,
        SetupSubjectsRequest request,
        CancellationToken cancellationToken = default)
    {
        // An empty selection is refused before any query, so it can never wipe the school's
        // template-based subjects.
        if (request.TemplateIds.Count == 0)
        {
            return Result<List<SubjectDto>>.Failure("Select at least one subject.");
        }

        // Ids with no matching template are silently dropped; the call fails only when none of
        // them match.
        var templates = await _db.SubjectTemplates
            .Where(t => request.TemplateIds.Contains(t.Id))
            .ToListAsync(cancellationToken);

        if (templates.Count == 0)
        {
            return Result<List<SubjectDto>>.Failure("No matching subject templates found.");
        }

        // Sync: subjects that match a template name but aren't in the request get removed.
        // Custom subjects (names not in SubjectTemplate at all) are untouched.
        var allTemplateNames = await _db.SubjectTemplates
            .Select(t => t.Name.ToLower())
            .ToListAsync(cancellationToken);
        // Names are lowercased on both sides, so "Maths" and "maths" count as the same subject.
        var selectedNames = templates.Select(t => t.Name.ToLower()).ToHashSet();

        var schoolSubjects = await _db.Subjects
            .Where(s => s.SchoolId == schoolId)
            .ToListAsync(cancellationToken);

        // Example: the templates are Maths, English and Art, the school has Maths, Art and
        // Robotics, and the request picks Maths and English. Art is removed because it is a
        // template name that was not picked. Robotics stays because it is no template's name. Only
        // English is created, because Maths already exists.
        var toRemove = schoolSubjects
            .Where(s => allTemplateNames.Contains(s.SubjectName.ToLower()) && !selectedNames.Contains(s.SubjectName.ToLower()))
            .ToList();

        // This only marks the rows for removal; they are deleted in the same SaveChangesAsync as
        // the new subjects.
        _db.Subjects.RemoveRange(toRemove);

        // Subjects already present, other than those being removed, are skipped below so a
        // template is never added twice to one school.
        var existingNames = schoolSubjects
            .Select(s => s.SubjectName.ToLower())
            .Except(toRemove.Select(s => s.SubjectName.ToLower()))
            .ToHashSet();

        var created = new List<Subject>();
        foreach (var template in templates.OrderByDescending(t => t.IsCore).ThenBy(t => t.Name))
        {
            if (existingNames.Contains(template.Name.ToLower()))
            {
                continue;
            }

            var subject = new Subject
            {
                SchoolId = schoolId,
                SubjectName = template.Name,
                SubjectCode = template.Code,
                IsCore = template.IsCore,
                IsActive = true
            };

            _db.Subjects.Add(subject);
            created.Add(subject);
        }

        // The DTOs are built after the save, so any values the save assigns to Id or CreatedAt
        // appear in them.
        await _db.SaveChangesAsync(cancellationToken);

        // Only newly created subjects are returned, so a successful call that re-selects existing
        // subjects can return an empty list.
        return Result<List<SubjectDto>>.Success(
            created.Select(s => new SubjectDto
            {
                Id = s.Id,
                SubjectName = s.SubjectName,
                SubjectCode = s.SubjectCode,
                IsCore = s.IsCore,
                IsActive = s.IsActive,
                CreatedAt = s.CreatedAt
            }).ToList());
    }

    public async Task<List<Guid>> GetCurrentSubjectSelectionAsync(
        Guid schoolId,
        CancellationToken cancellationToken = default)
    {
        // Lowercased to match the case-insensitive comparison SetupSubjectsAsync uses.
        var existingNames = await _db.Subjects
            .Where(s => s.SchoolId == schoolId)
            .Select(s => s.SubjectName.ToLower())
            .ToListAsync(cancellationToken);

        if (existingNames.Count == 0)
        {
            return new List<Guid>();
        }

        // Custom subjects match no template and add nothing; a template matching a school subject
        // name in any casing is reported as selected.
        return await _db.SubjectTemplates
            .Where(t => existingNames.Contains(t.Name.ToLower()))
            .Select(t => t.Id)
            .ToListAsync(cancellationToken);
    }

    // ---- Grading System ----

    public async Task<List<SetupGradingSystemDto>> GetGradingSystemTemplatesAsync(
        CancellationToken cancellationToken = default)
    {
        // The default template is listed first, and each template's scales are sorted by Order.
        return await _db.GradingSystemTemplates
            .OrderByDescending(t => t.IsDefault)
            .ThenBy(t => t.Name)
            .Select(t => new SetupGradingSystemDto
            {
                Id = t.Id,
                Name = t.Name,
                Type = t.Type,
                Description = t.Description,
                IsDefault = t.IsDefault,
                Scales = t.Scales.OrderBy(s => s.Order).Select(s => new SetupGradingScaleDto
                {
                    Grade = s.Grade,
                    MinScore = s.MinScore,
                    MaxScore = s.MaxScore,
                    Remark = s.Remark,
                    Interpretation = s.Interpretation,
                    Order = s.Order
                }).ToList()
            })
            .ToListAsync(cancellationToken);
    }

    public async Task<Result<SetupGradingSystemDto>> SetupGradingAsync(
        Guid schoolId,
        SetupGradingRequest request,
        CancellationToken cancellationToken = default)
    {
        // Scales are loaded because they are copied into the school's own scale rows below.
        var template = await _db.GradingSystemTemplates
            .Include(t => t.Scales)
            .FirstOrDefaultAsync(t => t.Id == request.GradingSystemTemplateId, cancellationToken);

        if (template is null)
        {
            return Result<SetupGradingSystemDto>.Failure("Grading system template not found.");
        }

        // Load the school's grading systems to find one with the same name (any origin)
        var existingForSchool = await _db.GradingSystems
            .Include(g => g.Scales)
            .Where(g => g.SchoolId == schoolId)
            .ToListAsync(cancellationToken);

        // Clear any prior default
        foreach (var g in existingForSchool)
        {
            // Every existing system is demoted so that, after the save, the one set below is the
            // school's only default.
            g.IsDefault = false;
        }

        // Matched by exact, case-sensitive name, so a custom system with the template's name is
        // reused and overwritten.
        var gradingSystem = existingForSchool
            .FirstOrDefault(g => g.Name == template.Name);

        if (gradingSystem is null)
        {
            gradingSystem = new GradingSystem
            {
                SchoolId = schoolId,
                Name = template.Name
            };
            _db.GradingSystems.Add(gradingSystem);
        }
        else
        {
            // Replace scales on the existing grading system
            _db.GradingScales.RemoveRange(gradingSystem.Scales);
            // The old scale rows are deleted and the collection emptied before the template's
            // scales replace them, so reapplying a template never duplicates scales.
            gradingSystem.Scales.Clear();
        }

        gradingSystem.Type = template.Type;
        gradingSystem.Description = template.Description;
        // Flagged as a system grading system even when it reuses a system the school created
        // itself.
        gradingSystem.IsSystem = true;
        gradingSystem.IsDefault = true;
        gradingSystem.Config = template.Config;
        // Each scale is a new row that carries the school id; the template's own scale rows are
        // never attached to the school.
        gradingSystem.Scales = template.Scales.Select(s => new GradingScale
        {
            SchoolId = schoolId,
            Grade = s.Grade,
            MinScore = s.MinScore,
            MaxScore = s.MaxScore,
            Remark = s.Remark,
            Interpretation = s.Interpretation,
            Order = s.Order
        }).ToList();
        // Demotions, scale deletion and the new scales are all committed in the following single
        // save.
        _db.GradingScales.AddRange(gradingSystem.Scales);

        await _db.SaveChangesAsync(cancellationToken);

        return Result<SetupGradingSystemDto>.Success(new SetupGradingSystemDto
        {
            Id = gradingSystem.Id,
            Name = gradingSystem.Name,
            Type = gradingSystem.Type,
            Description = gradingSystem.Description,
            IsDefault = gradingSystem.IsDefault,
            Scales = gradingSystem.Scales.OrderBy(s => s.Order).Select(s => new SetupGradingScaleDto
            {
                Grade = s.Grade,
                MinScore = s.MinScore,
                MaxScore = s.MaxScore,
                Remark = s.Remark,
                Interpretation = s.Interpretation,
                Order = s.Order
            }).ToList()
        });
    }

    /// <summary>
    /// Returns null when the school has no default grading system or when no template has exactly
    /// that name.
    /// </summary>
    public async Task<Guid?> GetCurrentGradingSelectionAsync(
        Guid schoolId,
        CancellationToken cancellationToken = default)
    {
        // Find default grading system name, then match against templates
        var defaultName = await _db.GradingSystems
            .Where(g => g.SchoolId == schoolId && g.IsDefault)
            .Select(g => g.Name)
            .FirstOrDefaultAsync(cancellationToken);

        if (defaultName is null)
        {
            return null;
        }

        // The cast to Guid? makes an empty match return null rather than Guid.Empty.
        return await _db.GradingSystemTemplates
            .Where(t => t.Name == defaultName)
            .Select(t => (Guid?)t.Id)
            .FirstOrDefaultAsync(cancellationToken);
    }

    // ---- Academic Year ----

    public async Task<SetupAcademicYearDto?> GetCurrentAcademicYearAsync(
        Guid schoolId,
        CancellationToken cancellationToken = default)
    {
        // Returns null when the school has no current academic year.
        return await _db.AcademicYears
            .Where(a => a.SchoolId == schoolId && a.IsCurrent)
            .Select(a => new SetupAcademicYearDto
            {
                Id = a.Id,
                Name = a.Name,
                StartYear = a.StartYear,
                EndYear = a.EndYear,
                IsCurrent = a.IsCurrent
            })
            .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<Result<SetupAcademicYearDto>> SetupAcademicYearAsync(
        Guid schoolId,
        SetupAcademicYearRequest request,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(request.Name))
        {
            return Result<SetupAcademicYearDto>.Failure("Academic year name is required.");
        }

        // Equal years are refused; EndYear must be at least one greater than StartYear.
        if (request.EndYear <= request.StartYear)
        {
            return Result<SetupAcademicYearDto>.Failure("End year must be after start year.");
        }

        // The trimmed name is used both to find an existing year and to store a new one, so
        // surrounding spaces never create a second year.
        var name = request.Name.Trim();

        // Clear any prior current, saved first: the one-current-year unique index refuses the new
        // current year if EF writes it before this in one save.
        var prior = await _db.AcademicYears
            .Where(a => a.SchoolId == schoolId && a.IsCurrent)
            .ToListAsync(cancellationToken);

        foreach (var a in prior)
        {
            a.IsCurrent = false;
        }
        // If the later save fails, this demotion is already committed and the school is left with
        // no current year.
        await _db.SaveChangesAsync(cancellationToken);

        // Find existing by name or create new
        var academicYear = prior.FirstOrDefault(a => a.Name == name)
            ?? await _db.AcademicYears
                .FirstOrDefaultAsync(a => a.SchoolId == schoolId && a.Name == name, cancellationToken);

        // An existing year found by name keeps its id, but its StartYear and EndYear are
        // overwritten below.
        if (academicYear is null)
        {
            academicYear = new AcademicYear
            {
                SchoolId = schoolId,
                Name = name
            };
            _db.AcademicYears.Add(academicYear);
        }

        academicYear.StartYear = request.StartYear;
        academicYear.EndYear = request.EndYear;
        academicYear.IsCurrent = true;

        await _db.SaveChangesAsync(cancellationToken);

        return Result<SetupAcademicYearDto>.Success(new SetupAcademicYearDto
        {
            Id = academicYear.Id,
            Name = academicYear.Name,
            StartYear = academicYear.StartYear,
            EndYear = academicYear.EndYear,
            IsCurrent = academicYear.IsCurrent
        });
    }

    // ---- Terms ----

    public async Task<Result<List<SetupTermDto>>> SetupTermsAsync(
        Guid schoolId,
        SetupTermsRequest request,
        CancellationToken cancellationToken = default)
    {
        // Only Name and Order are passed on; the term service receives no academic year id from
        // here.
        var changeRequest = new ChangeTermsRequest
        {
            Terms = request.Terms.Select(t => new ChangeTermRequest
            {
                Name = t.Name,
                Order = t.Order
            }).ToList()
        };

        var result = await _terms.ChangeAsync(schoolId, changeRequest, cancellationToken);

        // Errors from the term service are returned unchanged.
        if (!result.Succeeded)
        {
            return Result<List<SetupTermDto>>.Failure(result.Errors);
        }

        // On success the term service's data is assumed to be non-null.
        return Result<List<SetupTermDto>>.Success(
            result.Data!.Select(t => new SetupTermDto
            {
                Id = t.Id,
                AcademicYearId = t.AcademicYearId,
                Name = t.Name,
                Order = t.Order
            }).ToList());
    }

    // ---- Step Tracking ----

    public async Task<int> GetCurrentSetupStepAsync(
        Guid schoolId,
        CancellationToken cancellationToken = default)
    {
        // Each check only tests that something exists, so one subject is enough to pass step 1,
        // whether or not it came from a template.
        var hasSubjects = await _db.Subjects
            .AnyAsync(s => s.SchoolId == schoolId, cancellationToken);

        if (!hasSubjects)
        {
            return 1;
        }

        // Any grading system counts, even if none is marked as the default.
        var hasGrading = await _db.GradingSystems
            .AnyAsync(g => g.SchoolId == schoolId, cancellationToken);

        if (!hasGrading)
        {
            return 2;
        }

        // Unlike the other steps, this one needs a year flagged current, not just any academic
        // year.
        var hasAcademicYear = await _db.AcademicYears
            .AnyAsync(a => a.SchoolId == schoolId && a.IsCurrent, cancellationToken);

        if (!hasAcademicYear)
        {
            return 3;
        }

        // Any term for the school counts, whichever academic year it belongs to.
        var hasTerms = await _db.Terms
            .AnyAsync(t => t.SchoolId == schoolId, cancellationToken);

        if (!hasTerms)
        {
            return 4;
        }

        // 5 is returned only after all four earlier checks pass; steps are reported in order, so a
        // missing earlier step hides later ones.
        return 5; // Complete
    }
}

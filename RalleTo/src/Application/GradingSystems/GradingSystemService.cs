/*
 * Manages each school's grading systems and their score bands through the injected database
 * context, copying global templates or request data into per-school rows and returning
 * Result-wrapped DTOs built by Map. Each lookup of an existing grading system filters by both id
 * and schoolId, so an id belonging to another school reads as not found. The write methods stage
 * their changes on tracked entities and finish with a single SaveChangesAsync. ClearDefaultsAsync
 * only changes flags in memory, so that save writes the new default and the demoted ones together,
 * leaving the school with one default.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Grading;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.GradingSystems;

/// <summary>
/// Multi-tenant CRUD for a school's persistent grading systems,
/// with bootstrap from global templates.
/// </summary>
public class GradingSystemService : IGradingSystemService
{
    private readonly IApplicationDbContext _db;

    public GradingSystemService(IApplicationDbContext db)
    {
        _db = db;
    }

    public async Task<IReadOnlyList<GradingSystemDto>> GetAllAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        // Read-only query: AsNoTracking skips change tracking, and Include loads the bands Map
        // needs. Sorting on IsDefault descending puts the default system first, then the rest by
        // name.
        var systems = await _db.GradingSystems.AsNoTracking()
            .Include(s => s.Scales)
            .Where(s => s.SchoolId == schoolId)
            .OrderByDescending(s => s.IsDefault)
            .ThenBy(s => s.Name)
            .ToListAsync(cancellationToken);
        return systems.Select(Map).ToList();
    }

    public async Task<Result<GradingSystemDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        var system = await _db.GradingSystems.AsNoTracking()
            .Include(s => s.Scales)
            .FirstOrDefaultAsync(s => s.Id == id && s.SchoolId == schoolId, cancellationToken);
        if (system is null) return Result<GradingSystemDto>.Failure("Grading system not found.");
        return Result<GradingSystemDto>.Success(Map(system));
    }

    public async Task<Result<GradingSystemDto>> CreateFromTemplateAsync(Guid schoolId, Guid templateId, CancellationToken cancellationToken = default)
    {
        // Checked first so that an unknown school fails before any template work is done.
        if (!await _db.Schools.AnyAsync(s => s.Id == schoolId, cancellationToken))
            return Result<GradingSystemDto>.Failure("School not found.");

        // Templates are global, so this lookup is by id alone.
        var template = await _db.GradingSystemTemplates
            .Include(t => t.Scales)
            .FirstOrDefaultAsync(t => t.Id == templateId, cancellationToken);
        if (template is null) return Result<GradingSystemDto>.Failure("Grading system template not found.");

        // Compares lowercased names, so a template called "Standard" is refused when the school
        // already has "standard", including one the school created itself.
        if (await _db.GradingSystems.AnyAsync(
                s => s.SchoolId == schoolId && s.Name.ToLower() == template.Name.ToLower(), cancellationToken))
            return Result<GradingSystemDto>.Failure("This grading system is already set up for the school.");

        var hasDefault = await _db.GradingSystems.AnyAsync(s => s.SchoolId == schoolId && s.IsDefault, cancellationToken);

        var system = new GradingSystem
        {
            SchoolId = schoolId,
            Name = template.Name,
            Type = template.Type,
            Description = template.Description,
            IsSystem = true,
            IsDefault = !hasDefault || template.IsDefault,
            Config = template.Config,
            Scales = template.Scales.Select(s => new GradingScale
            {
                SchoolId = schoolId,
                Grade = s.Grade,
                MinScore = s.MinScore,
                MaxScore = s.MaxScore,
                Remark = s.Remark,
                Interpretation = s.Interpretation,
                Order = s.Order
            }).ToList()
        };

        _db.GradingSystems.Add(system);
        // The new system is unsaved, so the ClearDefaultsAsync query can only find existing
        // defaults, and the save below writes the insert and the demotions together.
        if (system.IsDefault) await ClearDefaultsAsync(schoolId, system.Id, cancellationToken);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<GradingSystemDto>.Success(Map(system));
    }

    public async Task<Result<GradingSystemDto>> CreateAsync(Guid schoolId, CreateGradingSystemRequest request, CancellationToken cancellationToken = default)
    {
        if (!await _db.Schools.AnyAsync(s => s.Id == schoolId, cancellationToken))
            return Result<GradingSystemDto>.Failure("School not found.");

        // Trimmed before the duplicate check and before storing, so " Primary " clashes with an
        // existing "primary".
        var name = request.Name.Trim();
        if (await _db.GradingSystems.AnyAsync(
                s => s.SchoolId == schoolId && s.Name.ToLower() == name.ToLower(), cancellationToken))
            return Result<GradingSystemDto>.Failure("A grading system with this name already exists.");

        // First grading system for a school is forced into the default slot.
        var hasDefault = await _db.GradingSystems.AnyAsync(s => s.SchoolId == schoolId && s.IsDefault, cancellationToken);

        var system = new GradingSystem
        {
            SchoolId = schoolId,
            Name = name,
            Type = request.Type?.Trim(),
            Description = request.Description?.Trim(),
            IsDefault = request.IsDefault || !hasDefault,
            IsSystem = false,
            Config = request.Config,
            Scales = BuildScales(schoolId, request.Scales)
        };

        _db.GradingSystems.Add(system);
        // A request with IsDefault set demotes the school's current default here.
        if (system.IsDefault) await ClearDefaultsAsync(schoolId, system.Id, cancellationToken);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<GradingSystemDto>.Success(Map(system));
    }

    public async Task<Result<GradingSystemDto>> UpdateAsync(Guid schoolId, Guid id, UpdateGradingSystemRequest request, CancellationToken cancellationToken = default)
    {
        var system = await _db.GradingSystems.Include(s => s.Scales)
            .FirstOrDefaultAsync(s => s.Id == id && s.SchoolId == schoolId, cancellationToken);
        if (system is null) return Result<GradingSystemDto>.Failure("Grading system not found.");
        // Copies made from templates are read-only.
        if (system.IsSystem) return Result<GradingSystemDto>.Failure("System grading systems cannot be edited.");

        var name = request.Name.Trim();
        // Excludes this system's own id, so saving it under its unchanged name passes.
        if (await _db.GradingSystems.AnyAsync(
                s => s.SchoolId == schoolId && s.Id != id && s.Name.ToLower() == name.ToLower(), cancellationToken))
            return Result<GradingSystemDto>.Failure("A grading system with this name already exists.");

        system.Name = name;
        system.Type = request.Type?.Trim();
        system.Description = request.Description?.Trim();
        system.Config = request.Config;
        system.UpdatedAt = DateTimeOffset.UtcNow;

        // Replace the scale bands wholesale.
        _db.GradingScales.RemoveRange(system.Scales);
        // Every old band is deleted and a new set inserted, even when a band is unchanged.
        system.Scales = BuildScales(schoolId, request.Scales);
        _db.GradingScales.AddRange(system.Scales);

        // This step only promotes. Sending IsDefault false for the current default leaves it
        // default, because demoting it here would leave the school with no default.
        if (request.IsDefault && !system.IsDefault)
        {
            system.IsDefault = true;
            await ClearDefaultsAsync(schoolId, system.Id, cancellationToken);
        }

        await _db.SaveChangesAsync(cancellationToken);
        return Result<GradingSystemDto>.Success(Map(system));
    }

    public async Task<Result<GradingSystemDto>> SetDefaultAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        // Scales are loaded only so that Map can return them.
        var system = await _db.GradingSystems.Include(s => s.Scales)
            .FirstOrDefaultAsync(s => s.Id == id && s.SchoolId == schoolId, cancellationToken);
        if (system is null) return Result<GradingSystemDto>.Failure("Grading system not found.");

        system.IsDefault = true;
        system.UpdatedAt = DateTimeOffset.UtcNow;
        // Running this on a system that is already default finds no other defaults and changes
        // only UpdatedAt.
        await ClearDefaultsAsync(schoolId, system.Id, cancellationToken);

        await _db.SaveChangesAsync(cancellationToken);
        return Result<GradingSystemDto>.Success(Map(system));
    }

    public async Task<Result> DeleteAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        var system = await _db.GradingSystems.FirstOrDefaultAsync(s => s.Id == id && s.SchoolId == schoolId, cancellationToken);
        if (system is null) return Result.Failure("Grading system not found.");
        if (system.IsSystem) return Result.Failure("System grading systems cannot be deleted.");
        // The default cannot be removed directly; another system must be promoted through
        // SetDefaultAsync first, which keeps a default in place.
        if (system.IsDefault) return Result.Failure("Set another grading system as default before deleting this one.");

        _db.GradingSystems.Remove(system);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Loads the school's other default systems as tracked entities and clears their flag in
    /// memory. Nothing is written until the caller's SaveChangesAsync runs.
    /// </summary>
    private async Task ClearDefaultsAsync(Guid schoolId, Guid keepId, CancellationToken cancellationToken)
    {
        var others = await _db.GradingSystems
            .Where(s => s.SchoolId == schoolId && s.Id != keepId && s.IsDefault)
            .ToListAsync(cancellationToken);
        foreach (var other in others) other.IsDefault = false;
    }

    /// <summary>
    /// Grade is trimmed without a null check, while Remark and Interpretation may be null and stay
    /// null. Order comes from the input rather than from the band's position in the list.
    /// </summary>
    private static List<GradingScale> BuildScales(Guid schoolId, List<GradingScaleInput> inputs) =>
        inputs.Select(s => new GradingScale
        {
            SchoolId = schoolId,
            Grade = s.Grade.Trim(),
            MinScore = s.MinScore,
            MaxScore = s.MaxScore,
            Remark = s.Remark?.Trim(),
            Interpretation = s.Interpretation?.Trim(),
            Order = s.Order
        }).ToList();

    /// <summary>
    /// Bands are sorted by Order, so the DTO does not depend on load or insert order. OrderBy is
    /// stable, so bands with equal Order keep the order in which they were loaded.
    /// </summary>
    private static GradingSystemDto Map(GradingSystem s) => new()
    {
        Id = s.Id,
        Name = s.Name,
        Type = s.Type,
        Description = s.Description,
        IsDefault = s.IsDefault,
        IsSystem = s.IsSystem,
        Config = s.Config,
        CreatedAt = s.CreatedAt,
        Scales = s.Scales.OrderBy(x => x.Order).Select(x => new GradingScaleDto
        {
            Id = x.Id,
            Grade = x.Grade,
            MinScore = x.MinScore,
            MaxScore = x.MaxScore,
            Remark = x.Remark,
            Interpretation = x.Interpretation,
            Order = x.Order
        }).ToList()
    };
}

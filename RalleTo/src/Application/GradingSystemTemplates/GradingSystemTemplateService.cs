/*
 * Reads, creates, updates and deletes grading system templates and their scale rows through the
 * application database context, returning DTOs or Result failures. Writes trim text input and
 * reject a name that matches another template ignoring case. They rebuild scales from request
 * inputs through BuildScales, and every response is shaped by Map, which sorts scales by Order.
 * When a write sets IsDefault, ClearDefaultsAsync unsets the flag on other stored templates, so
 * the same SaveChangesAsync call commits both changes.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Grading;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.GradingSystemTemplates;

public class GradingSystemTemplateService : IGradingSystemTemplateService
{
    private readonly IApplicationDbContext _db;

    public GradingSystemTemplateService(IApplicationDbContext db)
    {
        _db = db;
    }

    public async Task<IReadOnlyList<GradingSystemTemplateDto>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        // Read-only query. Booleans sort false before true, so descending order puts default
        // templates first, then the rest alphabetically by name.
        var templates = await _db.GradingSystemTemplates
            .AsNoTracking()
            .Include(t => t.Scales)
            .OrderByDescending(t => t.IsDefault)
            .ThenBy(t => t.Name)
            .ToListAsync(cancellationToken);

        return templates.Select(Map).ToList();
    }

    public async Task<Result<GradingSystemTemplateDto>> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var template = await _db.GradingSystemTemplates
            .AsNoTracking()
            .Include(t => t.Scales)
            .FirstOrDefaultAsync(t => t.Id == id, cancellationToken);

        if (template == null)
            return Result<GradingSystemTemplateDto>.Failure("Grading system template not found.");

        return Result<GradingSystemTemplateDto>.Success(Map(template));
    }

    public async Task<Result<GradingSystemTemplateDto>> CreateAsync(
        CreateGradingSystemTemplateRequest request,
        CancellationToken cancellationToken = default)
    {
        var name = request.Name.Trim();

        // Both sides are lowercased and the request name is trimmed first, so " letters " collides
        // with a stored "Letters".
        var nameTaken = await _db.GradingSystemTemplates
            .AnyAsync(t => t.Name.ToLower() == name.ToLower(), cancellationToken);

        if (nameTaken)
            return Result<GradingSystemTemplateDto>.Failure("A grading system template with this name already exists.");

        var template = new GradingSystemTemplate
        {
            Name = name,
            Type = request.Type?.Trim(),
            Description = request.Description?.Trim(),
            IsDefault = request.IsDefault,
            IsSystem = false,
            Config = request.Config,
            Scales = BuildScales(request.Scales)
        };

        _db.GradingSystemTemplates.Add(template);

        // Clearing runs before the save, so the other templates' flags and the new template are
        // written in the one SaveChangesAsync below.
        if (request.IsDefault)
            await ClearDefaultsAsync(template.Id, cancellationToken);

        await _db.SaveChangesAsync(cancellationToken);
        return Result<GradingSystemTemplateDto>.Success(Map(template));
    }

    public async Task<Result<GradingSystemTemplateDto>> UpdateAsync(
        Guid id,
        UpdateGradingSystemTemplateRequest request,
        CancellationToken cancellationToken = default)
    {
        // Loaded with tracking, so the property changes below are persisted by SaveChangesAsync
        // without an explicit Update call.
        var template = await _db.GradingSystemTemplates
            .Include(t => t.Scales)
            .FirstOrDefaultAsync(t => t.Id == id, cancellationToken);

        if (template == null)
            return Result<GradingSystemTemplateDto>.Failure("Grading system template not found.");

        var name = request.Name.Trim();

        // The template itself is excluded, so keeping its current name, or changing only its case,
        // does not count as taken.
        var nameTaken = await _db.GradingSystemTemplates
            .AnyAsync(t => t.Id != id && t.Name.ToLower() == name.ToLower(), cancellationToken);

        if (nameTaken)
            return Result<GradingSystemTemplateDto>.Failure("A grading system template with this name already exists.");

        template.Name = name;
        template.Type = request.Type?.Trim();
        template.Description = request.Description?.Trim();
        template.IsDefault = request.IsDefault;
        template.Config = request.Config;
        template.UpdatedAt = DateTimeOffset.UtcNow;

        // Scales are replaced wholesale rather than matched: old rows are deleted and new ones
        // inserted. Scale Ids returned by earlier reads no longer exist after an update.
        _db.GradingScaleTemplates.RemoveRange(template.Scales);
        template.Scales = BuildScales(request.Scales);
        _db.GradingScaleTemplates.AddRange(template.Scales);

        if (request.IsDefault)
            await ClearDefaultsAsync(template.Id, cancellationToken);

        await _db.SaveChangesAsync(cancellationToken);
        return Result<GradingSystemTemplateDto>.Success(Map(template));
    }

    public async Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var template = await _db.GradingSystemTemplates
            .FirstOrDefaultAsync(t => t.Id == id, cancellationToken);

        if (template == null)
            return Result.Failure("Grading system template not found.");

        // Templates flagged IsSystem are refused here; any other existing template can be removed.
        if (template.IsSystem)
            return Result.Failure("Built-in grading system templates cannot be deleted.");

        _db.GradingSystemTemplates.Remove(template);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    private async Task ClearDefaultsAsync(Guid keepId, CancellationToken cancellationToken)
    {
        // This query is tracked, so the IsDefault changes below are written by the caller's
        // SaveChangesAsync; nothing is saved here.
        var others = await _db.GradingSystemTemplates
            .Where(t => t.Id != keepId && t.IsDefault)
            .ToListAsync(cancellationToken);

        foreach (var t in others)
            t.IsDefault = false;
    }

    /// <summary>
    /// Trims Grade, leaves a null Remark or Interpretation as null, and copies the scores and Order
    /// unchanged.
    /// </summary>
    private static List<GradingScaleTemplate> BuildScales(List<GradingScaleInput> inputs) =>
        inputs.Select(s => new GradingScaleTemplate
        {
            Grade = s.Grade.Trim(),
            MinScore = s.MinScore,
            MaxScore = s.MaxScore,
            Remark = s.Remark?.Trim(),
            Interpretation = s.Interpretation?.Trim(),
            Order = s.Order
        }).ToList();

    /// <summary>
    /// Scales come out ascending by Order whatever their stored order; for example, Orders 3, 1, 2
    /// are returned as 1, 2, 3.
    /// </summary>
    private static GradingSystemTemplateDto Map(GradingSystemTemplate t) => new()
    {
        Id = t.Id,
        Name = t.Name,
        Type = t.Type,
        Description = t.Description,
        IsDefault = t.IsDefault,
        IsSystem = t.IsSystem,
        Config = t.Config,
        CreatedAt = t.CreatedAt,
        Scales = t.Scales.OrderBy(s => s.Order).Select(s => new GradingScaleDto
        {
            Id = s.Id,
            Grade = s.Grade,
            MinScore = s.MinScore,
            MaxScore = s.MaxScore,
            Remark = s.Remark,
            Interpretation = s.Interpretation,
            Order = s.Order
        }).ToList()
    };
}

/*
 * Provides create, read, update and delete for subject templates through the application database
 * context, returning Result wrappers instead of throwing on not-found or duplicate names. Create
 * and update both trim the name and turn a blank code into null before saving. Both also reject a
 * name that matches another template's name case-insensitively. Every operation returns entities
 * through Map, so callers only ever see SubjectTemplateDto.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;


namespace RalleTo.Application.SubjectTemplates;

/// <summary>
/// Input for CreateAsync; the name is trimmed and a blank code becomes null before storage.
/// </summary>
public record CreateSubjectTemplateRequest
{
    public string Name { get; init; } = string.Empty;
    public string? Code { get; init; }
    public bool IsCore { get; init; }
}

public record UpdateSubjectTemplateRequest
{
    public string Name { get; init; } = string.Empty;
    public string? Code { get; init; }
    public bool IsCore { get; init; }
}

/// <summary>
/// Read model returned by every service method; it carries CreatedAt but not UpdatedAt.
/// </summary>
public record SubjectTemplateDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Code { get; init; }
    public bool IsCore { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

public class SubjectTemplateService : ISubjectTemplateService
{
    private readonly IApplicationDbContext _db;

    public SubjectTemplateService(IApplicationDbContext db) => _db = db;

    public async Task<Result<SubjectTemplateDto>> CreateAsync(CreateSubjectTemplateRequest request, CancellationToken cancellationToken = default)
    {
        // Trimming before the duplicate check makes "  Maths " and "Maths" count as the same name.
        var name = request.Name.Trim();
        // A code of null, empty or only spaces, such as "   ", is stored as null rather than as an
        // empty string.
        var code = string.IsNullOrWhiteSpace(request.Code) ? null : request.Code.Trim();

        // Lower-casing both sides makes the match case-insensitive, so an existing "MATHS" blocks
        // a new "maths".
        var exists = await _db.SubjectTemplates.AnyAsync(t => t.Name.ToLower() == name.ToLower(), cancellationToken);
        if (exists)
            return Result<SubjectTemplateDto>.Failure("A subject template with this name already exists.");

        var template = new SubjectTemplate { Name = name, Code = code, IsCore = request.IsCore };
        _db.SubjectTemplates.Add(template);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<SubjectTemplateDto>.Success(Map(template));
    }

    public async Task<IReadOnlyList<SubjectTemplateDto>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        // The rows are read-only here, so they are loaded without change tracking and sorted by
        // name.
        var items = await _db.SubjectTemplates
            .AsNoTracking()
            .OrderBy(t => t.Name)
            .ToListAsync(cancellationToken);
        return items.Select(Map).ToList();
    }

    public async Task<Result<SubjectTemplateDto>> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Returns a failure result instead of null when no template has this id.
        var t = await _db.SubjectTemplates.AsNoTracking().FirstOrDefaultAsync(t => t.Id == id, cancellationToken);
        if (t is null) return Result<SubjectTemplateDto>.Failure("Subject template not found.");
        return Result<SubjectTemplateDto>.Success(Map(t));
    }

    public async Task<Result<SubjectTemplateDto>> UpdateAsync(Guid id, UpdateSubjectTemplateRequest request, CancellationToken cancellationToken = default)
    {
        // Loaded with tracking so that the property changes below are persisted by
        // SaveChangesAsync.
        var template = await _db.SubjectTemplates.FirstOrDefaultAsync(t => t.Id == id, cancellationToken);
        if (template is null) return Result<SubjectTemplateDto>.Failure("Subject template not found.");

        var name = request.Name.Trim();
        // The template being edited is excluded, so saving it under its own name, or with only a
        // case change, is not a duplicate.
        var duplicate = await _db.SubjectTemplates.AnyAsync(t => t.Id != id && t.Name.ToLower() == name.ToLower(), cancellationToken);
        if (duplicate) return Result<SubjectTemplateDto>.Failure("A subject template with this name already exists.");

        template.Name = name;
        template.Code = string.IsNullOrWhiteSpace(request.Code) ? null : request.Code.Trim();
        template.IsCore = request.IsCore;
        // UpdatedAt is set only here and is not exposed by Map.
        template.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);
        return Result<SubjectTemplateDto>.Success(Map(template));
    }

    public async Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var template = await _db.SubjectTemplates.FirstOrDefaultAsync(t => t.Id == id, cancellationToken);
        // Deleting an id that does not exist returns a failure result instead of throwing.
        if (template is null) return Result.Failure("Subject template not found.");

        _db.SubjectTemplates.Remove(template);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Copies the entity fields into the DTO; UpdatedAt is left out.
    /// </summary>
    private static SubjectTemplateDto Map(SubjectTemplate t) => new()
    {
        Id = t.Id,
        Name = t.Name,
        Code = t.Code,
        IsCore = t.IsCore,
        CreatedAt = t.CreatedAt
    };
}

/*
 * Manages one school's fee categories: create, paged search, lookup by id, update, delete and an
 * unpaged name list. Every query filters by schoolId, so an id belonging to another school reads
 * as not found. Create and update trim the name and refuse a case-insensitive duplicate within the
 * school, and both store a blank or whitespace description as null. Delete is refused while any
 * fee template references the category. Results leave through Map or a select projection, never as
 * entities.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.FeeCategories;

public class FeeCategoryService : IFeeCategoryService
{
    private readonly IApplicationDbContext _db;

    public FeeCategoryService(IApplicationDbContext db) => _db = db;

    public async Task<Result<FeeCategoryDto>> CreateAsync(Guid schoolId, CreateFeeCategoryRequest request, CancellationToken cancellationToken = default)
    {
        // Trimming before the duplicate check makes " Tuition " collide with an existing
        // "tuition".
        var name = request.Name.Trim();

        var exists = await _db.FeeCategories
            .AnyAsync(c => c.SchoolId == schoolId && c.Name.ToLower() == name.ToLower(), cancellationToken);
        if (exists) return Result<FeeCategoryDto>.Failure("A fee category with this name already exists.");

        // The description is trimmed, and a whitespace-only one is saved as null rather than an
        // empty string.
        var category = new FeeCategory
        {
            SchoolId = schoolId,
            Name = name,
            Description = string.IsNullOrWhiteSpace(request.Description) ? null : request.Description.Trim()
        };
        _db.FeeCategories.Add(category);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<FeeCategoryDto>.Success(Map(category));
    }

    public async Task<PagedResult<FeeCategoryDto>> GetAllAsync(Guid schoolId, int page = 1, int pageSize = 20, string? search = null, CancellationToken cancellationToken = default)
    {
        // A page below 1 becomes 1, and pageSize is held to 1..100, so 500 becomes 100 and 0
        // becomes 1.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = _db.FeeCategories.Where(c => c.SchoolId == schoolId);
        if (!string.IsNullOrWhiteSpace(search))
        {
            var pattern = SearchPattern.Contains(search);
            // The match ignores case, and backslash is passed as the escape character for the
            // pattern.
            query = query.Where(c => EF.Functions.ILike(c.Name, pattern, "\\"));
        }

        // The count runs on the filtered query before paging, so TotalCount covers every match,
        // not just this page.
        var total = await query.CountAsync(cancellationToken);
        // Newest first; for example, page 3 with pageSize 20 skips 40 rows and takes 20.
        var items = await query.OrderByDescending(c => c.CreatedAt)
            .Skip((page - 1) * pageSize).Take(pageSize)
            .ToListAsync(cancellationToken);

        return new PagedResult<FeeCategoryDto>
        {
            Items = items.Select(Map).ToList(),
            Page = page, PageSize = pageSize, TotalCount = total
        };
    }

    public async Task<Result<FeeCategoryDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        var category = await _db.FeeCategories.AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == id && c.SchoolId == schoolId, cancellationToken);
        return category is null ? Result<FeeCategoryDto>.Failure("Fee category not found.") : Result<FeeCategoryDto>.Success(Map(category));
    }

    public async Task<Result<FeeCategoryDto>> UpdateAsync(Guid schoolId, Guid id, UpdateFeeCategoryRequest request, CancellationToken cancellationToken = default)
    {
        // The entity is tracked here, unlike GetByIdAsync, so the field changes below are written
        // by SaveChangesAsync.
        var category = await _db.FeeCategories.FirstOrDefaultAsync(c => c.Id == id && c.SchoolId == schoolId, cancellationToken);
        if (category is null) return Result<FeeCategoryDto>.Failure("Fee category not found.");

        var name = request.Name.Trim();
        // Excluding this category's own id lets an update keep its current name, or change only
        // its casing.
        var exists = await _db.FeeCategories
            .AnyAsync(c => c.SchoolId == schoolId && c.Id != id && c.Name.ToLower() == name.ToLower(), cancellationToken);
        if (exists) return Result<FeeCategoryDto>.Failure("A fee category with this name already exists.");

        category.Name = name;
        category.Description = string.IsNullOrWhiteSpace(request.Description) ? null : request.Description.Trim();
        category.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        return Result<FeeCategoryDto>.Success(Map(category));
    }

    public async Task<Result> DeleteAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        var category = await _db.FeeCategories.FirstOrDefaultAsync(c => c.Id == id && c.SchoolId == schoolId, cancellationToken);
        if (category is null) return Result.Failure("Fee category not found.");

        // The school check already passed on the fetched category, so matching templates by
        // category id alone is enough.
        var inUse = await _db.FeeTemplates.AnyAsync(t => t.FeeCategoryId == id, cancellationToken);
        if (inUse) return Result.Failure("Cannot delete a fee category that has fee templates tied to it.");

        _db.FeeCategories.Remove(category);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Unpaged and sorted by name, it selects only Id and Name in the query itself.
    /// </summary>
    public async Task<List<FeeCategorySelectDto>> GetSelectAsync(Guid schoolId, CancellationToken cancellationToken = default) =>
        await _db.FeeCategories.Where(c => c.SchoolId == schoolId)
            .OrderBy(c => c.Name)
            .Select(c => new FeeCategorySelectDto { Id = c.Id, Name = c.Name })
            .ToListAsync(cancellationToken);

    private static FeeCategoryDto Map(FeeCategory c) => new()
    {
        Id = c.Id, Name = c.Name, Description = c.Description, CreatedAt = c.CreatedAt
    };
}

/*
 * Manages inventory categories for one school at a time, and every category lookup filters by the
 * schoolId the caller passes. Create and update trim the name, reject blank names, and reject a
 * name that matches another category in the same school regardless of case before saving. Delete
 * refuses while any item still points at the category. Listing pages and optionally searches by
 * name. Two lookups return lightweight id/name entries or the distinct variant sizes already used
 * in a category. All full DTOs come from one shared mapper.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Inventory;

public class InventoryCategoryService : IInventoryCategoryService
{
    /// <summary>
    /// Database context shared by every method; each write path ends with its own SaveChangesAsync
    /// call.
    /// </summary>
    private readonly IApplicationDbContext _db;

    public InventoryCategoryService(IApplicationDbContext db)
    {
        _db = db;
    }

    public async Task<Result<InventoryCategoryDto>> CreateAsync(Guid schoolId, CreateInventoryCategoryRequest request, CancellationToken cancellationToken = default)
    {
        // Null becomes empty before trimming, so a missing name and "   " both fail the next
        // check; the trimmed value is what gets stored.
        var name = (request.Name ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(name)) return Result<InventoryCategoryDto>.Failure("Category name is required.");

        // Both sides are lowercased, so "Shirts" clashes with an existing "shirts" in the same
        // school, while other schools may reuse the name freely.
        var exists = await _db.InventoryCategories.AnyAsync(
            c => c.SchoolId == schoolId && c.Name.ToLower() == name.ToLower(), cancellationToken);
        if (exists) return Result<InventoryCategoryDto>.Failure("An inventory category with this name already exists.");

        // A blank or whitespace description is stored as null, and a non-blank one is trimmed.
        var category = new InventoryCategory
        {
            SchoolId = schoolId,
            Name = name,
            Description = string.IsNullOrWhiteSpace(request.Description) ? null : request.Description.Trim()
        };
        _db.InventoryCategories.Add(category);
        await _db.SaveChangesAsync(cancellationToken);

        return Result<InventoryCategoryDto>.Success(Map(category));
    }

    public async Task<PagedResult<InventoryCategoryDto>> GetAllAsync(Guid schoolId, int page = 1, int pageSize = 20, string? search = null, CancellationToken cancellationToken = default)
    {
        // Out-of-range paging is coerced rather than rejected: page 0 becomes 1, pageSize 500
        // becomes 100 and pageSize 0 becomes 1.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = _db.InventoryCategories.Where(c => c.SchoolId == schoolId);

        if (!string.IsNullOrWhiteSpace(search))
        {
            // SearchPattern.Contains builds the pattern, and PostgreSQL ILIKE matches it
            // case-insensitively with backslash as the escape character, so escaped wildcard
            // characters in the pattern match literally.
            var pattern = SearchPattern.Contains(search);
            query = query.Where(c => EF.Functions.ILike(c.Name, pattern, "\\"));
        }

        // Counted on the filtered query before Skip/Take, so the total covers all matches, not
        // just this page.
        var totalCount = await query.CountAsync(cancellationToken);
        // Ordering by name before paging keeps pages consistent; for example, page 3 with pageSize
        // 20 skips 40 rows and takes up to 20.
        var items = await query
            .OrderBy(c => c.Name)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        return new PagedResult<InventoryCategoryDto>
        {
            Items = items.Select(Map).ToList(),
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }

    public async Task<Result<InventoryCategoryDto>> UpdateAsync(Guid schoolId, Guid id, UpdateInventoryCategoryRequest request, CancellationToken cancellationToken = default)
    {
        // Matching on both id and schoolId means an id belonging to another school is reported as
        // not found.
        var category = await _db.InventoryCategories.FirstOrDefaultAsync(c => c.Id == id && c.SchoolId == schoolId, cancellationToken);
        if (category == null) return Result<InventoryCategoryDto>.Failure("Inventory category not found.");

        var name = (request.Name ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(name)) return Result<InventoryCategoryDto>.Failure("Category name is required.");

        // Excluding this category's own id lets a save that keeps the name, or only changes its
        // case, pass the duplicate check.
        var exists = await _db.InventoryCategories.AnyAsync(
            c => c.SchoolId == schoolId && c.Id != id && c.Name.ToLower() == name.ToLower(), cancellationToken);
        if (exists) return Result<InventoryCategoryDto>.Failure("An inventory category with this name already exists.");

        category.Name = name;
        category.Description = string.IsNullOrWhiteSpace(request.Description) ? null : request.Description.Trim();
        category.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);
        return Result<InventoryCategoryDto>.Success(Map(category));
    }

    public async Task<Result> DeleteAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        var category = await _db.InventoryCategories.FirstOrDefaultAsync(c => c.Id == id && c.SchoolId == schoolId, cancellationToken);
        if (category == null) return Result.Failure("Inventory category not found.");

        // Items are checked by CategoryId alone; the category is already confirmed to belong to
        // this school, so any linked item blocks the delete.
        var hasItems = await _db.InventoryItems.AnyAsync(i => i.CategoryId == id, cancellationToken);
        if (hasItems) return Result.Failure("Cannot delete a category that has items in it.");

        _db.InventoryCategories.Remove(category);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Returns every category of the school unpaged, projected to id and name and ordered by name.
    /// </summary>
    public async Task<List<InventoryCategorySelectDto>> GetSelectAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        return await _db.InventoryCategories
            .Where(c => c.SchoolId == schoolId)
            .OrderBy(c => c.Name)
            .Select(c => new InventoryCategorySelectDto { Id = c.Id, Name = c.Name })
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Returns the distinct sizes already used by variants of items in this category,
    /// so the variant form can offer size suggestions consistent with the category.
    /// </summary>
    public async Task<List<string>> GetKnownSizesAsync(Guid schoolId, Guid categoryId, CancellationToken cancellationToken = default)
    {
        // Null and empty sizes are dropped, repeats collapse through Distinct, and the result is
        // sorted before materialising.
        return await _db.InventoryItemVariants
            .Where(v => v.Item.SchoolId == schoolId && v.Item.CategoryId == categoryId && v.Size != null && v.Size != "")
            .Select(v => v.Size!)
            .Distinct()
            .OrderBy(s => s)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Shared projection used by create, update and list, so they all return the same DTO shape.
    /// </summary>
    private static InventoryCategoryDto Map(InventoryCategory c) => new()
    {
        Id = c.Id,
        Name = c.Name,
        Description = c.Description,
        CreatedAt = c.CreatedAt
    };
}

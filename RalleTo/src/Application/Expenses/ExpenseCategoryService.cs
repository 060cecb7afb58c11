/*
 * Manages a school's expense categories: create, paged and searchable listing, update, delete, and
 * a short list for pickers. Each public method takes the school id and filters on it, so one
 * school never reads or changes another's rows. Create and update both trim the name and check for
 * a case-insensitive clash among the school's categories before saving through the shared database
 * context. Returned categories are shaped by one private mapper. Two validators hold the length
 * rules for the create and update requests.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Expenses;

public class ExpenseCategoryService : IExpenseCategoryService
{
    private readonly IApplicationDbContext _db;

    public ExpenseCategoryService(IApplicationDbContext db)
    {
        _db = db;
    }

    public async Task<Result<ExpenseCategoryDto>> CreateAsync(Guid schoolId, CreateExpenseCategoryRequest request, CancellationToken cancellationToken = default)
    {
        // Trimming first means " Fuel " and "Fuel" are checked and stored as the same name.
        var name = request.Name.Trim();
        // Both sides are lowercased, so "fuel" clashes with an existing "Fuel"; only this school's
        // rows are searched, so two schools may use the same name.
        var exists = await _db.ExpenseCategories
            .AnyAsync(c => c.SchoolId == schoolId && c.Name.ToLower() == name.ToLower(), cancellationToken);

        if (exists)
            return Result<ExpenseCategoryDto>.Failure(["An expense category with this name already exists."]);

        // A blank or whitespace-only description is stored as null rather than as an empty string.
        var category = new ExpenseCategory
        {
            SchoolId = schoolId,
            Name = name,
            Description = string.IsNullOrWhiteSpace(request.Description) ? null : request.Description.Trim()
        };

        _db.ExpenseCategories.Add(category);
        await _db.SaveChangesAsync(cancellationToken);

        return Result<ExpenseCategoryDto>.Success(Map(category));
    }

    public async Task<PagedResult<ExpenseCategoryDto>> GetAllAsync(Guid schoolId, int page = 1, int pageSize = 20, string? search = null, CancellationToken cancellationToken = default)
    {
        // Out-of-range paging is corrected rather than rejected: for example, page 0 becomes 1,
        // pageSize 500 becomes 100 and pageSize 0 becomes 1.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = _db.ExpenseCategories.Where(c => c.SchoolId == schoolId);

        if (!string.IsNullOrWhiteSpace(search))
        {
            var pattern = SearchPattern.Contains(search);
            // ILike is PostgreSQL's case-insensitive LIKE, and the third argument makes backslash
            // the escape character for the pattern built above.
            query = query.Where(c => EF.Functions.ILike(c.Name, pattern, "\\"));
        }

        // The count runs on the filtered query before Skip and Take, so TotalCount covers every
        // match, not just this page.
        var total = await query.CountAsync(cancellationToken);
        // Sorting by name comes before paging so that pages follow one order; page 3 with pageSize
        // 20 skips 40 rows and returns rows 41 to 60.
        var items = await query
            .OrderBy(c => c.Name)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        return new PagedResult<ExpenseCategoryDto>
        {
            Items = items.Select(Map).ToList(),
            Page = page,
            PageSize = pageSize,
            TotalCount = total
        };
    }

    public async Task<Result<ExpenseCategoryDto>> UpdateAsync(Guid schoolId, Guid id, UpdateExpenseCategoryRequest request, CancellationToken cancellationToken = default)
    {
        // Matching on both id and school means an id from another school yields "not found".
        var category = await _db.ExpenseCategories
            .FirstOrDefaultAsync(c => c.Id == id && c.SchoolId == schoolId, cancellationToken);

        if (category is null)
            return Result<ExpenseCategoryDto>.Failure(["Expense category not found."]);

        var name = request.Name.Trim();
        // The category's own row is excluded, so keeping its name or changing only its case, as in
        // "fuel" to "Fuel", is allowed.
        var duplicate = await _db.ExpenseCategories
            .AnyAsync(c => c.SchoolId == schoolId && c.Id != id && c.Name.ToLower() == name.ToLower(), cancellationToken);

        if (duplicate)
            return Result<ExpenseCategoryDto>.Failure(["An expense category with this name already exists."]);

        category.Name = name;
        category.Description = string.IsNullOrWhiteSpace(request.Description) ? null : request.Description.Trim();
        // UpdatedAt is stamped here when an update is saved.
        category.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);
        return Result<ExpenseCategoryDto>.Success(Map(category));
    }

    public async Task<Result> DeleteAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        var category = await _db.ExpenseCategories
            .FirstOrDefaultAsync(c => c.Id == id && c.SchoolId == schoolId, cancellationToken);

        if (category is null)
            return Result.Failure(["Expense category not found."]);

        // Any expense recorded against the category blocks deletion, and this runs only after the
        // category has been confirmed to belong to this school.
        var hasExpenses = await _db.Expenses.AnyAsync(e => e.ExpenseCategoryId == id, cancellationToken);
        if (hasExpenses)
            return Result.Failure(["Cannot delete a category that has expenses recorded against it."]);

        _db.ExpenseCategories.Remove(category);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Returns only Id and Name for every category of the school, sorted by name and without
    /// paging.
    /// </summary>
    public async Task<List<ExpenseCategorySelectDto>> GetSelectAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        return await _db.ExpenseCategories
            .Where(c => c.SchoolId == schoolId)
            .OrderBy(c => c.Name)
            .Select(c => new ExpenseCategorySelectDto { Id = c.Id, Name = c.Name })
            .ToListAsync(cancellationToken);
    }

    private static ExpenseCategoryDto Map(ExpenseCategory c) => new()
    {
        Id = c.Id,
        Name = c.Name,
        Description = c.Description,
        CreatedAt = c.CreatedAt
    };
}

public class CreateExpenseCategoryRequestValidator : AbstractValidator<CreateExpenseCategoryRequest>
{
    public CreateExpenseCategoryRequestValidator()
    {
        // NotEmpty rejects null, empty and whitespace-only names, and the 100-character limit is
        // measured before the service trims the name.
        RuleFor(x => x.Name).NotEmpty().MaximumLength(100);
        // A null description passes, since MaximumLength checks only a value that is present.
        RuleFor(x => x.Description).MaximumLength(500);
    }
}

public class UpdateExpenseCategoryRequestValidator : AbstractValidator<UpdateExpenseCategoryRequest>
{
    public UpdateExpenseCategoryRequestValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(100);
        RuleFor(x => x.Description).MaximumLength(500);
    }
}

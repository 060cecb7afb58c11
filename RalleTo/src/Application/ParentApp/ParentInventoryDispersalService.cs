/*
 * Returns a parent's view of inventory issued to one student. Access is checked first, which
 * yields the student's school. Then the newest issued records for that school and student are
 * projected into ParentInventoryDispersalDto rows and wrapped in a success Result.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.ParentApp;

/// <summary>
/// Inventory items dispersed (issued) to a student, newest first. Read-only; scoped to the student's own school.
/// </summary>
public class ParentInventoryDispersalService : IParentInventoryDispersalService
{
    private readonly IApplicationDbContext _db;
    public ParentInventoryDispersalService(IApplicationDbContext db) { _db = db; }

    public async Task<Result<List<ParentInventoryDispersalDto>>> GetForStudentAsync(
        Guid parentId, Guid studentId, CancellationToken cancellationToken = default)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, parentId, studentId, cancellationToken);
        // A null school id from the guard is reported only as "Student not found.", and no records
        // are queried.
        if (schoolId == null)
            return Result<List<ParentInventoryDispersalDto>>.Failure(new[] { "Student not found." });

        var rows = await _db.InventoryDispersalRecords.AsNoTracking()
            .Where(d => d.SchoolId == schoolId && d.RecipientStudentId == studentId)
            .OrderByDescending(d => d.IssuedAt)
            .Take(50)
            .Select(d => new ParentInventoryDispersalDto
            {
                Id = d.Id,
                ItemName = d.Variant.Item.Name,
                VariantLabel = d.Variant.Label,
                Size = d.Variant.Size,
                Quantity = d.Quantity,
                IssuedAt = d.IssuedAt,
                Reference = d.Reference
            })
            .ToListAsync(cancellationToken);

        return Result<List<ParentInventoryDispersalDto>>.Success(rows);
    }
}

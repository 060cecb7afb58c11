using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Enums;
using EvvoRix.DTOs.Parent;

namespace RalleTo.Application.Parents;

public partial class ParentService(IApplicationDbContext db) : IParentService
{
    public async Task<Result<ParentDto>> GetByIdAsync(Guid schoolId, Guid parentId, CancellationToken ct = default)
    {
        // Filtering on both id and school keeps a parent from another school unreachable,
        // reporting it as not found.
        var p = await db.Parents.FirstOrDefaultAsync(x => x.Id == parentId && x.SchoolId == schoolId, ct);
        if (p is null) return Result<ParentDto>.Fail("Parent not found.");
        return Result<ParentDto>.Ok(Map(p));
    }
}

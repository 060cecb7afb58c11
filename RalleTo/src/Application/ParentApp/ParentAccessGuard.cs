using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.ParentApp;

/// <summary>
/// Shared authorization gate for parent-facing services: the parent must be
/// linked to the student, and the student's school must be active with the
/// parent portal enabled in its effective limits.
/// Returns the child's SchoolId on success, or null on any failure.
/// </summary>
public static class ParentAccessGuard
{
    public static async Task<Guid?> AuthorizeAsync(
        IApplicationDbContext db, Guid parentId, Guid studentId,
        CancellationToken cancellationToken)
    {
        // The link check comes first so a parent learns nothing about a student they are not
        // linked to.
        var isLinked = await db.ParentStudents.AnyAsync(
            l => l.ParentId == parentId && l.StudentId == studentId,
            cancellationToken);
        if (!isLinked) return null;

        var student = await db.Students.FirstOrDefaultAsync(
            s => s.Id == studentId, cancellationToken);
        if (student is null) return null;

        // PlanRef is loaded because GetEffectiveLimits reads it to decide whether the parent
        // portal is enabled.
        var school = await db.Schools.Include(s => s.PlanRef)
            .FirstOrDefaultAsync(s => s.Id == student.SchoolId, cancellationToken);
        // An inactive school blocks access even when its plan enables the portal.
        if (school is null || !school.IsActive
            || !school.GetEffectiveLimits().ParentPortalEnabled)
            return null;

        return student.SchoolId;
    }
}

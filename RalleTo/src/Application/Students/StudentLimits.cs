using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;

namespace RalleTo.Application.Students;

/// <summary>
/// The student roll a plan's MaxActiveStudents limit is measured against.
/// </summary>
public static class StudentLimits
{
    /// <summary>
    /// Students of the school who are not archived.
    /// </summary>
    public static Task<int> CountOnRollAsync(IApplicationDbContext db, Guid schoolId, CancellationToken cancellationToken = default) =>
        db.Students.CountAsync(s => s.SchoolId == schoolId && !s.IsArchived, cancellationToken);
}

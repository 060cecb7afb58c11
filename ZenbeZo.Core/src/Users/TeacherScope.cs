using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using ZenbeZo.Core.Data;

namespace ZenbeZo.Core.Users;

/// <summary>
/// The rules that narrow a teacher to what they were given. A teacher is a person with teaching
/// assignments; Owners and people without assignments are not narrowed. Class teachers mark
/// attendance and write remarks for their class; class and subject teachers enter marks for the
/// subjects they take and read the remarks of their classes.
/// </summary>
public static class TeacherScope
{
    /// <summary>The person's assignments, or null when the rules do not apply to them.</summary>
    public static async Task<IReadOnlyList<LiteTeacherAssignment>?> LoadAsync(LiteDbContext db, SchoolUser user,
        CancellationToken cancellationToken = default)
    {
        if (user.Role == SchoolUserRole.SchoolAdmin)
        {
            return null;
        }

        var mine = await db.LiteTeacherAssignments.AsNoTracking()
            .Where(a => a.SchoolUserId == user.Id)
            .ToListAsync(cancellationToken);

        return mine.Count == 0 ? null : mine;
    }

    public static bool Allows(IReadOnlyList<LiteTeacherAssignment> mine, TeacherArea area, Guid classRoomId, Guid? subjectId)
    {
        var inClass = mine.Where(a => a.ClassRoomId == classRoomId).ToList();

        return area switch
        {
            TeacherArea.Attendance or TeacherArea.RemarksWrite =>
                inClass.Any(a => a.Kind == LiteTeacherAssignment.ClassTeacher),
            TeacherArea.RemarksRead => inClass.Count > 0,
            TeacherArea.Marks => subjectId is null
                ? inClass.Count > 0
                : inClass.Any(a => a.AllSubjects || a.SubjectId == subjectId),
            _ => false,
        };
    }
}

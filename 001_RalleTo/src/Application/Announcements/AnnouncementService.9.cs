using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using RalleTo.Application.Common;
using Microsoft.EntityFrameworkCore;

namespace RalleTo.Application.Announcements;

public partial class AnnouncementService : IAnnouncementService
{
    public async Task<IQueryable<Announcement>> GetStudentAnnouncementsQueryAsync(Guid studentId, Guid schoolId, CancellationToken cancellationToken = default)
    {
        // A student outside the given school is never found, so one school can't read another's
        // announcements by guessing a student id.
        var student = await _db.Students
            .Where(s => s.Id == studentId && s.SchoolId == schoolId)
            .Select(s => new { s.CurrentClassId })
            .FirstOrDefaultAsync(cancellationToken);
            
        // Callers get null, not an empty query, when the student isn't found; check for it before
        // composing.
        if (student == null) return null!;
        
        return _db.Announcements.Where(a =>
            a.SchoolId == schoolId &&
            a.IsActive &&
            (
                a.TargetType == AnnouncementTargetType.AllParents ||
                (a.TargetType == AnnouncementTargetType.SpecificClass && a.ClassRoomId == student.CurrentClassId) ||
                (a.TargetType == AnnouncementTargetType.SpecificStudent && a.StudentIds.Contains(studentId))
            )
        );
    }
}

using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Timetables;

public partial class TimetableService : ITimetableService
{
    /// <summary>
    /// Returns only groups of the given school, ordered by name; an unknown school yields an empty
    /// list, not an error.
    /// </summary>
    public async Task<List<TimetablePeriodGroupDto>> GetTimetablePeriodGroupsAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        return await _db.TimetablePeriodGroups
            .Where(g => g.SchoolId == schoolId)
            .OrderBy(g => g.Name)
            .Select(g => new TimetablePeriodGroupDto
            {
                Id = g.Id,
                Name = g.Name,
                ClassRoomCount = _db.ClassRooms.Count(c => c.TimetablePeriodGroupId == g.Id)
            })
            .ToListAsync(cancellationToken);
    }
}

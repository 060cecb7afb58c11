/*
 * Names a school's set of timetable periods, reached through Periods.
 */
namespace RalleTo.Domain.Entities;

public class TimetablePeriodGroup : BaseEntity
{
    public Guid SchoolId { get; set; }
    public required string Name { get; set; }

    public ICollection<TimetablePeriod> Periods { get; set; } = [];
}

/*
 * Places one class subject into a class's timetable for a term, at a weekday and period, with an
 * optional room label.
 */
namespace RalleTo.Domain.Entities;

public class TimetableSlot : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid TermId { get; set; }
    public Term Term { get; set; } = null!;
    public Guid ClassRoomId { get; set; }
    public ClassRoom ClassRoom { get; set; } = null!;
    /// <summary>0 = Sunday, 1 = Monday … 6 = Saturday, matching <see cref="System.DayOfWeek"/>.</summary>
    public int DayOfWeek { get; set; }
    /// <summary>
    /// The period carries the start and end times and whether teaching can be scheduled in it.
    /// </summary>
    public Guid TimetablePeriodId { get; set; }
    public TimetablePeriod TimetablePeriod { get; set; } = null!;
    public Guid ClassSubjectId { get; set; }
    public ClassSubject ClassSubject { get; set; } = null!;
    public string? RoomLabel { get; set; }
}

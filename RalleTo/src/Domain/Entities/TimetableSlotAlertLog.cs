/*
 * Records a timetable slot and the calendar date an alert was logged for it.
 */
namespace RalleTo.Domain.Entities;

public class TimetableSlotAlertLog : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid TimetableSlotId { get; set; }
    public TimetableSlot TimetableSlot { get; set; } = null!;
    public DateOnly Date { get; set; }
}

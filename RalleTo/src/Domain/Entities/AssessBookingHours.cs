namespace RalleTo.Domain.Entities;

/// <summary>
/// One weekly window in which the organization takes bookings; minutes count from local midnight.
/// </summary>
public class AssessBookingHours : BaseEntity
{
    public Guid OrganizationId { get; set; }
    public int DayOfWeek { get; set; }
    public int StartMinute { get; set; }
    public int EndMinute { get; set; }
}

namespace RalleTo.Domain.Entities;

/// <summary>
/// A client's answer to a booking field, with the question's label as it stood when the booking was
/// made.
/// </summary>
public class AssessBookingAnswer : BaseEntity
{
    public Guid BookingId { get; set; }
    public AssessBooking Booking { get; set; } = default!;
    public int SortOrder { get; set; }
    public string Label { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}

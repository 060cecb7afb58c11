namespace RalleTo.Domain.Entities;

/// <summary>
/// One service in a cart. `DurationMinutes`/`BufferMinutes`/`Name` are snapshots of the offer at the time of booking — editing the offer later must never rewrite a committed booking (def. 6.4 checks both).
/// </summary>
public class AssessBookingLine : BaseEntity
{
    /// <summary>
    /// Each line belongs to exactly one booking.
    /// </summary>
    public Guid BookingId { get; set; }
    public AssessBooking Booking { get; set; } = default!;
    /// <summary>
    /// Nullable so the line outlives a deleted offer; Name keeps the label.
    /// </summary>
    public Guid? OfferId { get; set; }

    /// <summary>Snapshot — the offer may be renamed or deleted after the fact.</summary>
    public string Name { get; set; } = string.Empty;

    public int DurationMinutes { get; set; }
    /// <summary>
    /// Buffer is time blocked after the service that the guest does not see as session time.
    /// </summary>
    public int BufferMinutes { get; set; }
    /// <summary>
    /// Price, discount and due-now are per-line minor units; the booking totals add them up.
    /// </summary>
    public long PriceMinor { get; set; }
    public long DiscountMinor { get; set; }
    public long DueNowMinor { get; set; }
    /// <summary>
    /// Marks a line that is a booking fee rather than a service.
    /// </summary>
    public bool IsBookingFee { get; set; }
    /// <summary>
    /// The order the lines are shown on the confirmation.
    /// </summary>
    public int SortOrder { get; set; }
}

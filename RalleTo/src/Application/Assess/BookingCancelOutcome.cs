/*
 * Holds the result of cancelling a booking: its ids, a refund flag and the booking row.
 */
namespace RalleTo.Application.Assess;

public sealed class BookingCancelOutcome
{
    public Guid BookingId { get; init; }
    public Guid OrganizationId { get; init; }
    public bool Refund { get; init; }
    public BookingRowDto Booking { get; init; } = new();
}

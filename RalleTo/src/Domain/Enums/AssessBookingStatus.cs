/*
 * Seven booking states; PendingPayment is value 0 and the default.
 */
namespace RalleTo.Domain.Enums;

public enum AssessBookingStatus
{
    PendingPayment,
    Confirmed,
    Completed,
    NoShow,
    CancelledByClient,
    CancelledByOrganiser,
    Expired,
}

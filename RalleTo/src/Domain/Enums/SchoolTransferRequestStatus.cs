/*
 * Six request states; PendingReview is value 0 and the default.
 */
namespace RalleTo.Domain.Enums;

public enum SchoolTransferRequestStatus
{
    PendingReview,
    Executing,
    Completed,
    PartiallyFailed,
    Failed,
    Cancelled,
}

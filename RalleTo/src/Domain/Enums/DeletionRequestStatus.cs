/*
 * Pending is value 0 and the default; Failed is 4, after Purged.
 */
namespace RalleTo.Domain.Enums;

public enum DeletionRequestStatus
{
    Pending,
    Cancelled,
    Purging,
    Purged,
    Failed,
}

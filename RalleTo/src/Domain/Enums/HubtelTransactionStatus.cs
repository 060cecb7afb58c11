/*
 * Pending is value 0 and the default; Success is 1 and Failed is 2.
 */
namespace RalleTo.Domain.Enums;

public enum HubtelTransactionStatus
{
    Pending,
    Success,
    Failed,
}

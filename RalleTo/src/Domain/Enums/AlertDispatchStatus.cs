/*
 * Dispatch states; Pending is value 0, so an unset status reads as Pending.
 */
namespace RalleTo.Domain.Enums;

public enum AlertDispatchStatus
{
    Pending,
    Sent,
    Failed
}

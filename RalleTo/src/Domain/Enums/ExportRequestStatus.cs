/*
 * Queued is value 0 and the default; Failed is 3.
 */
namespace RalleTo.Domain.Enums;

public enum ExportRequestStatus
{
    Queued,
    Processing,
    Ready,
    Failed,
}

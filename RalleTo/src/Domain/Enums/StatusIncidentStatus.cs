/*
 * Incident progress stages numbered 0 to 3, ending at Resolved.
 */
namespace RalleTo.Domain.Enums;

public enum StatusIncidentStatus
{
    Investigating = 0,
    Identified = 1,
    Monitoring = 2,
    Resolved = 3
}

/*
 * School is value 0 and the default; PlatformDirect is 1.
 */
namespace RalleTo.Domain.Enums;

public enum DeletionRequestOrigin
{
    School,
    PlatformDirect,
}

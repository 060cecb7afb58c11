/*
 * Request body that must supply the caller's current password at initialization.
 */
namespace RalleTo.Application.Schools;

public record RequestAdminContactOldCodeRequest
{
    public required string CurrentPassword { get; init; }
}

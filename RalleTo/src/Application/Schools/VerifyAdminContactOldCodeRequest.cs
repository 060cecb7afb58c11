/*
 * Carries one code string that every initializer must set.
 */
namespace RalleTo.Application.Schools;

public record VerifyAdminContactOldCodeRequest
{
    public required string Code { get; init; }
}

/*
 * Immutable request records carrying passwords, codes and optional new email or phone values;
 * required members must be set in the object initializer, and the others default to null.
 */
namespace RalleTo.Application.Schools;

public record RequestAdminContactNewCodeRequest
{
    public required string CurrentPassword { get; init; }
    /// <summary>
    /// Both new contact values are nullable, and this record does not require either one to be set.
    /// </summary>
    public string? NewEmail { get; init; }
    public string? NewPhone { get; init; }
    public string? AuthorizationToken { get; init; }
}

public record ConfirmAdminContactNewCodeRequest
{
    public required string Code { get; init; }
}

public record ForceSetAdminContactRequest
{
    public required string Password { get; init; }
    public required string Code { get; init; }
    public string? NewEmail { get; init; }
    public string? NewPhone { get; init; }
    public required string VerificationNote { get; init; }
}

public record VerifyIdentityCodeRequest
{
    public required string Code { get; init; }
    /// <summary>
    /// Reason may be left null.
    /// </summary>
    public string? Reason { get; init; }
}

/*
 * Immutable request body with three required, init-only string fields: a password, a code and a
 * verification note.
 */
namespace RennoRex.Controllers.Platform;

public record ExecuteTransferRequest
{
    public required string Password { get; init; }
    public required string Code { get; init; }
    public required string VerificationNote { get; init; }
}

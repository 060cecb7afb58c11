/*
 * Declares login lockout tracking per scope and user: check status, register a failure, clear.
 */
namespace RennoRex.RateLimiting;

public interface ILoginLockoutService
{
    Task<LockoutStatus> CheckAsync(string scope, Guid userId);

    Task<LoginFailureResult?> RegisterFailureAsync(string scope, Guid userId);

    Task ClearAsync(string scope, Guid userId);
}

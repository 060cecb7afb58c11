/*
 * Checks a verification token, with an optional client IP and bypass header, and recognises a
 * bypass value.
 */
namespace EvvoRix.Turnstile;

public interface ITurnstileVerificationService
{
    Task<bool> VerifyAsync(string token, string? remoteIp, string? bypassHeader, CancellationToken cancellationToken = default);

    bool IsBypassSecret(string? bypassHeader);
}

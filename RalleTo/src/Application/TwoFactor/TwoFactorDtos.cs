/*
 * Two-factor shapes for status, authenticator enrollment, login challenges and re-authentication.
 * Enrollment takes two steps: the PendingToken from the first result is sent back with a code in
 * ConfirmEnrollmentRequest, whose result returns the recovery codes.
 */
namespace RalleTo.Application.TwoFactor;

public record TwoFactorStatusDto
{
    public bool Enabled { get; init; }
    public bool Required { get; init; }
}

public record BeginEnrollmentResultDto
{
    public string PendingToken { get; init; } = string.Empty;
    /// <summary>
    /// Secret and OtpauthUri let the user add the account to an authenticator app before
    /// confirming.
    /// </summary>
    public string Secret { get; init; } = string.Empty;
    public string OtpauthUri { get; init; } = string.Empty;
}

public record ConfirmEnrollmentRequest
{
    public string PendingToken { get; init; } = string.Empty;
    public string Code { get; init; } = string.Empty;
}

public record ConfirmEnrollmentResultDto
{
    public List<string> RecoveryCodes { get; init; } = [];
}

/// <summary>
/// Re-confirms the signed-in owner with their password and a current code before a sensitive step.
/// </summary>
public record TwoFactorReauthRequest
{
    public string Password { get; init; } = string.Empty;
    public string Code { get; init; } = string.Empty;
}

/// <summary>
/// Pairs the token from the login step with the code the user enters.
/// </summary>
public record VerifyChallengeRequest
{
    public string ChallengeToken { get; init; } = string.Empty;
    public string Code { get; init; } = string.Empty;
}

public record LoginChallengeResultDto
{
    public string Scheme { get; init; } = string.Empty;
    public Guid OwnerId { get; init; }
    public bool RememberMe { get; init; }
}

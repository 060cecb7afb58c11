/*
 * Holds the inputs for asking for and checking a parent's phone login code. It also holds the
 * result returned when a code is requested. That result carries the outcome, an optional expiry
 * time and an optional wait in seconds before retrying.
 */
using FluentValidation;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Parents;

public record RequestParentOtpRequest
{
    public string PhoneNumber { get; init; } = string.Empty;

    /// <summary>
    /// Optional Turnstile response token.
    /// </summary>
    public string? TurnstileToken { get; init; }
}

public record VerifyParentOtpRequest
{
    public string PhoneNumber { get; init; } = string.Empty;
    public string Code { get; init; } = string.Empty;
    public bool RememberMe { get; init; }
}

public record ParentOtpRequestResultDto
{
    public ParentLoginRequestOutcome Outcome { get; init; }
    public DateTimeOffset? ExpiresAt { get; init; }
    public int? RetryAfterSeconds { get; init; }
}

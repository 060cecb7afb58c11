/*
 * Carries login email and password (both default to empty), a remember-me flag, and an optional
 * slug and Turnstile token, which may be null.
 */
using RalleTo.Application.Accounts;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Accounts;

public record LoginRequest
{
    public string Email { get; init; } = string.Empty;

    public string Password { get; init; } = string.Empty;

    public bool RememberMe { get; init; }

    public string? Slug { get; init; }

    public string? TurnstileToken { get; init; }
}

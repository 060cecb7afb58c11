/*
 * A stored login session. It keeps the token and the refresh token as hashes, each with its own
 * expiry, along with client and device details and an optional impersonating admin id.
 */
namespace RalleTo.Domain.Entities;

public class AuthSession : BaseEntity
{
    public required string TokenHash { get; set; }
    public required string Scheme { get; set; }
    public required Guid UserId { get; set; }
    public DateTimeOffset ExpiresAt { get; set; }

    public string? IpAddress { get; set; }
    public string? Location { get; set; }
    public string? UserAgent { get; set; }
    public string? DeviceName { get; set; }

    public string? RefreshTokenHash { get; set; }

    public DateTimeOffset? RefreshExpiresAt { get; set; }
    /// <summary>
    /// Kept beside the current refresh hash with its own valid-until time, so two refresh hashes
    /// can be on record at once.
    /// </summary>
    public string? PreviousRefreshTokenHash { get; set; }
    public DateTimeOffset? PreviousRefreshValidUntil { get; set; }

    public bool IsPersistent { get; set; }

    public string? Client { get; set; }

    public Guid? ImpersonatedByPlatformAdminId { get; set; }
}

/*
 * Ties one installation to a licence by id. It tracks an optional fingerprint hash and app
 * version, the last check-in time, and whether the activation is still active.
 */
namespace RalleTo.Domain.Entities;

public class LiteActivation : BaseEntity
{
    public Guid LicenceId { get; set; }

    public Guid InstallationId { get; set; }

    public string? FingerprintHash { get; set; }

    public string? AppVersion { get; set; }

    public DateTimeOffset LastCheckInAt { get; set; } = DateTimeOffset.UtcNow;

    public bool IsActive { get; set; } = true;

    public DateTimeOffset? DeactivatedAt { get; set; }
}

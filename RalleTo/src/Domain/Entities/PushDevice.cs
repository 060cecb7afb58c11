/*
 * Registers a push token for a platform. It has nullable owner ids for a school user, a parent or
 * a platform admin, an optional label, a last-seen time that defaults to creation, and an active
 * flag.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class PushDevice : BaseEntity
{
    public Guid? SchoolUserId { get; set; }
    public Guid? ParentId { get; set; }
    public Guid? PlatformAdminId { get; set; }
    public required string FcmToken { get; set; }
    public PushPlatform Platform { get; set; }
    public string? DeviceLabel { get; set; }
    public DateTimeOffset LastSeenAt { get; set; } = DateTimeOffset.UtcNow;
    public bool IsActive { get; set; } = true;
}

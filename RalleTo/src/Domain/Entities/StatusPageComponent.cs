using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// Service shown on the public status page, ordered by DisplayOrder.
/// </summary>
public class StatusPageComponent : BaseEntity
{
    public required string Name { get; set; }
    public string? Description { get; set; }
    public int DisplayOrder { get; set; }

    // Computed columns — auto-derived, never edited directly.
    public string? ComputedStatusKey { get; set; }
    /// <summary>
    /// Used when checking the component's computed status against its update time.
    /// </summary>
    public int? StaleAfterMinutes { get; set; }
    public StatusComponentStatus ComputedStatus { get; set; }
    public DateTimeOffset? ComputedStatusUpdatedAt { get; set; }

    // Manual-override columns — set by a platform admin when an automated signal
    // is wrong or missing; ignored once ManualOverrideExpiresAt passes.
    public StatusComponentStatus? ManualStatusOverride { get; set; }
    public DateTimeOffset? ManualOverrideExpiresAt { get; set; }
    public Guid? ManualOverrideSetByPlatformAdminId { get; set; }

    public bool IsActive { get; set; } = true;

    /// <summary>What the public page and dashboard banner should show. Manual override wins while it's in effect.</summary>
    public StatusComponentStatus EffectiveStatus =>
        ManualStatusOverride is { } o && ManualOverrideExpiresAt is { } exp && exp > DateTimeOffset.UtcNow
            ? o
            : ComputedStatus;
}

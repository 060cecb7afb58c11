/*
 * A status page incident with title, impact, current status and the creating platform admin.
 * StartedAt defaults to construction time, and ResolvedAt stays optional.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class StatusIncident : BaseEntity
{
    public required string Title { get; set; }
    public StatusIncidentImpact Impact { get; set; }
    public StatusIncidentStatus Status { get; set; }
    public DateTimeOffset StartedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset? ResolvedAt { get; set; }
    public Guid CreatedByPlatformAdminId { get; set; }
}

/*
 * One posted update on a status incident, with body text, the status it reports, the posting
 * admin, and a posting time that defaults to now.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class StatusIncidentUpdate : BaseEntity
{
    public Guid StatusIncidentId { get; set; }
    public required string Body { get; set; }
    public StatusIncidentStatus Status { get; set; }
    public DateTimeOffset PostedAt { get; set; } = DateTimeOffset.UtcNow;
    public Guid PostedByPlatformAdminId { get; set; }
}

/*
 * An audit row for a platform admin acting as a school user. It keeps the emails and the school
 * name as text beside the ids, plus the start and expiry times.
 */
namespace RalleTo.Domain.Entities;

public class ImpersonationAudit : BaseEntity
{
    public Guid PlatformAdminId { get; set; }
    public required string PlatformAdminEmail { get; set; }
    public Guid SchoolId { get; set; }
    public required string SchoolName { get; set; }
    public Guid SchoolUserId { get; set; }
    public required string SchoolUserEmail { get; set; }
    public DateTimeOffset StartedAt { get; set; }
    public DateTimeOffset ExpiresAt { get; set; }
}

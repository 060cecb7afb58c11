using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class AssessAiUsage : BaseEntity
{
    /// <summary>
    /// Each row is one spend of AI credits charged to an organization.
    /// </summary>
    public Guid OrganizationId { get; set; }

    /// <summary>`Member` or `Extra` — determines what a refund puts back.</summary>
    public AssessAiCreditSource Source { get; set; }
    public AssessOrganization Organization { get; set; } = default!;
    public Guid? UserId { get; set; }
    public string Feature { get; set; } = "";
    /// <summary>
    /// Defaults to a single credit per task.
    /// </summary>
    public int Credits { get; set; } = 1;

    /// <summary>Set when this task failed and the credit came back.</summary>
    public DateTimeOffset? RefundedAt { get; set; }
}

namespace RalleTo.Domain.Entities;

/// <summary>Append-only record of a sensitive action — who, what, from where. The
/// place to go when a candidate disputes a sitting or an account is compromised.</summary>
public class AssessAuditLog : BaseEntity
{
    /// <summary>Null for platform-wide events (no workspace context, e.g. applications).</summary>
    public Guid? OrganizationId { get; set; }

    /// <summary>`Success` / `Failed` / `Info`.</summary>
    public string Outcome { get; set; } = "Info";
    /// <summary>
    /// Event is a short code for the action; Summary is the readable sentence.
    /// </summary>
    public required string Event { get; set; }
    public required string Summary { get; set; }

    /// <summary>Denormalized at the time of the event, so the trail still reads the
    /// same if the account is later renamed or deleted.</summary>
    public string? ActorEmail { get; set; }
    public string? ActorName { get; set; }
    /// <summary>
    /// Null for an anonymous actor, such as a candidate or a public applicant.
    /// </summary>
    public Guid? ActorUserId { get; set; }

    /// <summary>What the action targeted — e.g. `questionPaper` + its id.</summary>
    public string? TargetType { get; set; }
    public Guid? TargetId { get; set; }
    /// <summary>
    /// Location and address are captured per event so a dispute can show where it came from.
    /// </summary>
    public string? Country { get; set; }
    public string? IpAddress { get; set; }

    /// <summary>Small JSON blob of event-specific detail.</summary>
    public string? Meta { get; set; }
}

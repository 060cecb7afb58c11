namespace RalleTo.Domain.Entities;

/// <summary>
/// One sent SMS, recorded per recipient for counting and billing.
/// </summary>
public class SmsLog : BaseEntity
{
    /// <summary>
    /// Nullable, so a message need not belong to a school.
    /// </summary>
    public Guid? SchoolId { get; set; }
    public required string Recipient { get; set; }
    public required string MessageType { get; set; }
    public DateTimeOffset SentAt { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>Whether this SMS should be charged to the school's pool. False for platform-admin messages.</summary>
    public bool IsBilledToSchool { get; set; }
}

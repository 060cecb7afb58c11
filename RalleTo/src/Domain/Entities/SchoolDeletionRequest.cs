/*
 * Tracks one school's scheduled deletion. It records the origin and the user or admin who
 * requested it, when it is due, and its current status. From there it records either a
 * cancellation (who and when) or a purge approval followed by purge start and finish times. Any
 * failure text goes in FailureReason.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class SchoolDeletionRequest : BaseEntity
{
    public required Guid SchoolId { get; set; }

    public DeletionRequestOrigin Origin { get; set; }

    public Guid? RequestedByUserId { get; set; }

    public Guid? RequestedByAdminId { get; set; }

    public required DateTimeOffset ScheduledDeletionAt { get; set; }

    public DeletionRequestStatus Status { get; set; }

    public Guid? CancelledByUserId { get; set; }

    public Guid? CancelledByAdminId { get; set; }

    public DateTimeOffset? CancelledAt { get; set; }

    public Guid? ApprovedForPurgeByAdminId { get; set; }

    public DateTimeOffset? ApprovedForPurgeAt { get; set; }

    public DateTimeOffset? PurgeStartedAt { get; set; }

    public DateTimeOffset? PurgedAt { get; set; }

    public string? FailureReason { get; set; }
    /// <summary>
    /// The hard-delete request has its own admin and time fields, kept apart from the
    /// purge-approval pair above.
    /// </summary>
    public Guid? HardDeleteRequestedByAdminId { get; set; }
    public DateTimeOffset? HardDeleteRequestedAt { get; set; }
}

using RalleTo.Domain.Enums;

namespace RalleTo.Application.Platform;

/// <summary>
/// Admin-facing row in the school deletion queue (<c>gov.school_deletion_requests</c> + school name).
/// </summary>
public record SchoolDeletionRequestAdminDto
{
    /// <summary>Request id (<c>gov.school_deletion_requests.id</c>).</summary>
    public Guid Id { get; init; }

    /// <summary>Tenant school id.</summary>
    public Guid SchoolId { get; init; }

    /// <summary>School name (joined read).</summary>
    public string SchoolName { get; init; } = string.Empty;

    /// <summary>Who opened the deletion request.</summary>
    public DeletionRequestOrigin Origin { get; init; }

    /// <summary>Deadline before eligible anonymisation.</summary>
    public DateTimeOffset ScheduledDeletionAt { get; init; }

    /// <summary>Current workflow state.</summary>
    public DeletionRequestStatus Status { get; init; }

    /// <summary>Set when parent cancelled before the scheduled time.</summary>
    public DateTimeOffset? CancelledAt { get; init; }

    /// <summary>Set when platform approves / first purge attempt begins.</summary>
    public DateTimeOffset? ApprovedForPurgeAt { get; init; }

    /// <summary>Set when the purge job completes successfully.</summary>
    public DateTimeOffset? PurgedAt { get; init; }

    /// <summary>Row insert time (<c>gov.school_deletion_requests.created_at</c>).</summary>
    public DateTimeOffset CreatedAt { get; init; }

    /// <summary>Non-null when status is <see cref="DeletionRequestStatus.Failed"/>.</summary>
    public string? FailureReason { get; init; }

    /// <summary>Set when a hard delete has been requested for this school.</summary>
    public DateTimeOffset? HardDeleteRequestedAt { get; init; }
}

/*
 * Shapes a school deletion request for callers, with its origin, status, scheduled deletion time
 * and the times it was cancelled, approved for purge and purged, and carries the code that
 * confirms one.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.SchoolDeletion;

public record SchoolDeletionRequestDto
{
    public Guid Id { get; init; }
    public DeletionRequestOrigin Origin { get; init; }
    public DateTimeOffset ScheduledDeletionAt { get; init; }
    public DeletionRequestStatus Status { get; init; }
    public DateTimeOffset? CancelledAt { get; init; }
    public DateTimeOffset? ApprovedForPurgeAt { get; init; }
    public DateTimeOffset? PurgedAt { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

public record ConfirmDeletionRequest
{
    public string Code { get; init; } = string.Empty;
}

/*
 * Shapes for the admin notification feed: each notification carries a read flag that is worked out
 * per admin, and the summary gives the unread count with the admin's last-seen time.
 */
namespace RalleTo.Application.PlatformNotifications;

public record PlatformNotificationDto
{
    public Guid Id { get; init; }
    public string Kind { get; init; } = string.Empty;
    public string Title { get; init; } = string.Empty;
    public string Message { get; init; } = string.Empty;
    public Guid? RelatedEntityId { get; init; }
    public bool IsRead { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

public record PlatformNotificationSummaryDto
{
    public int UnreadCount { get; init; }
    public DateTimeOffset? LastSeenAt { get; init; }
}

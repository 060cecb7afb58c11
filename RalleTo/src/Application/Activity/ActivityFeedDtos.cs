/*
 * Feed rows with a computed read flag, and a summary of the unread count and the user's last-seen
 * time, which is null when never set.
 */
namespace RalleTo.Application.Activity;

public record ActivityLogDto
{
    public Guid Id { get; init; }
    public string ActorName { get; init; } = string.Empty;
    public string Action { get; init; } = string.Empty;
    public string Summary { get; init; } = string.Empty;
    public bool IsRead { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

public record ActivitySummaryDto
{
    public int UnreadCount { get; init; }
    public DateTimeOffset? LastSeenAt { get; init; }
}

/*
 * Raises a platform notification from a kind, title and message, optionally tagged with a related
 * entity id and dedupe key.
 */
namespace RalleTo.Application.PlatformNotifications;

public interface IPlatformNotifier
{
    Task NotifyAsync(
        string kind,
        string title,
        string message,
        Guid? relatedEntityId = null,
        string? dedupeKey = null,
        CancellationToken cancellationToken = default);
}

/*
 * A platform notice with a kind, a title and a message. It can point to a related entity id and
 * carries an optional dedupe key.
 */
namespace RalleTo.Domain.Entities;

public class PlatformNotification : BaseEntity
{
    public required string Kind { get; set; }
    public required string Title { get; set; }
    public required string Message { get; set; }
    public Guid? RelatedEntityId { get; set; }
    public string? DedupeKey { get; set; }
}

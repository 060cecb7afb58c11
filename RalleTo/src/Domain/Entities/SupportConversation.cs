/*
 * A support chat thread for one school user, with an optional title and a last-message time that
 * defaults to creation.
 */
namespace RalleTo.Domain.Entities;

public class SupportConversation : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid SchoolUserId { get; set; }
    public SchoolUser SchoolUser { get; set; } = null!;

    public string? Title { get; set; }
    public DateTimeOffset LastMessageAt { get; set; } = DateTimeOffset.UtcNow;
}

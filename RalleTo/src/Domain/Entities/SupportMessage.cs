/*
 * One message in a support conversation, holding its content and the role that sent it.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class SupportMessage : BaseEntity
{
    public Guid ConversationId { get; set; }
    public SupportConversation Conversation { get; set; } = null!;

    public ChatMessageRole Role { get; set; }
    public required string Content { get; set; }
}

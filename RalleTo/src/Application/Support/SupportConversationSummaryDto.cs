/*
 * Summarises a conversation by id, title and last-message time, which includes its UTC offset.
 */
namespace RalleTo.Application.Support;

public record SupportConversationSummaryDto
{
    public Guid Id { get; init; }

    public string Title { get; init; } = string.Empty;

    public DateTimeOffset LastMessageAt { get; init; }
}

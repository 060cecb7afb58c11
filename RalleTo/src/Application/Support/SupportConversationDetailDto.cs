/*
 * Bundles a conversation's id and title with its messages; the Messages list starts empty rather
 * than null.
 */
namespace RalleTo.Application.Support;

public record SupportConversationDetailDto
{
    public Guid Id { get; init; }

    public string Title { get; init; } = string.Empty;

    public List<SupportMessageDto> Messages { get; init; } = new();
}

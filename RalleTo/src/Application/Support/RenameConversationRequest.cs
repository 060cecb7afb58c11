/*
 * Carries a single new title, which is empty unless set at initialization.
 */
namespace RalleTo.Application.Support;

public record RenameConversationRequest
{
    public string Title { get; init; } = string.Empty;
}

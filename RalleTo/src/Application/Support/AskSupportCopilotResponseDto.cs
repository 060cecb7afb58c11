/*
 * Pairs an answer, empty by default, with a non-nullable conversation id.
 */
namespace RalleTo.Application.Support;

public record AskSupportCopilotResponseDto
{
    public Guid ConversationId { get; init; }

    public string Answer { get; init; } = string.Empty;
}

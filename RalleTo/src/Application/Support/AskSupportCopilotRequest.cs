/*
 * Carries a question, empty by default, plus a nullable conversation id.
 */
namespace RalleTo.Application.Support;

public record AskSupportCopilotRequest
{
    public Guid? ConversationId { get; init; }

    public string Question { get; init; } = string.Empty;
}

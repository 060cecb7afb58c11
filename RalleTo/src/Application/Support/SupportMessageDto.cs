/*
 * Holds one message's text and creation time; IsAssistant set to true marks content from the
 * assistant.
 */
namespace RalleTo.Application.Support;

public record SupportMessageDto
{
    public bool IsAssistant { get; init; }

    public string Content { get; init; } = string.Empty;

    public DateTimeOffset CreatedAt { get; init; }
}

namespace EvvoRix.AI;

/// <summary>
/// One turn in a conversation, in the form a chat transcript is stored as: who said it,
/// and what they said.
/// </summary>
/// <param name="IsAssistant">True for the assistant, false for the person.</param>
public readonly record struct AiChatMessage(bool IsAssistant, string Content);

/// <summary>
/// Narrow seam over the model API so callers and tests do not depend on the SDK's own
/// request and response types. Returns plain text rather than the API's content blocks.
/// </summary>
public interface IAiCompletionClient
{
    /// <summary>
    /// Runs a single turn: a system prompt describing the task, and one user message.
    /// </summary>
    Task<AiCompletionOutcome> CompleteAsync(
        string model,
        string systemPrompt,
        string userPrompt,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Runs one turn over a whole transcript, so a follow-up like "the second one" is
    /// understood against what was just said. The transcript's last turn is the person's.
    /// </summary>
    Task<AiCompletionOutcome> CompleteChatAsync(
        string model,
        string systemPrompt,
        IReadOnlyList<AiChatMessage> messages,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Runs a single turn and streams the reply, handing each piece of text to
    /// <paramref name="onText"/> as it arrives.
    /// </summary>
    Task<AiCompletionOutcome> StreamAsync(
        string model,
        string systemPrompt,
        string userPrompt,
        int maxTokens,
        Func<string, Task> onText,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// The outcome of a completion. A failure is a value rather than a thrown exception at
/// this boundary.
/// </summary>
/// <param name="Succeeded">True when the model returned usable text.</param>
/// <param name="Text">The model's reply, when one was returned.</param>
/// <param name="Error">A description of why the call failed, when it did.</param>
public readonly record struct AiCompletionOutcome(bool Succeeded, string? Text, string? Error);

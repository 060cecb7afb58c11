using RalleTo.Application.Common;
using EvvoRix.AI;

namespace RalleTo.Application.AI;

/// <summary>App-wide Anthropic wrapper for AI drafting.</summary>
public interface IAiCompletionService
{
    /// <summary>Single-turn completion, gated by the feature's enabled key.</summary>
    Task<Result<string>> CompleteAsync(Guid? schoolId, string feature, string enabledKey,
        string systemPrompt, string userPrompt, string requestedBy, CancellationToken cancellationToken = default);

    /// <summary>Streams text deltas to <paramref name="onText"/> and returns the full text.</summary>
    Task<Result<string>> StreamAsync(string feature, string enabledKey, string systemPrompt, string userPrompt,
        string requestedBy, int maxTokens, Func<string, Task> onText, CancellationToken cancellationToken = default,
        string? model = null);

    /// <summary>
    /// Multi-turn, NON-streaming completion: the whole conversation goes in
    /// <paramref name="messages"/>. Same gating as <see cref="CompleteAsync"/>.
    /// </summary>
    Task<Result<string>> CompleteChatAsync(Guid? schoolId, string feature, string enabledKey,
        string systemPrompt, IReadOnlyList<AiChatMessage> messages, string requestedBy,
        CancellationToken cancellationToken = default);
}

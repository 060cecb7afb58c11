using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Support;

/// <summary>
/// Per-user support assistant conversations within a school.
/// </summary>
public interface ISupportCopilotService
{
    /// <summary>A user's conversations, newest first (titles + last-updated, no messages).</summary>
    Task<List<SupportConversationSummaryDto>> ListConversationsAsync(Guid schoolId, Guid schoolUserId, CancellationToken cancellationToken = default);

    /// <summary>One conversation with its full message thread; NotFound if it isn't the caller's.</summary>
    Task<Result<SupportConversationDetailDto>> GetConversationAsync(Guid schoolId, Guid schoolUserId, Guid conversationId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Asks a question as one user. Persists the user's conversation + message server-side, builds
    /// the grounded LLM prompt from that user's recent history + the school's curated help content,
    /// stores the reply, returns the conversation id and, if escalated, a support ticket number.
    /// Pass the conversation id to continue a thread, or omit it to start a new conversation.
    /// </summary>
    Task<Result<AskSupportCopilotResponseDto>> AskAsync(Guid schoolId, Guid schoolUserId, AskSupportCopilotRequest request, string actor, CancellationToken cancellationToken = default);

    /// <summary>Rename one of the caller's conversations; NotFound if it isn't theirs.</summary>
    Task<Result> RenameConversationAsync(Guid schoolId, Guid schoolUserId, Guid conversationId, string title, CancellationToken cancellationToken = default);

    /// <summary>Delete one of the caller's conversations outright; NotFound if it isn't theirs.</summary>
    Task<Result> DeleteConversationAsync(Guid schoolId, Guid schoolUserId, Guid conversationId, CancellationToken cancellationToken = default);
}

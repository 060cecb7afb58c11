/*
 * Log of one AI completion request: prompts, completion or error, success flag and requester.
 */
namespace RalleTo.Domain.Entities;

public class AiCompletionLog : BaseEntity
{
    /// <summary>
    /// Nullable, so an entry need not belong to a school.
    /// </summary>
    public Guid? SchoolId { get; set; }
    public required string Feature { get; set; }
    public required string SystemPrompt { get; set; }
    public required string UserPrompt { get; set; }
    public string? Completion { get; set; }
    public bool Succeeded { get; set; }
    public string? ErrorMessage { get; set; }
    public required string RequestedBy { get; set; }
}

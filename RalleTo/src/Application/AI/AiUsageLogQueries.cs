/*
 * Records for listing AI usage logs: a filter with paging, and a row carrying most log fields
 * except the system prompt, plus a school name.
 */
namespace RalleTo.Application.AI;

public record AiUsageLogQuery
{
    public Guid? SchoolId { get; init; }
    public bool? SucceededOnly { get; init; }
    /// <summary>
    /// Paging defaults to the first page of 20 rows.
    /// </summary>
    public int Page { get; init; } = 1;
    public int PageSize { get; init; } = 20;
}

public record AiUsageLogDto
{
    public Guid Id { get; init; }
    public Guid? SchoolId { get; init; }
    public string SchoolName { get; init; } = string.Empty;
    public string Feature { get; init; } = string.Empty;
    public string UserPrompt { get; init; } = string.Empty;
    public string? Completion { get; init; }
    public bool Succeeded { get; init; }
    public string? ErrorMessage { get; init; }
    public string RequestedBy { get; init; } = string.Empty;
    public DateTimeOffset CreatedAt { get; init; }
}

/*
 * Adds paging, defaulting to page 1 of 25, and optional search.
 */
namespace RalleTo.Application.Assessments;

public record AssessmentRosterQuery : AssessmentContext
{
    public int Page { get; init; } = 1;
    public int PageSize { get; init; } = 25;
    public string? Search { get; init; }
}

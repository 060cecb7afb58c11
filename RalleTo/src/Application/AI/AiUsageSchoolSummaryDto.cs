/*
 * Immutable record of one school's AI call counts, failure count and last call time, set through
 * object initializers.
 */
namespace RalleTo.Application.AI;

public record AiUsageSchoolSummaryDto
{
    public Guid? SchoolId { get; init; }
    /// <summary>
    /// Defaults to an empty string rather than null when an initializer leaves it out.
    /// </summary>
    public string SchoolName { get; init; } = string.Empty;
    public int CallsToday { get; init; }
    public int CallsLast7Days { get; init; }
    public int TotalCalls { get; init; }
    public int FailedCalls { get; init; }
    public DateTimeOffset? LastCallAt { get; init; }
}

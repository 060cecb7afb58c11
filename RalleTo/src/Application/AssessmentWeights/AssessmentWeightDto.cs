/*
 * Carries a school's class and exam weights, with a derived total, and the two scores an upsert
 * request supplies.
 */
namespace RalleTo.Application.AssessmentWeights;

public record AssessmentWeightDto
{
    public Guid Id { get; init; }
    public decimal ClassScore { get; init; }
    public decimal ExamScore { get; init; }
    /// <summary>
    /// Filled by the service as ClassScore plus ExamScore.
    /// </summary>
    public decimal TotalScore { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? UpdatedAt { get; init; }
}

public record UpsertAssessmentWeightRequest
{
    public decimal ClassScore { get; init; }
    public decimal ExamScore { get; init; }
}

/*
 * Shapes a bulk publish exchange: question ids go in, and published questions plus per-id failures
 * with error text come back.
 */
namespace RalleTo.Application.PracticeQuestions;

public record BulkPublishPracticeQuestionsRequest
{
    public List<Guid> Ids { get; init; } = [];
}

public record BulkPublishResultDto
{
    public List<PracticeQuestionDto> Published { get; init; } = [];
    public List<BulkPublishFailureDto> Failures { get; init; } = [];
}

public record BulkPublishFailureDto
{
    public Guid Id { get; init; }
    public string Error { get; init; } = string.Empty;
}

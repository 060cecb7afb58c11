namespace RalleTo.Application.PracticeQuestions;

public record BulkPublishPracticeQuestionsRequest
{
    /// <summary>
    /// Defaults to an empty list rather than null, so an omitted Ids field binds as empty.
    /// </summary>
    public List<Guid> Ids { get; init; } = [];
}

/*
 * Carries the editable fields of a practice question; its id, status, authorship and publish data
 * are not part of this request.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.PracticeQuestions;

public record UpdatePracticeQuestionRequest
{
    public string Subject { get; init; } = string.Empty;
    public PracticeQuestionLevel Level { get; init; }
    public string Topic { get; init; } = string.Empty;
    public PracticeQuestionType Type { get; init; }
    public string QuestionText { get; init; } = string.Empty;
    public List<string>? Options { get; init; }
    public string CorrectAnswer { get; init; } = string.Empty;
    public string? MarkingGuide { get; init; }
}

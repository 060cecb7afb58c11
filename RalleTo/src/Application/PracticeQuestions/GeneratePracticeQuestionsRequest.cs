/*
 * Describes a request to generate practice questions for one subject, level, topic and type,
 * asking for five when Count is unset.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.PracticeQuestions;

public record GeneratePracticeQuestionsRequest
{
    public string Subject { get; init; } = string.Empty;
    public PracticeQuestionLevel Level { get; init; }
    public string Topic { get; init; } = string.Empty;
    public PracticeQuestionType Type { get; init; }
    public int Count { get; init; } = 5;
}

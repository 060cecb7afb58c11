/*
 * Holds the full view of one practice question: its classification, question and answer content,
 * status, whether it is AI generated, and who created and published it and when.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.PracticeQuestions;

public record PracticeQuestionDto
{
    public Guid Id { get; init; }
    public string Subject { get; init; } = string.Empty;
    public PracticeQuestionLevel Level { get; init; }
    public string Topic { get; init; } = string.Empty;
    public PracticeQuestionType Type { get; init; }
    public string QuestionText { get; init; } = string.Empty;
    /// <summary>
    /// May be null, unlike the other content fields, so readers must check it before use.
    /// </summary>
    public List<string>? Options { get; init; }
    public string CorrectAnswer { get; init; } = string.Empty;
    public string? MarkingGuide { get; init; }
    public PracticeQuestionStatus Status { get; init; }
    public bool IsAiGenerated { get; init; }
    public string CreatedBy { get; init; } = string.Empty;
    public DateTimeOffset CreatedAt { get; init; }
    /// <summary>
    /// Nullable, unlike CreatedAt and CreatedBy, so a question without publish details can be
    /// represented.
    /// </summary>
    public DateTimeOffset? PublishedAt { get; init; }
    public string? PublishedBy { get; init; }
}

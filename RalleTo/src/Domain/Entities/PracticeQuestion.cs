/*
 * Stores a practice question by subject, level and topic. It holds the question type, the text, an
 * optional list of options, an answer and a marking guide. A status, an AI-generated flag, the
 * creator, and the publish time and publisher follow its lifecycle.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class PracticeQuestion : BaseEntity
{
    public required string Subject { get; set; }
    public PracticeQuestionLevel Level { get; set; }
    public required string Topic { get; set; }
    public PracticeQuestionType Type { get; set; }
    public required string QuestionText { get; set; }
    public List<string>? Options { get; set; }
    public string? CorrectAnswer { get; set; }
    public string? MarkingGuide { get; set; }
    public PracticeQuestionStatus Status { get; set; }
    public bool IsAiGenerated { get; set; }
    public required string CreatedBy { get; set; }
    public DateTimeOffset? PublishedAt { get; set; }
    public string? PublishedBy { get; set; }
}

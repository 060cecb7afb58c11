/*
 * Holds optional filters for subject, level, topic and status, plus paging that starts at page 1
 * with 20 items per page.
 */
using FluentValidation;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.PracticeQuestions;

public record PracticeQuestionQuery
{
    public string? Subject { get; init; }
    public PracticeQuestionLevel? Level { get; init; }
    public string? Topic { get; init; }
    public PracticeQuestionStatus? Status { get; init; }
    public int Page { get; init; } = 1;
    public int PageSize { get; init; } = 20;
}

namespace RalleTo.Domain.Enums;

/// <summary>
/// Lifecycle of a practice question.
/// </summary>
public enum PracticeQuestionStatus
{
    /// <summary>
    /// Draft is the zero value for new questions.
    /// </summary>
    Draft,
    Published,
    Retired,
}

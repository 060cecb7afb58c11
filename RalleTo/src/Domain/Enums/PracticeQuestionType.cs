namespace RalleTo.Domain.Enums;

/// <summary>
/// Question types supported for practice questions:
/// <see cref="MultipleChoice"/>, <see cref="ShortAnswer"/> and <see cref="Essay"/>.
/// </summary>
public enum PracticeQuestionType
{
    /// <summary>
    /// A subset of the Assess question types, kept as a separate type.
    /// </summary>
    MultipleChoice,
    ShortAnswer,
    Essay,
}

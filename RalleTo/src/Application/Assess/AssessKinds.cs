using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>The form kinds as the API spells them: the <see cref="AssessFormKind"/> names.</summary>
public static class AssessKinds
{
    public const string Quiz = nameof(AssessFormKind.Quiz);
    public const string Survey = nameof(AssessFormKind.Survey);
}

/// <summary>The question types as the API spells them: the <see cref="AssessQuestionType"/> names.</summary>
public static class AssessQuestionTypes
{
    public const string MultipleChoice = nameof(AssessQuestionType.MultipleChoice);
    public const string TrueFalse = nameof(AssessQuestionType.TrueFalse);
    public const string ShortAnswer = nameof(AssessQuestionType.ShortAnswer);
    public const string Essay = nameof(AssessQuestionType.Essay);
    public const string Checkboxes = nameof(AssessQuestionType.Checkboxes);
    public const string Rating = nameof(AssessQuestionType.Rating);
}

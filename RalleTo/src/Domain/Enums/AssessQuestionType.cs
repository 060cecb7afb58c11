/*
 * Thirteen question types; MultipleChoice is value 0 and Matching is 12.
 */
namespace RalleTo.Domain.Enums;

public enum AssessQuestionType
{
    MultipleChoice,
    TrueFalse,
    ShortAnswer,
    Essay,
    Checkboxes,
    Rating,
    Number,
    Date,
    Time,
    Grid,
    FileUpload,
    Ordering,
    Matching,
}

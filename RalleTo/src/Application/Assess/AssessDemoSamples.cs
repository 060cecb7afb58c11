namespace RalleTo.Application.Assess;

/// <summary>
/// The question sets the demo falls back to when the visitor's own text cannot be
/// turned into questions: kill switch off, the provider erroring or returning nothing
/// usable, or the visitor has simply used their allowance today. They are
/// hand-authored and realistic, and every quiz question carries an accepted answer or
/// marks. Flagged Sample on the response so the UI can badge them honestly.
/// </summary>
internal static class AssessDemoSamples
{
    /// <summary>
    /// Options are given last as params; correct is a zero-based index into them, so 2 here picks
    /// the third option.
    /// </summary>
    private static AssessQuestionDto Mc(string text, int correct, string explanation, params string[] options) => new()
    {
        Type = AssessQuestionTypes.MultipleChoice,
        Text = text,
        Options = options,
        CorrectOptionIndex = correct,
        Marks = 1m,
        IsRequired = true,
        Explanation = explanation
    };

    /// <summary>
    /// Each call to For shares these arrays; a caller that mutates a returned question changes it
    /// for every later visitor.
    /// </summary>
    private static readonly AssessQuestionDto[] Quiz =
    [
        Mc("Which planet in our solar system is the largest?", 2,
            "Jupiter is the largest planet, more than twice the mass of all the others combined.",
            "Mars", "Saturn", "Jupiter", "Neptune"),
        new()
        {
            Type = AssessQuestionTypes.TrueFalse,
            Text = "The Great Wall of China is visible from space with the naked eye.",
            CorrectOptionIndex = 1,
            Marks = 1m,
            IsRequired = true,
            Explanation = "This is a common myth. It is not visible to the unaided eye from low Earth orbit."
        },
        Mc("What gas do plants mainly take in for photosynthesis?", 1,
            "Plants take in carbon dioxide and release oxygen during photosynthesis.",
            "Oxygen", "Carbon dioxide", "Nitrogen", "Hydrogen"),
        new()
        {
            Type = AssessQuestionTypes.ShortAnswer,
            Text = "What is the capital city of Kenya?",
            AcceptedAnswers = ["Nairobi"],
            Marks = 1m,
            IsRequired = true,
            Explanation = "Nairobi is the capital and largest city of Kenya."
        },
        new()
        {
            // Essay is the one type with no accepted answers: it is human-graded, so
            // it contributes marks but never an objective score.
            Type = AssessQuestionTypes.Essay,
            Text = "In two or three sentences, explain why reading every day helps you learn.",
            Marks = 3m
        }
    ];

    /// <summary>
    /// Survey questions set no correct answer or marks: nothing here is scored.
    /// </summary>
    private static readonly AssessQuestionDto[] Survey =
    [
        new()
        {
            // IsRequired is set only on the rating; the other survey questions keep the default.
            Type = AssessQuestionTypes.Rating,
            Text = "Overall, how would you rate your experience with us?",
            IsRequired = true
        },
        new()
        {
            Type = AssessQuestionTypes.MultipleChoice,
            Text = "How did you hear about us?",
            Options = ["A friend", "Social media", "Search online", "An event", "Other"]
        },
        new()
        {
            Type = AssessQuestionTypes.Checkboxes,
            Text = "What did you like most?",
            Options = ["Quality", "Price", "Friendly people", "Speed"]
        },
        new()
        {
            Type = AssessQuestionTypes.Essay,
            Text = "What is one thing we could do better?"
        }
    ];

    /// <summary>
    /// The fallback set for the requested kind, with the given notice or the default one.
    /// </summary>
    public static AssessDemoResultDto For(bool survey, string? notice = null) => new()
    {
        Questions = survey ? Survey : Quiz,
        Kind = survey ? AssessKinds.Survey : AssessKinds.Quiz,
        Sample = true,
        Notice = notice ?? "Here is an example of what Renvovex Assess makes. Sign up free to turn your own notes or topic into a quiz."
    };
}

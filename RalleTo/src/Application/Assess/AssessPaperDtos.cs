using System;
using System.Collections.Generic;
using FluentValidation;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Assess;

public class AssessPaperSummaryDto
{
    public Guid Id { get; init; }
    public string Title { get; init; } = string.Empty;

    // "Quiz" (default — legacy forms predate the field and read back as quizzes) or
    // "Survey" (opinion poll that can't be graded). Drives list badges and the landing tab.
    public string Kind { get; init; } = "Quiz";

    public string? Description { get; init; }

    // What a respondent sees when they finish — listed so edit/view can prefill the field.
    public string? CompletionMessage { get; init; }

    public int QuestionCount { get; init; }
    public decimal TotalMarks { get; init; }
    public bool HasImages { get; init; }
    public bool IsPublished { get; init; }
    public bool IsArchived { get; init; }
    public string? CreatedByName { get; init; }
    public string? LastEditedByName { get; init; }
    public DateTimeOffset UpdatedAt { get; init; }

    /// <summary>
    /// LiveSittingCount is presumably a subset of SittingCount.
    /// </summary>
    public int SittingCount { get; init; }
    public int LiveSittingCount { get; init; }
    public DateTimeOffset? LastSittingAt { get; init; }
}

/// <summary>The dashboard's paper list plus the organisation's plan limit, if it has one.</summary>
public class AssessPaperListDto
{
    /// <summary>null on enterprise / unlimited plans.</summary>
    public int? MaxPapers { get; init; }
    public IReadOnlyList<AssessPaperSummaryDto> Papers { get; init; } = Array.Empty<AssessPaperSummaryDto>();
}

public class AssessQuestionDto
{
    /// <summary>
    /// Null marks a question that has not been stored yet, as produced by From and Detached.
    /// </summary>
    public Guid? Id { get; init; }

    // AssessQuestionType as text, so the client never needs a copy of the C# enum.
    public string Type { get; init; } = "MultipleChoice";
    public string Text { get; init; } = string.Empty;
    public decimal Marks { get; init; } = 1;
    public bool IsRequired { get; init; }

    /// <summary>
    /// A new DTO starts with an empty array rather than null, so a client that leaves the field out
    /// gets no options instead of a null reference.
    /// </summary>
    public string[] Options { get; init; } = Array.Empty<string>();
    /// <summary>
    /// Index into Options; it is meaningful only while Options keeps the same order and length.
    /// </summary>
    public int? CorrectOptionIndex { get; init; }
    public string[] AcceptedAnswers { get; init; } = Array.Empty<string>();
    public string? Explanation { get; init; }

    // ---- MultipleSelect / ListSelect ----
    public int[] CorrectIndexes { get; init; } = Array.Empty<int>();

    // ---- Matching ----
    public string[] MatchTargets { get; init; } = Array.Empty<string>();

    // ---- Number ----
    public decimal? NumberAnswer { get; init; }
    /// <summary>
    /// Accepted range around NumberAnswer; null means no tolerance is given.
    /// </summary>
    public decimal? NumberTolerance { get; init; }

    /// <summary>
    /// Stored as its own value alongside Marks, so it can differ from the marks a correct answer
    /// earns.
    /// </summary>
    public decimal PenaltyMarks { get; init; }

    public string? CorrectFeedback { get; init; }
    public string? IncorrectFeedback { get; init; }

    // Section this question sits under — open text that applies to it here. Paper-wide
    // text lives in the description box.
    public string? SectionTitle { get; init; }

    // One question group: every question sharing it is rendered together under one shared
    // title and instructions. Null = standalone question.
    public Guid? GroupId { get; init; }
    public string? GroupTitle { get; init; }
    public string? GroupInstructions { get; init; }

    // Picture URL shown with the question.
    public string? ImageUrl { get; init; }

    // Result bucket this question's marks count toward on the results page.
    public string? Category { get; init; }

    // ---- Answer-driven form paths (conditional branching) ----
    public int? ShowIfPosition { get; set; }
    public int? ShowIfOptionIndex { get; set; }
    public int[]? ShowIfOptionIndexes { get; set; }
    // Multiple-choice only: render as a dropdown.
    public bool AsDropdown { get; set; }
    // Options that end the form for the respondent.
    public int[]? EndsFormOnOptionIndexes { get; set; }

    /// <summary>
    /// Maps a stored question to the editable shape. The Options, AcceptedAnswers, CorrectIndexes
    /// and MatchTargets arrays are assigned by reference, not copied.
    /// </summary>
    public static AssessQuestionDto From(AssessQuestion q)
    {
        // Id is not set here and stays null. Any caller that needs the stored id must assign it
        // separately.
        var dto = new AssessQuestionDto
        {
            Type = q.Type.ToString(),
            Text = q.Text,
            Marks = q.Marks,
            IsRequired = q.IsRequired,
            Options = q.Options,
            CorrectOptionIndex = q.CorrectOptionIndex,
            AcceptedAnswers = q.AcceptedAnswers,
            Explanation = q.Explanation,
            CorrectIndexes = q.CorrectIndexes,
            MatchTargets = q.MatchTargets,
            NumberAnswer = q.NumberAnswer,
            NumberTolerance = q.NumberTolerance,
            PenaltyMarks = q.PenaltyMarks,
            CorrectFeedback = q.CorrectFeedback,
            IncorrectFeedback = q.IncorrectFeedback,
            SectionTitle = q.SectionTitle,
            GroupId = q.GroupId,
            GroupTitle = q.GroupTitle,
            GroupInstructions = q.GroupInstructions,
            ImageUrl = q.ImageUrl,
            Category = q.Category,
            ShowIfPosition = q.ShowIfPosition,
            ShowIfOptionIndex = q.ShowIfOptionIndex,
        };

        // A single index stays null in ShowIfOptionIndexes (we only round-trip it when it names
        // two or more options).
        var showIf = AssessMarking.ParseList(q.ShowIfOptionIndexes);
        // A one-entry list yields null here, so a single-option condition comes back through
        // ShowIfOptionIndex alone and the client never sees the same rule in two fields.
        dto.ShowIfOptionIndexes = showIf != null && showIf.Count > 1 ? showIf.ToArray() : null;
        dto.AsDropdown = q.AsDropdown;
        var endsForm = AssessMarking.ParseList(q.EndsFormOnOptionIndexes);
        // An empty list maps to null rather than an empty array, so "no ending options" always
        // arrives at the client as null.
        dto.EndsFormOnOptionIndexes = endsForm != null && endsForm.Count > 0 ? endsForm.ToArray() : null;
        return dto;
    }

    /// <summary>
    /// Copies every answer and scoring field. With keepPlacement false it drops section, group and
    /// answer-path fields, because ShowIfPosition refers to a position in the source paper and
    /// would point at the wrong question elsewhere. Id is never copied, so the result is treated as
    /// a new question.
    /// </summary>
    public AssessQuestionDto Detached(bool keepPlacement = true) => new()
    {
        Type = Type,
        Text = Text,
        Marks = Marks,
        IsRequired = IsRequired,
        Options = Options,
        CorrectOptionIndex = CorrectOptionIndex,
        AcceptedAnswers = AcceptedAnswers,
        Explanation = Explanation,
        CorrectIndexes = CorrectIndexes,
        MatchTargets = MatchTargets,
        NumberAnswer = NumberAnswer,
        NumberTolerance = NumberTolerance,
        PenaltyMarks = PenaltyMarks,
        CorrectFeedback = CorrectFeedback,
        IncorrectFeedback = IncorrectFeedback,
        SectionTitle = keepPlacement ? SectionTitle : null,
        GroupId = keepPlacement ? GroupId : null,
        GroupTitle = keepPlacement ? GroupTitle : null,
        GroupInstructions = keepPlacement ? GroupInstructions : null,
        ImageUrl = ImageUrl,
        Category = Category,
        ShowIfPosition = keepPlacement ? ShowIfPosition : null,
        ShowIfOptionIndex = keepPlacement ? ShowIfOptionIndex : null,
        ShowIfOptionIndexes = keepPlacement ? ShowIfOptionIndexes : null,
        AsDropdown = AsDropdown,
        EndsFormOnOptionIndexes = keepPlacement ? EndsFormOnOptionIndexes : null,
    };
}

public class AssessPaperDto
{
    public Guid Id { get; init; }
    public string Title { get; init; } = string.Empty;

    // "Quiz" (default — legacy forms predate the field and read back as quizzes) or
    // "Survey" (opinion poll that can't be graded).
    public string Kind { get; init; } = "Quiz";

    public string? Description { get; init; }
    public string? Instructions { get; init; }

    // What a respondent sees when they finish a sitting.
    public string? CompletionMessage { get; init; }

    // Picture at the top of a public fill-in page; null = no header.
    public string? HeaderImageUrl { get; init; }

    public decimal TotalMarks { get; init; }
    public bool IsPublished { get; init; }
    public bool IsArchived { get; init; }

    // Echoed back so two people editing at once can be warned that someone got there first.
    public int Revision { get; init; }

    public string? LastEditedByName { get; init; }
    public DateTimeOffset UpdatedAt { get; init; }

    public IReadOnlyList<AssessQuestionDto> Questions { get; init; } = Array.Empty<AssessQuestionDto>();
}

public class AssessPaperVersionDto
{
    public Guid Id { get; init; }
    public string Title { get; init; } = string.Empty;
    public int Revision { get; init; }
    public DateTimeOffset SavedAt { get; init; }
    public string? SavedByName { get; init; }
    public int QuestionCount { get; init; }
}

/// <summary>Save body.</summary>
public class SaveAssessPaperRequest
{
    public string Title { get; init; } = string.Empty;
    public string Kind { get; init; } = "Quiz";
    public string? Description { get; init; }
    public string? Instructions { get; init; }
    public string? CompletionMessage { get; init; }

    /// <summary>Picture for the top of a public fill-in page — a URL the uploader already returned.</summary>
    public string? HeaderImageUrl { get; init; }
    public List<AssessQuestionDto> Questions { get; init; } = new();

    /// <summary>
    /// The Revision the client last loaded. If it no longer matches, someone else saved in
    /// the meantime and this save is rejected rather than silently overwriting their work.
    /// Null means a fresh form, with nothing to collide with.
    /// </summary>
    public int? ExpectedRevision { get; init; }
}

/// <summary>One call, many papers.</summary>
public class BulkPaperRequest
{
    /// <summary>
    /// Upper limit on Ids per call. Nothing in this class enforces it, so the handler must check
    /// it.
    /// </summary>
    public const int MaxItems = 50;

    /// <summary>publish | unpublish | archive | restore | delete</summary>
    public string Action { get; init; } = string.Empty;
    /// <summary>
    /// Results are reported per id, so one paper failing does not hide the outcome for the others.
    /// </summary>
    public List<Guid> Ids { get; init; } = new();
}

public class BulkPaperItemResultDto
{
    public Guid Id { get; init; }
    public bool Succeeded { get; init; }
    public string? Error { get; init; }
}

public class BulkPaperResultDto
{
    public IReadOnlyList<BulkPaperItemResultDto> Results { get; init; } = Array.Empty<BulkPaperItemResultDto>();
}

/// <summary>Shape limits for a paper save.</summary>
public class SaveAssessPaperRequestValidator : AbstractValidator<SaveAssessPaperRequest>
{
    public const int MaxQuestions = 200;
    public const int MaxOptions = 10;

    public SaveAssessPaperRequestValidator()
    {
        // Description, CompletionMessage and HeaderImageUrl may be null. MaximumLength passes on
        // null, so only Title is required.
        RuleFor(x => x.Title).NotEmpty().MaximumLength(200);
        RuleFor(x => x.Description).MaximumLength(1000);

        // This is the only rule with a custom message; the other rules use FluentValidation's
        // default wording.
        RuleFor(x => x.Instructions).MaximumLength(400)
            .WithMessage("Keep the instructions to 400 characters or fewer.");

        RuleFor(x => x.CompletionMessage).MaximumLength(1000);

        RuleFor(x => x.HeaderImageUrl).MaximumLength(500);

        // Only the question count is limited here. MaxOptions is declared but not enforced by any
        // rule in this validator, and individual question fields have no length rules.
        RuleFor(x => x.Questions)
            .Must(q => q.Count <= MaxQuestions)
            .WithMessage($"A form can have at most {MaxQuestions} questions.");
    }
}

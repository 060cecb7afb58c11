/*
 * Defines the body for saving a sitting and a FluentValidation validator for it. The validator
 * requires a title and a paper id, caps the lengths of the title, completion message and slug, and
 * checks each optional numeric limit only when it has a value. It also caps the extra field list
 * at MaxFields; the mode strings and the switches have no rule.
 */
using FluentValidation;

namespace RalleTo.Application.Assess;

/// <summary>
/// The body used to save a sitting.
/// </summary>
public class SaveAssessSittingRequest
{
    public string Title { get; init; } = string.Empty;

    /// <summary>The paper being sat. Required.</summary>
    public Guid PaperId { get; init; }

    /// <summary>
    /// <c>SeatCodes</c> unless the owner chooses otherwise.
    /// </summary>
    public string AccessMode { get; init; } = "SeatCodes";

    public DateTimeOffset? OpensAt { get; init; }
    public DateTimeOffset? ClosesAt { get; init; }
    /// <summary>
    /// When set, the validator requires 1 to 600; null skips the check.
    /// </summary>
    public int? DurationMinutes { get; init; }
    public Guid? SchoolClassId { get; init; }

    public string? SharedCode { get; init; }
    public int? CodeLength { get; init; }
    public string? CodeStyle { get; init; }
    public int? CodeGuessLimit { get; init; }
    public DateTimeOffset? ResultsReleaseAt { get; init; }
    public bool AllowResume { get; init; }

    public decimal? PriceMajor { get; init; }
    public bool OrganisationPaysFee { get; init; }

    /// <summary>
    /// Both default to true, so a request that leaves them unset collects a name and requires it.
    /// </summary>
    public bool CollectName { get; init; } = true;
    public bool NameRequired { get; init; } = true;

    /// <summary>
    /// Starts empty rather than null, so the count rule passes when no fields are given.
    /// </summary>
    public List<AssessSittingFieldDto> Fields { get; init; } = new();

    public bool CollectEmail { get; init; }
    public bool EmailRequired { get; init; }

    public bool ShuffleQuestions { get; init; }
    public bool ShuffleOptions { get; init; }
    public int? QuestionsPerCandidate { get; init; }
    public bool DrawPerCategory { get; init; }

    public bool RequireFullscreen { get; init; }
    public bool RequireSingleTab { get; init; }
    public bool RequireSafeExamBrowser { get; init; }
    public int? MaxTabSwitches { get; init; }

    public string ResultsVisibility { get; init; } = "ScoreOnly";
    public bool AllowContact { get; init; }
    public bool AllowResultPrint { get; init; }
    public int? MaxResponses { get; init; }
    public bool SendConfirmationEmail { get; init; }

    public bool CertificateEnabled { get; init; }
    public int? PassMarkPercent { get; init; }
    public string? CompletionMessage { get; init; }

    /// <summary>
    /// The display and behaviour switches below default to true, unlike most booleans above, which
    /// default to false.
    /// </summary>
    public string NavigationMode { get; init; } = "OnePage";
    public bool ShowQuestionNumbers { get; init; } = true;
    public bool ShowTimer { get; init; } = true;
    public bool ShowProgressBar { get; init; } = true;
    public bool BlockCopyPaste { get; init; } = true;
    public bool AutoSave { get; init; } = true;

    public bool ShowMarks { get; init; } = true;

    public string PaymentMode { get; init; } = "None";

    public bool UseShortLink { get; init; }
    public string? Slug { get; init; }
}

public class SaveAssessSittingRequestValidator : AbstractValidator<SaveAssessSittingRequest>
{
    public const int MaxFields = 10;

    public SaveAssessSittingRequestValidator()
    {
        RuleFor(x => x.Title).NotEmpty().MaximumLength(200);
        RuleFor(x => x.PaperId).NotEmpty();
        RuleFor(x => x.CompletionMessage).MaximumLength(1000);
        // MaximumLength lets a null Slug pass, so only a supplied slug longer than 63 characters
        // fails.
        RuleFor(x => x.Slug).MaximumLength(63);

        // Each When guard keeps the rule from reading Value on a null; for example, a null
        // DurationMinutes passes, 0 fails and 600 passes.
        When(x => x.DurationMinutes is not null,
            () => RuleFor(x => x.DurationMinutes!.Value).InclusiveBetween(1, 600));
        When(x => x.MaxTabSwitches is not null,
            () => RuleFor(x => x.MaxTabSwitches!.Value).InclusiveBetween(1, 50));
        When(x => x.QuestionsPerCandidate is not null,
            () => RuleFor(x => x.QuestionsPerCandidate!.Value).InclusiveBetween(1, 1000));
        When(x => x.MaxResponses is not null,
            () => RuleFor(x => x.MaxResponses!.Value).InclusiveBetween(1, 100000));
        // A pass mark of 0 is rejected; 1 through 100 passes.
        When(x => x.PassMarkPercent is not null,
            () => RuleFor(x => x.PassMarkPercent!.Value).InclusiveBetween(1, 100));

        // With MaxFields at 10, eleven entries fail with the message "Ask for at most 10 extra
        // details."
        RuleFor(x => x.Fields)
            .Must(f => f.Count <= MaxFields)
            .WithMessage($"Ask for at most {MaxFields} extra details.");
    }
}

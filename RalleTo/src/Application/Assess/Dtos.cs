using RalleTo.Domain.Entities;

namespace RalleTo.Application.Assess;

/// <summary>A row in the sittings list.</summary>
public class AssessSittingSummaryDto
{
    /// <summary>
    /// Identifies the sitting itself. PaperId is a separate field, so several rows can share one
    /// paper.
    /// </summary>
    public Guid Id { get; init; }
    public Guid PaperId { get; init; }
    public string Title { get; init; } = string.Empty;
    /// <summary>The paper's title, so the list can tell sittings of the same paper apart.</summary>
    public string PaperTitle { get; init; } = string.Empty;
    /// <summary>Quiz or Survey.</summary>
    public string PaperKind { get; init; } = "Quiz";
    /// <summary>
    /// Status and AccessMode are plain strings, so callers compare them by exact text.
    /// </summary>
    public string Status { get; init; } = string.Empty;
    public string AccessMode { get; init; } = string.Empty;
    /// <summary>
    /// Both bounds may be null. This type carries no open or close rule of its own.
    /// </summary>
    public DateTimeOffset? OpensAt { get; init; }
    public DateTimeOffset? ClosesAt { get; init; }
    /// <summary>
    /// Null when the sitting gives no duration.
    /// </summary>
    public int? DurationMinutes { get; init; }
    public int Candidates { get; init; }
    /// <summary>
    /// Empty by default, never null, so the list can render it unchecked.
    /// </summary>
    public string Link { get; init; } = string.Empty;
}

/// <summary>
/// The section shown when someone opens Assess: the list of sittings, plus how many sit the plan
/// allows and how many sittings the bin is holding.
/// </summary>
public class AssessSittingListDto
{
    /// <summary>
    /// Defaults to an empty list, so a list with no sittings reaches the caller as empty rather
    /// than null.
    /// </summary>
    public IReadOnlyList<AssessSittingSummaryDto> Sittings { get; init; } = [];
    /// <summary>Null where the plan doesn't cap sittings.</summary>
    public int? MaxSittings { get; init; }
    /// <summary>
    /// A count of binned sittings kept apart from Sittings, so the page can show it without listing
    /// them.
    /// </summary>
    public int InBin { get; init; }
}

/// <summary>A sitting in the bin — recoverable until it's emptied.</summary>
public class AssessDeletedSittingDto
{
    public Guid Id { get; init; }
    public string Title { get; init; } = string.Empty;
    public string PaperTitle { get; init; } = string.Empty;
    /// <summary>
    /// PurgeAt below is the point after which the sitting can no longer be restored.
    /// </summary>
    public DateTimeOffset DeletedAt { get; init; }
    /// <summary>When it'll go for good if nobody restores it.</summary>
    public DateTimeOffset PurgeAt { get; init; }
    /// <summary>
    /// A plain count, set separately from PurgeAt. Nothing in this type keeps the two in step.
    /// </summary>
    public int DaysLeft { get; init; }
    public int Responses { get; init; }
    public int Candidates { get; init; }
}

/// <summary>One identifying field a sitting asks of candidates.</summary>
public class AssessSittingFieldDto
{
    /// <summary>
    /// Nullable, so a field can be carried without an id.
    /// </summary>
    public Guid? Id { get; init; }
    public string Label { get; init; } = string.Empty;
    /// <summary>Text, Number, Phone or Multiple choice.</summary>
    public string Type { get; init; } = "Text";
    public bool IsRequired { get; init; }
    public string? HelpText { get; init; }
    /// <summary>
    /// Empty by default, so a field with no choices still yields an array, never null.
    /// </summary>
    public string[] Options { get; init; } = [];
    /// <summary>For Number fields: the smallest value a candidate may enter.</summary>
    public decimal? MinNumber { get; init; }
    /// <summary>For Number fields: the largest value a candidate may enter.</summary>
    public decimal? MaxNumber { get; init; }
}

/// <summary>Everything a sitting's settings page shows.</summary>
public class AssessSittingDto
{
    public Guid Id { get; init; }
    public Guid PaperId { get; init; }
    public string Title { get; init; } = string.Empty;
    public string PaperTitle { get; init; } = string.Empty;
    /// <summary>Quiz or Survey — comes from the paper the sitting runs.</summary>
    public string PaperKind { get; init; } = "Quiz";
    /// <summary>
    /// Taken from the paper, not from the sitting's own settings.
    /// </summary>
    public int PaperQuestionCount { get; init; }
    public string Status { get; init; } = string.Empty;
    public bool IsPublished { get; init; }

    // Sharing.
    public string AccessMode { get; init; } = string.Empty;
    /// <summary>The access code's size and style.</summary>
    public int CodeLength { get; init; } = 4;
    /// <summary>
    /// With the defaults above, a new sitting's code is 4 characters in the Digits style.
    /// </summary>
    public string CodeStyle { get; init; } = "Digits";
    /// <summary>How many failed code attempts a sitting allows.</summary>
    public int CodeGuessLimit { get; init; } = 10;
    public string Link { get; init; } = string.Empty;
    public string Slug { get; init; } = string.Empty;
    public string ShortLink { get; init; } = string.Empty;
    public string? SharedCode { get; init; }
    public bool UseShortLink { get; init; }

    // Availability and groups.
    public DateTimeOffset? OpensAt { get; init; }
    public DateTimeOffset? ClosesAt { get; init; }
    /// <summary>
    /// Null when the sitting sets no duration.
    /// </summary>
    public int? DurationMinutes { get; init; }
    public Guid? SchoolClassId { get; init; }
    public string? SchoolClassName { get; init; }

    // Results and certificates.
    public DateTimeOffset? ResultsReleaseAt { get; init; }
    /// <summary>
    /// A plain string. The service refuses to print when it equals "Nothing".
    /// </summary>
    public string ResultsVisibility { get; init; } = string.Empty;
    public bool CertificateEnabled { get; init; }
    /// <summary>
    /// Null means the sitting sets no pass line, so shared results report no pass or fail.
    /// </summary>
    public int? PassMarkPercent { get; init; }
    /// <summary>Whether the plan lets this sitting send candidates their confirmation email.</summary>
    public bool ConfirmationEmailsAvailable { get; init; }

    // Taking it.
    public bool AllowResume { get; init; }
    public bool ShowQuestionNumbers { get; init; } = true;
    public bool ShowTimer { get; init; } = true;
    public bool ShowProgressBar { get; init; } = true;
    public string NavigationMode { get; init; } = "OnePage";
    public bool ShuffleQuestions { get; init; }
    public bool ShuffleOptions { get; init; }
    /// <summary>
    /// Null when the sitting sets no per-candidate question count.
    /// </summary>
    public int? QuestionsPerCandidate { get; init; }
    public bool DrawPerCategory { get; init; }
    public bool AutoSave { get; init; } = true;
    public bool ShowMarks { get; init; } = true;

    // Controls.
    public bool RequireFullscreen { get; init; }
    public bool RequireSingleTab { get; init; }
    public bool RequireSafeExamBrowser { get; init; }
    public bool BlockCopyPaste { get; init; }
    public int? MaxTabSwitches { get; init; }
    public bool AllowContact { get; init; }
    public bool AllowResultPrint { get; init; }
    public int? MaxResponses { get; init; }

    // Payment.
    public string PaymentMode { get; init; } = "None";
    /// <summary>
    /// Amounts are in major currency units held as decimal, so they avoid binary rounding drift.
    /// </summary>
    public decimal? PriceMajor { get; init; }
    public bool OrganisationPaysFee { get; init; }
    public decimal? FeeMajor { get; init; }
    public decimal? TotalMajor { get; init; }
    public decimal? CreditMajor { get; init; }
    /// <summary>
    /// Carried next to the amounts, so the settings page can show payment as locked.
    /// </summary>
    public bool PaymentLocked { get; init; }

    // After someone sits it.
    public bool CodesLocked { get; init; }
    /// <summary>True once anyone has sat this sitting.</summary>
    public bool StructureLocked { get; init; }
    public bool SendConfirmationEmail { get; init; }
    public string? CompletionMessage { get; init; }
    /// <summary>
    /// Kept apart from CompletionMessage, so the page can show the paper's message alongside the
    /// sitting's own.
    /// </summary>
    public string? PaperCompletionMessage { get; init; }

    // The details a candidate gives before starting.
    public bool CollectName { get; init; }
    public bool NameRequired { get; init; }
    public bool CollectEmail { get; init; }
    public bool EmailRequired { get; init; }
    /// <summary>
    /// Defaults to empty, so a sitting that asks for no extra details still gives a usable list.
    /// </summary>
    public IReadOnlyList<AssessSittingFieldDto> Fields { get; init; } = [];

    /// <summary>
    /// A count of candidates on the sitting. It is distinct from the attempt-level data on the
    /// settings page.
    /// </summary>
    public int Candidates { get; init; }
}

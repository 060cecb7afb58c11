using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

/// <summary>
/// Public sit surface. Carries no answer keys, correct options or mark scheme.
/// </summary>
public class SitInfoDto
{
    public string OrganisationName { get; init; } = string.Empty;
    public string Title { get; init; } = string.Empty;
    public string FormKind { get; init; } = "Quiz";
    public string Status { get; init; } = string.Empty;
    public bool ShowMarks { get; init; } = true;
    public string AccessMode { get; init; } = string.Empty;
    /// <summary>
    /// Default length of the entry code when the sitting doesn't override it; CodeStyle picks the
    /// character set.
    /// </summary>
    public int CodeLength { get; init; } = 4;
    public string CodeStyle { get; init; } = "Digits";
    public IReadOnlyList<AssessSittingFieldDto> Fields { get; init; } = Array.Empty<AssessSittingFieldDto>();

    // Branding + announcement card + payment.
    public SitPaymentInfoDto Payment { get; init; } = null!;
    public string? LogoUrl { get; init; }
    public string? BannerUrl { get; init; }
    public string? BrandColor { get; init; }
    public bool AllowResume { get; init; }
    public DateTimeOffset? OpensAt { get; init; }
    public DateTimeOffset? ClosesAt { get; init; }
    public int? DurationMinutes { get; init; }
    public int QuestionCount { get; init; }
    public decimal TotalMarks { get; init; }
    public string? Instructions { get; init; }
    public bool AllowContact { get; init; }

    // Participant-details fields: which optional fields to ask / whether they're required.
    public bool AskName { get; init; }
    public bool NameRequired { get; init; }
    public bool AskEmail { get; init; }
    public bool EmailRequired { get; init; }

    // Integrity controls surfaced to the sitter before entry. MaxTabSwitches null = unlimited.
    public bool RequireFullscreen { get; init; }
    public bool RequireSingleTab { get; init; }
    public bool BlockCopyPaste { get; init; }
    public int? MaxTabSwitches { get; init; }

    // Browser lock (SEB). Whether this sitting demands the Safe Exam Browser and whether this
    // sitter is currently running inside one. SebLaunchUrl is the seb:// open-link; SebDownloadUrl
    // is the page a sitter who is not yet in SEB gets sent to.
    public bool RequireSafeExamBrowser { get; set; }
    public bool InSafeExamBrowser { get; set; }
    public string? SebLaunchUrl { get; set; }
    public string? SebDownloadUrl { get; set; }
}

public class SitOptionDto
{
    public int Index { get; init; }
    public string Text { get; init; } = string.Empty;
}

public class SitQuestionDto
{
    public Guid Id { get; init; }
    public string Type { get; init; } = string.Empty;
    public string Text { get; init; } = string.Empty;
    public IReadOnlyList<SitOptionDto> Options { get; init; } = Array.Empty<SitOptionDto>();
    /// <summary>Matching-question columns. Empty otherwise.</summary>
    public IReadOnlyList<SitOptionDto> MatchOptions { get; init; } = Array.Empty<SitOptionDto>();
    public decimal Marks { get; init; }
    public bool IsRequired { get; init; }
    public string? SectionTitle { get; init; }
    public Guid? GroupId { get; init; }
    public string? GroupTitle { get; init; }
    public string? GroupInstructions { get; init; }
    /// <summary>Optional question image.</summary>
    public string? ImageUrl { get; init; }
    /// <summary>Show-if: gate this question on earlier question <c>ShowIfQuestionId</c>'s answer
    /// being <c>ShowIfOptionIndex</c> or one of <c>ShowIfOptionIndexes</c>. All null/empty = always shown.</summary>
    public Guid? ShowIfQuestionId { get; init; }
    /// <summary>
    /// ShowIfOptionIndex and ShowIfOptionIndexes can both be set; the gate matches either one, so
    /// neither should be dropped when mapping.
    /// </summary>
    public int? ShowIfOptionIndex { get; init; }
    public IReadOnlyList<int> ShowIfOptionIndexes { get; init; } = Array.Empty<int>();
    /// <summary>End-the-form: choosing one of these options on this question ends the sitting.
    /// Empty = no end condition.</summary>
    public IReadOnlyList<int> EndsFormOnOptionIndexes { get; init; } = Array.Empty<int>();
    /// <summary>Render this single-choice question as a dropdown instead of radios.</summary>
    public bool AsDropdown { get; init; }
}

public class SitSavedAnswerDto
{
    public Guid QuestionId { get; init; }
    /// <summary>
    /// Null for free-text answers; Text carries those instead.
    /// </summary>
    public int? SelectedOptionIndex { get; init; }
    public string? Text { get; init; }
}

/// <summary>Released-answers config + a candidate's own marks.</summary>
public record SitResultDto
{
    /// <summary>How much of the result the sitter may see.</summary>
    public string Visibility { get; init; } = string.Empty;
    public string? Message { get; init; }
    public DateTimeOffset? ReleasesAt { get; init; }
    public IReadOnlyList<SitReviewDto> Review { get; init; } = Array.Empty<SitReviewDto>();
    public bool CanPrint { get; init; }
    /// <summary>A certificate is being offered on the sitter page.</summary>
    public bool CertificateAvailable { get; init; }
    public Guid? ShareId { get; init; }
    /// <summary>The candidate's awarded marks. Null when no score has been produced.</summary>
    public decimal? Score { get; init; }
    public decimal? MaxScore { get; init; }
    public decimal? Percent { get; init; }
    /// <summary>Marking for this candidate hasn't finished yet.</summary>
    public bool MarkingInProgress { get; init; }
}

/// <summary>Per-question review line on the candidate's own result.</summary>
public class SitReviewDto
{
    public Guid QuestionId { get; init; }
    public string Text { get; init; } = string.Empty;
    public string Type { get; init; } = string.Empty;
    public decimal Marks { get; init; }
    /// <summary>
    /// Null while unmarked, so a zero here is a real awarded mark rather than a pending one.
    /// </summary>
    public decimal? Awarded { get; init; }
    /// <summary>Label of the sitter's chosen answer, if any.</summary>
    public string? YourAnswer { get; init; }
    public string? CorrectAnswer { get; init; }
    public string? Explanation { get; init; }
    /// <summary>Per-question comment left by the marker.</summary>
    public string? Feedback { get; init; }
}

/// <summary>
/// Public shared result: the candidate's name and score, never a question or an answer key.
/// </summary>
public class AssessResultShareDto
{
    public bool Found { get; init; }
    public string OrganisationName { get; init; } = string.Empty;
    public string CandidateName { get; init; } = string.Empty;
    public string SittingTitle { get; init; } = string.Empty;
    public decimal Score { get; init; }
    public decimal MaxScore { get; init; }
    public decimal Percent { get; init; }
    /// <summary>
    /// Null means no pass decision applies to this sitting, which is different from false (a fail).
    /// </summary>
    public bool? Passed { get; init; }
    public bool Certificate { get; init; }
    /// <summary>The sitting's brand colour.</summary>
    public string? BrandColor { get; init; }
}

/// <summary>Verify a certificate: just enough to confirm it's genuine.</summary>
public class AssessCertificateVerifyDto
{
    public bool Found { get; init; }
    public string OrganisationName { get; init; } = string.Empty;
    public string CandidateName { get; init; } = string.Empty;
    public string SittingTitle { get; init; } = string.Empty;
    /// <summary>
    /// Percent, IssuedOn and Reference are preformatted strings, so the verify page shows them as
    /// given and does no number or date formatting.
    /// </summary>
    public string Percent { get; init; } = string.Empty;
    public string IssuedOn { get; init; } = string.Empty;
    public string Reference { get; init; } = string.Empty;
    public string? BrandColor { get; init; }
}

public class SitAttemptDto
{
    public string Title { get; init; } = string.Empty;
    public string OrganisationName { get; init; } = string.Empty;
    public string FormKind { get; init; } = "Quiz";
    public string State { get; init; } = string.Empty;
    public bool AutoSave { get; init; } = true;
    public bool ShowMarks { get; init; } = true;
    public string NavigationMode { get; init; } = string.Empty;

    // Everything needed for the sit page to render and run.
    public string? LogoUrl { get; init; }
    public string? BannerUrl { get; init; }
    public string? BrandColor { get; init; }
    public bool AllowResume { get; init; }
    /// <summary>
    /// Same as SitInfoDto.Payment: no default exists, so construction has to supply it.
    /// </summary>
    public SitPaymentInfoDto Payment { get; init; } = null!;
    /// <summary>Why this submit happened. Null when not submitted.</summary>
    public string? SubmitReason { get; init; }
    /// <summary>Server's UTC now at the moment of this response.</summary>
    public DateTimeOffset ServerNow { get; init; }
    /// <summary>End-of-sit moment (UTC), or null for an untimed sitting.</summary>
    public DateTimeOffset? DeadlineAt { get; init; }
    /// <summary>The sitting's full duration in seconds (null when untimed).</summary>
    public int? TotalSeconds { get; init; }
    public bool RequireFullscreen { get; init; }
    public bool BlockCopyPaste { get; init; }
    public bool ShowQuestionNumbers { get; init; }
    public bool ShowTimer { get; init; }
    public bool ShowProgressBar { get; init; }
    public int? MaxTabSwitches { get; init; }
    /// <summary>Tab switches recorded against this sitter's attempt.</summary>
    public int TabSwitches { get; init; }
    public string? Instructions { get; init; }
    public SitResultDto? Result { get; init; }
    public IReadOnlyList<SitQuestionDto> Questions { get; init; } = Array.Empty<SitQuestionDto>();
    public IReadOnlyList<SitSavedAnswerDto> Answers { get; init; } = Array.Empty<SitSavedAnswerDto>();
}

public class SitEnterResultDto
{
    /// <summary>Signed attempt token.</summary>
    public string Token { get; init; } = string.Empty;
}

public class SitAnswerInput
{
    public Guid QuestionId { get; init; }
    /// <summary>
    /// Null means no option chosen; pairs with Text for free-text questions, matching
    /// SitSavedAnswerDto.
    /// </summary>
    public int? SelectedOptionIndex { get; init; }
    public string? Text { get; init; }
}

public class SitSaveAnswersRequest
{
    public List<SitAnswerInput> Answers { get; init; } = new();

    /// <summary>Browser-tab instance id that saved these answers.</summary>
    public string TabId { get; init; } = string.Empty;
}

/// <summary>A behavioural event reported by the sitter's browser.</summary>
public class SitEventRequest
{
    /// <summary>The kind of event, e.g. fullscreen_exit, tab_hidden or copy_paste.</summary>
    public string Type { get; init; } = string.Empty;
    /// <summary>
    /// Same tab id as the save and submit requests, so events can be tied to the tab that raised
    /// them.
    /// </summary>
    public string TabId { get; init; } = string.Empty;
}

public class SitSubmitRequest
{
    /// <summary>Optional final snapshot of answers.</summary>
    public List<SitAnswerInput> Answers { get; init; } = new();

    /// <summary>Browser-tab instance id that saved <see cref="Answers"/> - see
    /// <see cref="SitSaveAnswersRequest.TabId"/>.</summary>
    public string TabId { get; init; } = string.Empty;
}

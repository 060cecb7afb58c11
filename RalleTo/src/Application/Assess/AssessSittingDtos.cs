/*
 * Record shapes for the organizer's sitting screens. AssessSittingListItemDto is the list row that
 * is read, and UpdateAssessSittingDto is the edit that is sent back. The quick-delivery catalogue
 * has a read pair (catalogue and targets) and a write pair (update, cost overrides and stale
 * notice). Read and write shapes differ in type: GradingMode is an enum on the row but a string on
 * the update, and SplitSplatMode is the reverse, so a row value cannot always be posted back as
 * is. The sitting price is AmountMinor in the currency's minor unit with a separate Currency, so
 * 2500 in a two-decimal currency is 25.00; delivery amounts are decimals.
 */
namespace RalleTo.Application.Assess;

/// <summary>The organizer's list row.</summary>
public sealed record AssessSittingListItemDto(
    Guid Id,
    string Title,
    string? Description,
    string State,
    string Lifecycle,
    bool AutoMarkPublish,
    DateTime OpensAt,
    DateTime ClosesAt,
    int DurationMinutes,
    string? Venue,
    AssessAccessRequirement RequiredTo,
    long AmountMinor,
    string Currency,
    PaperCueContent? Cue,
    int AttemptCount,
    int BankCount,
    DateTime CreatedAt,
    bool AllowSelfLeave,
    int QuestionCount,
    int? CutScore,
    string? DeliveryMethod,
    decimal? DeliveryFee,
    decimal? DeliveryDutyLimit,
    string? DeliveryDonorAddress,
    string EvaluationType,
    decimal ExamPassMark,
    bool Anonymous,
    AssessGradingMode GradingMode,
    string[]? RegistrationFields,
    string GenderPolicy,
    int AttemptsPerUser,
    int? CheatingLimit,
    AssessStudentAccessScope AccessScope,
    bool InviteOnly,
    string? GroupLabel,
    string OrderingSupervised,
    DateTime ReviewOpensAt,
    decimal? AutoReviewThresholdPercent,
    string Calculator,
    string ExplanationStyle,
    int? ExplanationThresholdPercent,
    string RevealLevel,
    string CertificateScope,
    string[]? Languages,
    Guid[]? Presets,
    int? CategoryCount,
    string? CategorySelection,
    string? CategoryLayout,
    string? ScienceChecks,
    string? PsychChecks,
    decimal? ScienceYellowBelow,
    decimal? ScienceGreenAt,
    string? SchoolNumber,
    string? SchoolClass,
    string SplitSplatMode,
    bool SplitRandomiseQuestions,
    bool SplitRandomiseOptions,
    bool SplitAdjustDifficulty,
    /// <summary>Hours after the last save a learner draft submits itself;
    /// null = off.</summary>
    int? AutoSubmitHours);

/// <summary>One quick-delivery target on the organization catalogue.</summary>
public sealed record AssessQuickDeliveryTargetDto(
    Guid AuthorityOrderTargetId,
    string ShortCode,
    string Name,
    string SubTitle,
    string? OrderType,
    string Lane,
    int CurrentPosition,
    decimal? CurrentCost);

/// <summary>The organization's quick-delivery catalogue and what this
/// organization has enabled.</summary>
public sealed record AssessQuickDeliveryCatalogDto(
    bool Enabled,
    string[] EnabledLanes,
    AssessQuickDeliveryTargetDto[] Targets);

/// <summary>Editing the catalogue: enable/disable, reorder, adjust cost.</summary>
public sealed record UpdateAssessQuickDeliveryCatalogDto(
    bool Enabled,
    string[] EnabledLanes,
    Guid[] EnabledTargetIds,
    Guid[] Ordering,
    AssessQuickDeliveryCostDto[] CostOverrides,
    /// <summary>The stale-notice policy, or null to leave the stored policy
    /// untouched.</summary>
    AssessQuickDeliveryStaleDto? StalePolicy = null);

/// <summary>
/// One cost override in a catalogue update, matched to its target by AuthorityOrderTargetId.
/// Contractor and Zone are both nullable, so a row can carry either, both or neither.
/// </summary>
public sealed record AssessQuickDeliveryCostDto(
    Guid AuthorityOrderTargetId,
    decimal? Contractor,
    string? Zone);

/// <summary>The stale quick-delivery notice: a mode, the moment it applies and
/// the author's own wording.</summary>
public sealed record AssessQuickDeliveryStaleDto(
    string Mode,
    DateTime FullStopAt,
    string? Text);

/// <summary>
/// The full edit for one sitting. It carries no Id, so the sitting it applies to must be passed
/// separately. It has no State, Lifecycle, counts or CreatedAt, which the list row reports but this
/// record cannot set. Every positional member up to GenderPolicy must be supplied, and everything
/// after it has a null default. A record's optional parameters must follow the required ones, so
/// any new optional setting belongs at the end. It also holds settings the list row lacks, such as
/// ResultsReleased, AllowBlanks, BlankThreshold, the fee lines and the announcement fields.
/// </summary>
public sealed record UpdateAssessSittingDto(
    string Title,
    string? Description,
    DateTime OpensAt,
    DateTime ClosesAt,
    int DurationMinutes,
    string? Venue,
    AssessAccessRequirement RequiredTo,
    long AmountMinor,
    string Currency,
    PaperCueContent? Cue,
    bool ResultsReleased,
    bool AllowSelfLeave,
    bool AllowBlanks,
    int BlankThreshold,
    bool AllowUnanswered,
    string EvaluationType,
    string GradingMode,
    string GradingScheme,
    decimal ExamPassMark,
    bool Anonymous,
    string OrderingSupervised,
    DateTime ReviewOpensAt,
    decimal? AutoReviewThresholdPercent,
    string Calculator,
    string ExplanationStyle,
    int? ExplanationThresholdPercent,
    string RevealLevel,
    string CertificateScope,
    string[] Languages,
    Guid[] Presets,
    SitFieldRule[] FieldRules,
    AssessFeeLineDto[]? FeeLines,
    string? DeliveryMethod,
    decimal? DeliveryFee,
    decimal? DeliveryDutyLimit,
    string? DeliveryDonorAddress,
    string? CustomsNote,
    string? ServiceNote,
    string? CustomsQuestionText,
    string? CustomsChoices,
    string AnnouncementMode,
    DateTime? AnnouncementDate,
    AssessAccessRequirement? AnnouncementChannel,
    string AnnouncementText,
    bool RescueWindowOpen,
    int AttemptsPerUser,
    int? CheatingLimit,
    AssessStudentAccessScope AccessScope,
    bool InviteOnly,
    string? GroupLabel,
    string GenderPolicy,
    /// <summary>null leaves the field untouched.</summary>
    int? CategoryCount = null,
    string? CategorySelection = null,
    string? CategoryLayout = null,
    string? ScienceChecks = null,
    string? PsychChecks = null,
    decimal? ScienceYellowBelow = null,
    decimal? ScienceGreenAt = null,
    /// <summary>The evaluation scheme structure.</summary>
    AssessEvaluationSchemeDto? EvaluationScheme = null,
    /// <summary>Bank questions the sitting measures (its exam pool).</summary>
    Guid[]? SchemeQuestions = null,
    /// <summary>School grade weights.</summary>
    SchoolAssessmentScaleDto? SchoolScale = null,
    AssessPeerContingencyDto? PeerContingency = null,
    bool? SplitEducationalQuestions = null,
    string? SchoolNumber = null,
    string? SchoolClass = null,
    AssessSplitSplatMode? SplitSplatMode = null,
    bool? SplitRandomiseQuestions = null,
    bool? SplitRandomiseOptions = null,
    bool? SplitAdjustDifficulty = null,
    /// <summary>Null leaves the stored setting unchanged.</summary>
    int? AutoSubmitHours = null);


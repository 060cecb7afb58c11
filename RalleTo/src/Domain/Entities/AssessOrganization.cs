using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

/// <summary>
/// An Assess tenant: a usage-owner organisation (school, company, NGO/CSO, recruitment
/// firm). The set of organisations a person belongs to comes from their
/// <see cref="AssessOrgUser"/> rows; after picking one, that organisation's plan/branding
/// apply. Slug holds the public register code.
/// </summary>
public class AssessOrganization : BaseEntity
{
    /// <summary>
    /// Display name of the tenant.
    /// </summary>
    public required string Name { get; set; }
    /// <summary>
    /// Public register code.
    /// </summary>
    public required string Slug { get; set; }           // register code

    /// <summary>Optional link to a SchoolManager school. Null until linked.</summary>
    public Guid? SchoolId { get; set; }
    /// <summary>
    /// Navigation for SchoolId; null while unlinked.
    /// </summary>
    public School? School { get; set; }

    /// <summary>
    /// Review or activation state of the tenant, separate from its subscription.
    /// </summary>
    public AssessOrganizationStatus Status { get; set; }

    /// <summary>
    /// Where billing for this organisation comes from.
    /// </summary>
    public AssessBillingSource BillingSource { get; set; }
    /// <summary>
    /// Null when no plan is assigned yet; limits then come only from overrides.
    /// </summary>
    public Guid? AssessPlanId { get; set; }
    public AssessPlan? AssessPlan { get; set; }

    /// <summary>
    /// Read alongside TrialEndsAt and PeriodEndsAt to tell trial from paid period.
    /// </summary>
    public AssessSubscriptionStatus SubscriptionStatus { get; set; }
    public DateTimeOffset? TrialEndsAt { get; set; }
    public DateTimeOffset? PeriodEndsAt { get; set; }
    /// <summary>
    /// Null while no cycle is chosen, such as during a trial.
    /// </summary>
    public AssessBillingCycle? BillingCycle { get; set; }

    /// <summary>When set, the price this organisation's renewal is charged at, overriding the
    /// plan's own price — a negotiated rate that does not touch the plan's public price.
    /// Major units (e.g. GHS). Null leaves the plan price in force.</summary>
    public decimal? PriceOverrideMajor { get; set; }

    /// <summary>
    /// Which period ending the renewal notice for this organisation was last sent for.
    /// Empty/unset means no notice is currently outstanding against the current period.
    /// </summary>
    public string? BillingNoticeSent { get; set; }

    /// <summary>The plan this organisation asked for before it picked one. Null unless the person
    /// actually picked something.</summary>
    public string? PreferredPlanCode { get; set; }

    // ── White-label branding ──

    public string? LogoUrl { get; set; }
    /// <summary>
    /// Used with LogoUrl for white-label branding.
    /// </summary>
    public string? BannerUrl { get; set; }

    /// <summary>Brand accent colour as a hex string (e.g. "#6366F1").</summary>
    public string? BrandColor { get; set; }

    /// <summary>
    /// Null when the slug has never been changed.
    /// </summary>
    public DateTimeOffset? SlugChangedAt { get; set; }

    // ── Organisation defaults for the settings form ──

    public AssessNavigationMode DefaultNavigationMode { get; set; }
    /// <summary>
    /// Copied into the settings form for a new paper.
    /// </summary>
    public bool DefaultShuffleQuestions { get; set; }
    public bool DefaultShuffleOptions { get; set; }
    public bool DefaultRequireFullscreen { get; set; }
    public bool DefaultRequireSingleTab { get; set; }
    public bool DefaultRequireSafeExamBrowser { get; set; }
    /// <summary>
    /// Whether candidates may contact the organisation by default.
    /// </summary>
    public bool DefaultAllowContact { get; set; }

    // ── Inherited formatting defaults (paper/sitting null resolves to these) ──

    /// <summary>Default result visibility when a paper does not override (score only vs breakdown).</summary>
    public AssessResultsVisibility DefaultResultsVisibility { get; set; } = AssessResultsVisibility.ScoreOnly;

    /// <summary>Default for blocking copy/paste/selection on papers.</summary>
    public bool DefaultBlockCopyPaste { get; set; } = true;

    /// <summary>Default exam-page toggles inherited by papers.</summary>
    public bool DefaultShowTimer { get; set; } = true;
    /// <summary>
    /// Follows the same inherit rule as DefaultShowTimer.
    /// </summary>
    public bool DefaultShowProgressBar { get; set; } = true;
    public bool DefaultShowQuestionNumbers { get; set; } = true;

    /// <summary>Default candidate-identity collection for new sittings.</summary>
    public bool DefaultCollectName { get; set; } = true;
    /// <summary>
    /// Only meaningful when DefaultCollectName is true.
    /// </summary>
    public bool DefaultNameRequired { get; set; } = true;

    // ── AI credits ──

    /// <summary>AI credit balance.</summary>
    public int AiCreditBalance { get; set; }

    // ── SMS send credits ──

    /// <summary>SMS send credit balance.</summary>
    public int SmsCreditBalance { get; set; }

    // ── Inherited common defaults (paper/sitting null resolves to these) ──

    /// <summary>Default for letting candidates print their result slip.</summary>
    public bool DefaultAllowResultPrint { get; set; }

    /// <summary>Default tab-switch limit. Null = unlimited.</summary>
    public int? DefaultMaxTabSwitches { get; set; }

    /// <summary>Default for asking candidates for their email.</summary>
    public bool DefaultCollectEmail { get; set; }

    /// <summary>Default for requiring the candidate's email when collected.</summary>
    public bool DefaultEmailRequired { get; set; }

    /// <summary>Fallback for new papers when the request omits a duration.</summary>
    public int? DefaultDurationMinutes { get; set; }

    /// <summary>Default access mode for new sittings.</summary>
    public AssessAccessMode DefaultAccessMode { get; set; }

    /// <summary>
    /// Who at the organisation the platform should call about this workspace — distinct from the
    /// account that registered it.
    /// </summary>
    public string? ContactName { get; set; }
    /// <summary>
    /// Contact details for the organisation, separate from any user's login email.
    /// </summary>
    public string? ContactEmail { get; set; }
    public string? ContactPhone { get; set; }
    /// <summary>
    /// Null until ContactPhone has been verified; changing the phone calls for re-verification.
    /// </summary>
    public DateTimeOffset? ContactPhoneVerifiedAt { get; set; }

    /// <summary>
    /// ISO country code, defaulting to Ghana.
    /// </summary>
    public string Country { get; set; } = "GH";

    // ── What the organisation said it will use the workspace for, and its review ──

    public string? Usage { get; set; }
    public string? Details { get; set; }
    /// <summary>
    /// Review outcome fields are filled together by the reviewer.
    /// </summary>
    public string? ReviewNote { get; set; }
    public DateTimeOffset? ReviewedAt { get; set; }
    public string? ReviewedBy { get; set; }

    // ── Link code ──

    public string? LinkCodeHash { get; set; }
    /// <summary>
    /// A link code past this moment no longer links.
    /// </summary>
    public DateTimeOffset? LinkCodeExpiresAt { get; set; }
    /// <summary>
    /// Counts wrong link codes tried against the current code.
    /// </summary>
    public int LinkFailedAttempts { get; set; }

    /// <summary>
    /// Defaults to renewing at the end of each period.
    /// </summary>
    public bool AutoRenew { get; set; } = true;

    // ── Per-organisation overrides of the plan. Null = the plan's value governs. ──

    public int? MaxCandidatesPerSittingOverride { get; set; }
    public int? MaxStaffUsersOverride { get; set; }
    public int? MaxPapersOverride { get; set; }
    public int? MaxSittingsOverride { get; set; }
    public int? IncludedSeatsPerMonthOverride { get; set; }
    public bool? AiEnabledOverride { get; set; }
    public int? AiMonthlyCreditsOverride { get; set; }

    /// <summary>
    /// Feature overrides: true or false forces the feature; null follows the plan's flag.
    /// </summary>
    public bool? LogoEnabledOverride { get; set; }
    public bool? CustomColourEnabledOverride { get; set; }
    public bool? PrintedSlipsEnabledOverride { get; set; }
    public bool? ExcelExportEnabledOverride { get; set; }
    public bool? PaperScoreGridEnabledOverride { get; set; }
    public bool? ConfirmationEmailsEnabledOverride { get; set; }
    public bool? FileUploadsEnabledOverride { get; set; }
    public bool? StrictExamEnabledOverride { get; set; }
    public bool? ResumeLaterEnabledOverride { get; set; }
    public bool? CertificatesEnabledOverride { get; set; }
    public bool? QuestionPoolsEnabledOverride { get; set; }
    public bool? PaymentsEnabledOverride { get; set; }

    /// <summary>Per-org override for Events. Null = no override.</summary>
    public bool? EventsEnabledOverride { get; set; }
    /// <summary>
    /// Null leaves the plan's MaxEvents in force.
    /// </summary>
    public int? MaxEventsOverride { get; set; }
    /// <summary>
    /// Null leaves the plan's MaxRegistrationsPerEvent in force.
    /// </summary>
    public int? MaxRegistrationsPerEventOverride { get; set; }

    /// <summary>Per-org override for hosted Bookings. Null = no override.</summary>
    public bool? BookingsEnabledOverride { get; set; }

    /// <summary>Per-org cap on booking offers. Null = no override.</summary>
    public int? MaxBookingOffersOverride { get; set; }

    /// <summary>
    /// How many bookings one workspace may take in a calendar month. Null = no override.
    /// </summary>
    public int? MaxBookingsPerMonthOverride { get; set; }

    /// <summary>
    /// Per-org override for the invoices product. Null = no override, so the plan's own
    /// <see cref="AssessPlan.InvoicesEnabled"/> answer governs.
    /// </summary>
    public bool? InvoicesEnabledOverride { get; set; }

    /// <summary>Per-org cap on invoices per month. Null = the plan's value governs.</summary>
    public int? MaxInvoicesPerMonthOverride { get; set; }

    /// <summary>
    /// When, and by whom, the payment terms were last accepted for this organisation.
    /// </summary>
    public DateTimeOffset? PaymentTermsAcceptedAt { get; set; }
    /// <summary>
    /// Name of whoever accepted, kept with PaymentTermsAcceptedAt.
    /// </summary>
    public string? PaymentTermsAcceptedBy { get; set; }

    /// <summary>
    /// Membership rows linking people to this organisation.
    /// </summary>
    public ICollection<AssessOrgUser> Users { get; set; } = new List<AssessOrgUser>();
}

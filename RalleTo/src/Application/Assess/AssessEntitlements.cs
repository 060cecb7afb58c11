using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace RalleTo.Application.Assess;

/// <summary>
/// What an organization is entitled to from its plan. Every enforcement point
/// reads THIS and never the plan JSON directly, so feature gating and quota
/// enforcement can not drift apart.
/// </summary>
public sealed partial record AssessEntitlements(
    bool Logo,
    bool CustomColour,
    bool PrintedSlips,
    bool ExcelExport,
    bool PaperScoreGrid,
    bool Ai,
    bool ConfirmationEmails,
    bool FileUploads,
    bool StrictExam,
    bool ResumeLater,
    bool Certificates,
    bool QuestionPools,
    bool Payments,
    bool Events,
    int? MaxCandidatesPerSitting,
    int? MaxStaffUsers,
    int? MaxPapers,
    int? MaxSittings,
    int? MaxEvents,
    int? MaxRegistrationsPerEvent,
    int IncludedSeatsPerMonth,
    bool Trial,
    bool OverageAllowed,
    bool Bookings,
    int? MaxBookingOffers,
    int? MaxBookingsPerMonth,
    bool Invoices,
    int? MaxInvoicesPerMonth)
{
    /// <summary>
    /// True when the organization is locked to one-time seat packs though its
    /// underlying plan allows more (code of conduct 12.2 and 17.10b). Set only
    /// by <see cref="From"/>; plan-derived reads keep the default.
    /// </summary>
    public bool PackOnly { get; init; }

    /// <summary>A cap on given seats; false for an unlimited plan.</summary>
    public bool SeatsCapped =>
        PackOnly || (IncludedSeatsPerMonth > 0 && !OverageAllowed && !Trial);

    /// <summary>The white-label banner needs both halves.</summary>
    public bool Banner => Logo && CustomColour;

    /// <summary>
    /// Whether paid candidate access is open to this organization right now.
    /// Only organizations whose currency can be charged qualify at all. For
    /// those, an explicit Payments choice wins, either way. Where nothing has
    /// been chosen it is plan-driven: the plan must allow payments, not be the
    /// free plan, and the subscription must be active.
    /// </summary>
    public static bool PaymentsAllowed(AssessOrganization org, AssessPlan? plan)
    {
        // The currency check runs first, so no override can open payments for an organization
        // whose country cannot be charged.
        if (!AssessCurrency.CanCharge(org.Country))
            return false;
        // An explicit override of false closes payments even on an active paid plan, and true
        // opens them even on the free plan or a lapsed subscription; only a null override falls
        // through to the plan checks.
        return org.PaymentsEnabledOverride is { } choice
            ? choice
            : plan is not null
                && plan.PaymentsEnabled
                && plan.Kind != AssessPlanKind.Trial
                && org.SubscriptionStatus == AssessSubscriptionStatus.Active;
    }

    /// <summary>
    /// Callers that already hold the organization with its plan should use ForOrgAsync to skip this
    /// extra query.
    /// </summary>
    public static async Task<AssessEntitlements> ForAsync(IApplicationDbContext db, Guid organizationId, CancellationToken cancellationToken)
    {
        // Full-org fetch on purpose: the override values themselves feed the
        // pack-only calculation (code of conduct 12.2).
        var org = await db.AssessOrganizations
            .AsNoTracking()
            .Include(o => o.AssessPlan)
            .FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);

        // An unknown id yields the entitlements of a blank organization with no plan, so callers
        // always get a value instead of null; the plan-less build is not shown, so its limits are
        // whatever Build makes of empty overrides.
        return org is null
            ? From(new AssessOrganization { Name = string.Empty, Slug = string.Empty }, plan: null)
            : await ForOrgAsync(db, org, cancellationToken);
    }

    /// <summary>
    /// The runtime derives a pack-only organization honestly (the limits, e.g.
    /// candidate seats, still read the override columns), and every
    /// feature-gate read sees pack-only view: the company plan's features are
    /// forfeit (code of conduct 12.2).
    /// </summary>
    public static async Task<AssessEntitlements> ForOrgAsync(IApplicationDbContext db, AssessOrganization org, CancellationToken cancellationToken)
    {
        // Pack-only is judged at the current UTC time, so the same organization can read
        // differently from one call to the next.
        var packOnly = await AssessAccessState.IsPackOnlyAsync(db, org, DateTimeOffset.UtcNow, cancellationToken);
        // The plan comes from the navigation property, so an organization loaded without including
        // AssessPlan is built as if it had no plan.
        return From(org, org.AssessPlan, packOnly);
    }

    /// <summary>
    /// Effective limit: the per-organization override wins, then the plan. Null
    /// means unlimited. An override of 0 is the org's sentinel for unlimited
    /// and yields null; a null override falls through to
    /// the plan value.
    /// </summary>
    public static int? Limit(int? overrideValue, int? planValue) =>
        overrideValue is { } v ? (v == 0 ? null : overrideValue) : planValue;

    /// <param name="packOnly">
    /// When true (code of conduct 12.2), the plan's paid features are forfeit;
    /// the remaining limits stay as the organization has them.
    /// </param>
    public static AssessEntitlements From(AssessOrganization org, AssessPlan? plan, bool packOnly = false)
    {
        // Build reads the organization's own overrides, and PackOnlyView then only switches
        // features off and clears allowances, so pack-only can never grant more than the
        // plan-derived result.
        var e = Build(org, plan);
        // PackOnly is true only on this path; every other construction keeps it false, which
        // leaves Say and SeatsCapped on plan wording and rules.
        return packOnly ? e.PackOnlyView() : e;
    }

    /// <summary>
    /// The plan-derived entitlement: each feature and limit is the organization's override when it
    /// has one, otherwise the plan's. Without a plan the everyday features stay on, the paid extras
    /// (AI, confirmation emails, uploads, payments) stay off and the limits are unlimited.
    /// </summary>
    private static AssessEntitlements Build(AssessOrganization org, AssessPlan? plan) => new(
        Logo: org.LogoEnabledOverride ?? (plan == null || plan.LogoEnabled),
        CustomColour: org.CustomColourEnabledOverride ?? (plan == null || plan.CustomColourEnabled),
        PrintedSlips: org.PrintedSlipsEnabledOverride ?? (plan == null || plan.PrintedSlipsEnabled),
        ExcelExport: org.ExcelExportEnabledOverride ?? (plan == null || plan.ExcelExportEnabled),
        PaperScoreGrid: org.PaperScoreGridEnabledOverride ?? (plan == null || plan.PaperScoreGridEnabled),
        Ai: org.AiEnabledOverride ?? (plan != null && plan.AiEnabled),
        ConfirmationEmails: org.ConfirmationEmailsEnabledOverride ?? (plan != null && plan.ConfirmationEmailsEnabled),
        FileUploads: org.FileUploadsEnabledOverride ?? (plan != null && plan.FileUploadsEnabled),
        StrictExam: org.StrictExamEnabledOverride ?? (plan == null || plan.StrictExamEnabled),
        ResumeLater: org.ResumeLaterEnabledOverride ?? (plan == null || plan.ResumeLaterEnabled),
        Certificates: org.CertificatesEnabledOverride ?? (plan == null || plan.CertificatesEnabled),
        QuestionPools: org.QuestionPoolsEnabledOverride ?? (plan == null || plan.QuestionPoolsEnabled),
        Payments: PaymentsAllowed(org, plan),
        Events: org.EventsEnabledOverride ?? (plan == null || plan.EventsEnabled),
        MaxCandidatesPerSitting: Limit(org.MaxCandidatesPerSittingOverride, plan?.MaxCandidatesPerSitting),
        MaxStaffUsers: Limit(org.MaxStaffUsersOverride, plan?.MaxStaffUsers),
        MaxPapers: Limit(org.MaxPapersOverride, plan?.MaxPapers),
        MaxSittings: Limit(org.MaxSittingsOverride, plan?.MaxSittings),
        MaxEvents: Limit(org.MaxEventsOverride, plan?.MaxEvents),
        MaxRegistrationsPerEvent: Limit(org.MaxRegistrationsPerEventOverride, plan?.MaxRegistrationsPerEvent),
        IncludedSeatsPerMonth: org.IncludedSeatsPerMonthOverride ?? plan?.IncludedSeatsPerMonth ?? 0,
        Trial: plan?.Kind == AssessPlanKind.Trial,
        OverageAllowed: plan?.OveragePerSeatMajor is > 0,
        Bookings: org.BookingsEnabledOverride ?? (plan == null || plan.BookingsEnabled),
        MaxBookingOffers: Limit(org.MaxBookingOffersOverride, plan?.MaxBookingOffers),
        MaxBookingsPerMonth: Limit(org.MaxBookingsPerMonthOverride, plan?.MaxBookingsPerMonth),
        Invoices: org.InvoicesEnabledOverride ?? (plan == null || plan.InvoicesEnabled),
        MaxInvoicesPerMonth: Limit(org.MaxInvoicesPerMonthOverride, plan?.MaxInvoicesPerMonth));

    /// <summary>
    /// Pack-only vocabulary (code of conduct 12.2): reasons that name a plan
    /// feature say why the organization does not have it, pointing at packs.
    /// A plan-derived entitlement says nothing extra.
    /// </summary>
    public string Say(string inPlan, string packSubject) =>
        PackOnly ? packSubject + " not available with seat packs alone. Choose a plan under Billing." : inPlan;

    /// <summary>
    /// The entitlement seen on a pack-only view of a plan entitlement: the
    /// plan's paid features (white-label, score grid, AI, confirmation emails,
    /// uploads, payments, events, bookings, invoices) read off, the per-sitting
    /// cap and the monthly seat allowance are cleared, trial and overage read
    /// off, and every other value is kept.
    /// </summary>
    private AssessEntitlements PackOnlyView() => this with
    {
        Logo = false,
        CustomColour = false,
        PaperScoreGrid = false,
        Ai = false,
        ConfirmationEmails = false,
        FileUploads = false,
        Payments = false,
        Events = false,
        Bookings = false,
        Invoices = false,
        MaxCandidatesPerSitting = null,
        IncludedSeatsPerMonth = 0,
        Trial = false,
        OverageAllowed = false,
        PackOnly = true
    };

    /// <summary>
    /// Applies a features DTO onto an organization's feature overrides: the
    /// one copying every host shares (the Master pickers, the org's Features
    /// card, the Settings features form). Null fields clear the override back
    /// to "inherit the plan". Trust and credentials live on
    /// <see cref="AssessTrustDto"/> and are not written here. Pair with
    /// <see cref="Validate"/> at the API boundary; this method trusts its inputs.
    /// </summary>
    public static void Apply(AssessOrganization org, AssessFeatureOverridesDto o)
    {
        // A null DTO becomes an all-null DTO, so every override below is cleared back to inherit
        // the plan rather than throwing.
        o ??= new AssessFeatureOverridesDto();
        org.LogoEnabledOverride = o.Logo;
        org.CustomColourEnabledOverride = o.CustomColour;
        org.PrintedSlipsEnabledOverride = o.PrintedSlips;
        org.ExcelExportEnabledOverride = o.ExcelExport;
        org.PaperScoreGridEnabledOverride = o.PaperScoreGrid;
        org.AiEnabledOverride = o.Ai;
        org.ConfirmationEmailsEnabledOverride = o.ConfirmationEmails;
        org.FileUploadsEnabledOverride = o.FileUploads;
        org.StrictExamEnabledOverride = o.StrictExam;
        org.ResumeLaterEnabledOverride = o.ResumeLater;
        org.CertificatesEnabledOverride = o.Certificates;
        org.QuestionPoolsEnabledOverride = o.QuestionPools;
        org.PaymentsEnabledOverride = o.Payments;
        org.EventsEnabledOverride = o.Events;
        org.MaxEventsOverride = o.MaxEvents;
        org.MaxRegistrationsPerEventOverride = o.MaxRegistrationsPerEvent;
        org.BookingsEnabledOverride = o.Bookings;
        org.MaxBookingOffersOverride = o.MaxBookingOffers;
        org.MaxBookingsPerMonthOverride = o.MaxBookingsPerMonth;
        org.InvoicesEnabledOverride = o.Invoices;
        org.MaxInvoicesPerMonthOverride = o.MaxInvoicesPerMonth;
        // Limit overrides are copied as given, including 0, which later reads as unlimited; run
        // Validate first or an out-of-range value is stored.
        org.MaxCandidatesPerSittingOverride = o.MaxCandidatesPerSitting;
        org.MaxStaffUsersOverride = o.MaxStaffUsers;
        org.MaxPapersOverride = o.MaxPapers;
        org.MaxSittingsOverride = o.MaxSittings;
        org.IncludedSeatsPerMonthOverride = o.IncludedSeatsPerMonth;
    }

    /// <summary>
    /// Bounds every limit override to between 0 and 10,000,000 (null or 0 stay
    /// the unlimited sentinel): a runaway override would otherwise flow into
    /// plan caps, quotas and overage billing. Host boundaries return BadRequest
    /// on a non-null result.
    /// </summary>
    public static string? Validate(AssessFeatureOverridesDto? o)
    {
        // A missing DTO is valid here because Apply treats it as an empty DTO that clears every
        // override.
        if (o is null)
            return null;

        // Only the numeric limits are checked; the boolean feature overrides have no range to
        // violate.
        foreach (int? v in new[]
        {
            o.MaxCandidatesPerSitting, o.MaxStaffUsers, o.MaxPapers, o.MaxSittings,
            o.MaxEvents, o.MaxRegistrationsPerEvent, o.MaxBookingOffers,
            o.MaxBookingsPerMonth, o.MaxInvoicesPerMonth, o.IncludedSeatsPerMonth
        })
        {
            // Zero passes on purpose because Limit reads it as unlimited; null is skipped by the
            // pattern, so a cleared override is always accepted. For example, -1 or 10,000,001
            // fails, while 0 and 10,000,000 pass.
            if (v is > 10_000_000 or < 0)
                return "A limit must be between 0 (unlimited) and 10,000,000.";
        }

        // Null means valid, matching the host rule that only a non-null message becomes
        // BadRequest.
        return null;
    }
}

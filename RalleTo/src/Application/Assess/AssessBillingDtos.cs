/*
 * Holds the data shapes for assessment billing and the validator for plan subscription requests.
 * AssessBillingDto gathers subscription state, the current plan, pricing, seat-pack and auto-renew
 * data into one response, and embeds the open invoice as an AssessInvoiceDto. Paged invoice
 * history is carried separately by AssessInvoiceHistoryDto. SubscribeAssessPlanRequest is checked
 * by SubscribeAssessPlanRequestValidator before use.
 */
using FluentValidation;

namespace RalleTo.Application.Assess;

/// <summary>
/// Describes one invoice to be paid; unlike the history item, its PaymentUrl is non-nullable and
/// defaults to an empty string.
/// </summary>
public class AssessInvoiceDto
{
    public string PlanName { get; init; } = string.Empty;
    public string PlanCode { get; init; } = string.Empty;
    public string Cycle { get; init; } = string.Empty;
    public decimal AmountMajor { get; init; }
    /// <summary>
    /// Currency defaults to "GHS" here and in the other currency fields, so a DTO built without
    /// setting it still names a currency.
    /// </summary>
    public string Currency { get; init; } = "GHS";
    public DateTimeOffset DueAt { get; init; }
    public string PaymentUrl { get; init; } = string.Empty;
    public string Reference { get; init; } = string.Empty;
}

// Full billing history (paginated) - every invoice the tenant has received,
// not just the open one.
public class AssessInvoiceHistoryItemDto
{
    public Guid Id { get; init; }
    public string Reference { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public decimal AmountMajor { get; init; }
    public string Currency { get; init; } = "GHS";
    public string Status { get; init; } = "Unpaid"; // Unpaid | Paid | Expired | Cancelled
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset DueAt { get; init; }
    public DateTimeOffset? PaidAt { get; init; }
    public string? PaymentUrl { get; init; }
}

public class AssessInvoiceHistoryDto
{
    /// <summary>
    /// Items starts as an empty list, so a page with no invoices serialises as an empty array
    /// rather than null.
    /// </summary>
    public List<AssessInvoiceHistoryItemDto> Items { get; init; } = new();
    public int Page { get; init; }
    public int PageSize { get; init; }
    /// <summary>
    /// TotalCount counts all matching invoices, while Items holds only those for the page set by
    /// Page and PageSize.
    /// </summary>
    public int TotalCount { get; init; }
}

public class AssessBillingDto
{
    /// <summary>Seat-pack seats still free above the per-student allowance (grow to
    /// enrol students beyond the trial/plan allowance). 0 when none.</summary>
    public int PackSeatsLeft { get; init; }
    /// <summary>When the seat pack ends (null when no active pack).</summary>
    public DateTimeOffset? PackEndsAt { get; init; }
    public string Access { get; init; } = "Full";            // Trial|Full|Locked|Suspended|None
    public string SubscriptionStatus { get; init; } = "Trial";
    public DateTimeOffset? TrialEndsAt { get; init; }
    public DateTimeOffset? PeriodEndsAt { get; init; }
    public DateTimeOffset? GraceEndsAt { get; init; }
    public string? PlanName { get; init; }
    public string? PlanCode { get; init; }
    public string? Cycle { get; init; }
    public string Currency { get; init; } = "GHS";
    public string? PreferredPlanCode { get; init; }
    public bool BilledBySchool { get; init; }
    public PublicAssessPlanDto? CurrentPlan { get; init; }
    public AssessInvoiceDto? OpenInvoice { get; init; }
    /// <summary>
    /// The default is an empty GHS pricing set with no plans and no seat packs, so a DTO created
    /// without pricing still has a non-null Pricing.
    /// </summary>
    public PublicAssessPricingDto Pricing { get; init; } =
        new("GHS",
            Array.Empty<PublicAssessPlanDto>(),
            Array.Empty<PublicAssessSeatPackDto>());

    // Auto-renew control.
    public bool AutoRenew { get; init; }
    /// <summary>Per-invoice renewal price (may differ from advertised). Shown as read-only.</summary>
    public decimal? RenewalAmountMajor { get; init; }
    public string RenewalCurrency { get; init; } = "GHS";
}

public class SubscribeAssessPlanRequest
{
    public string PlanCode { get; init; } = string.Empty;
    /// <summary>
    /// Cycle defaults to "Monthly", so a request that omits it passes the cycle rule.
    /// </summary>
    public string Cycle { get; init; } = "Monthly";
}

public class SetAssessAutoRenewRequest
{
    /// <summary>
    /// An omitted Enabled value binds to false, which turns auto-renew off.
    /// </summary>
    public bool Enabled { get; init; }
}

public class SubscribeAssessPlanRequestValidator : AbstractValidator<SubscribeAssessPlanRequest>
{
    public SubscribeAssessPlanRequestValidator()
    {
        // PlanCode must be present and no longer than 30 characters.
        RuleFor(x => x.PlanCode).NotEmpty().MaximumLength(30);
        // The comparison is exact and case-sensitive, so "monthly" or "Yearly" fails and only
        // "Monthly" or "Annual" passes.
        RuleFor(x => x.Cycle)
            .Must(c => c == "Monthly" || c == "Annual")
            .WithMessage("Cycle must be Monthly or Annual.");
    }
}

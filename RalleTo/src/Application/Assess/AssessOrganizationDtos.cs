using FluentValidation;

namespace RalleTo.Application.Assess;

/// <summary>An organisation as the Assess side presents it.</summary>
public class AssessOrganizationDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Slug { get; init; } = string.Empty;
    /// <summary>Pending, Trial, Active or Inactive.</summary>
    public string Status { get; init; } = string.Empty;
    public string BillingSource { get; init; } = string.Empty;
    /// <summary>
    /// GH is the default whenever no country is set.
    /// </summary>
    public string Country { get; init; } = "GH";

    /// <summary>True once the school's own RalleTo school is linked.</summary>
    public bool SchoolLinked { get; init; }
    public string? SchoolName { get; init; }

    /// <summary>The live subscription, when there is one.</summary>
    public string? PlanName { get; init; }
    public string? PlanCode { get; init; }
    public string? BillingCycle { get; init; }
    public string SubscriptionStatus { get; init; } = string.Empty;
    public bool AutoRenew { get; init; }
    public decimal? PriceOverrideMajor { get; init; }

    // The plan the school browses and may upgrade to.
    public string? PreferredPlanCode { get; init; }

    public string? ContactName { get; init; }
    public string? ContactEmail { get; init; }
    public string? ContactPhone { get; init; }
    /// <summary>When the contact's phone was confirmed by a one-time code.</summary>
    public DateTimeOffset? ContactPhoneVerifiedAt { get; init; }
    public string? Usage { get; init; }
    public string? Details { get; init; }

    /// <summary>Why the request was refused.</summary>
    public string? ReviewNote { get; init; }
    public string? ReviewedBy { get; init; }
    public DateTimeOffset? ReviewedAt { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public int UserCount { get; init; }

    /// <summary>The platform owner's per-school limit overrides. Null means fall
    /// back to the plan default.</summary>
    public AssessFeatureOverridesDto Overrides { get; init; } = new();

    /// <summary>The limits in force once the plan default is filled in.
    /// <see cref="Overrides"/> only says what was hand-set.</summary>
    public AssessFeatureOverridesDto Effective { get; init; } = new();

    // When the school's trial or subscription runs out.
    public DateTimeOffset? TrialEndsAt { get; init; }
    public DateTimeOffset? PeriodEndsAt { get; init; }

    /// <summary>Where the school's latest renewal invoice can be paid.</summary>
    public string? InvoiceUrl { get; init; }
    public DateTimeOffset? InvoiceDueAt { get; init; }

    // The school's Assess set's AI help. A null *Override means the plan decides.
    public bool? AiEnabledOverride { get; init; }
    /// <summary>
    /// This is the value in force, shown beside the hand-set override above it.
    /// </summary>
    public bool AiEnabled { get; init; }
    public int? AiMonthlyCreditsOverride { get; init; }
    public int AiMonthlyCredits { get; init; }
    public int AiUsedThisMonth { get; init; }
    public int AiCreditBalance { get; init; }
}

/// <summary>
/// How the platform owner changes a school's set's AI help. Leave a value null
/// to clear the override and let the subscription decide.
/// </summary>
public class UpdateAssessOrganizationAiRequest
{
    public bool? Enabled { get; init; }
    public int? MonthlyCredits { get; init; }
    /// <summary>Credits added to the rolled over balance.</summary>
    public int? GrantCredits { get; init; }
}

/// <summary>
/// The platform owner's decision on a requested Assess set.
/// </summary>
public class ReviewAssessOrganizationRequest
{
    public string? Note { get; init; }
    // Trial or Invoice.
    public string? Mode { get; init; }
    public string? PlanCode { get; init; }
    public string? Cycle { get; init; }
    /// <summary>
    /// A custom amount must be above zero when given. Null leaves the plan's own price.
    /// </summary>
    public decimal? CustomAmountMajor { get; init; }

    // The limits to copy to this school when the request is granted. Null keeps
    // whatever was already there.
    public AssessFeatureOverridesDto? Features { get; init; }
}

/// <summary>
/// The platform owner starts an Assess set for a school. Shares the shape of a
/// request review.
/// </summary>
public class OnboardAssessOrganizationRequest : ReviewAssessOrganizationRequest
{
    public string OrganisationName { get; init; } = string.Empty;
    public string Slug { get; init; } = string.Empty;
    public string ContactName { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string Phone { get; init; } = string.Empty;
}

/// <summary>A school amends its own Assess set details.</summary>
public class UpdateAssessOrganizationRequest
{
    public string Name { get; init; } = string.Empty;
    public string ContactName { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string Phone { get; init; } = string.Empty;
    /// <summary>Two letters. Left out, the country already on record stands.</summary>
    public string? Country { get; init; }
}

public class UpdateAssessOrganizationRequestValidator : FluentValidation.AbstractValidator<UpdateAssessOrganizationRequest>
{
    public UpdateAssessOrganizationRequestValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(200);
        RuleFor(x => x.ContactName).NotEmpty().MaximumLength(200);
        RuleFor(x => x.Email).NotEmpty().MaximumLength(256).EmailAddress();
        // Phone has no NotEmpty rule, so an empty number passes. Only the length is capped.
        RuleFor(x => x.Phone).MaximumLength(30);
        // Blank or whitespace counts as left out and skips the check. Either letter case passes.
        RuleFor(x => x.Country)
            .Matches("^[A-Za-z]{2}$")
            .When(x => !string.IsNullOrWhiteSpace(x.Country))
            .WithMessage("Choose a country.");
    }
}

/// <summary>
/// The platform owner changes a school's set directly: the plan, how it is
/// billed and at what price.
/// </summary>
public class UpdateAssessOrganizationPlanRequest
{
    /// <summary>Trial or Active.</summary>
    public string SubscriptionStatus { get; init; } = "Active";
    public string PlanCode { get; init; } = string.Empty;
    public bool AutoRenew { get; init; } = true;
    /// <summary>
    /// EndsAt carries no rule here, so a null or past date reaches the handler unchecked.
    /// </summary>
    public DateTimeOffset? EndsAt { get; init; }
    /// <summary>Monthly or Annual.</summary>
    public string? Cycle { get; init; }
    public decimal? PriceOverrideMajor { get; init; }
}

public class UpdateAssessOrganizationPlanRequestValidator : FluentValidation.AbstractValidator<UpdateAssessOrganizationPlanRequest>
{
    public UpdateAssessOrganizationPlanRequestValidator()
    {
        RuleFor(x => x.PlanCode).NotEmpty().MaximumLength(30);
        // The match is exact and case-sensitive, so "active" fails.
        RuleFor(x => x.SubscriptionStatus)
            .Must(m => m is "Trial" or "Active").WithMessage("Status must be Trial or Active.");
        // Null passes, so the cycle can be left out.
        RuleFor(x => x.Cycle)
            .Must(c => c is null or "Monthly" or "Annual").WithMessage("Cycle must be Monthly or Annual.");
        // Zero is allowed here, unlike CustomAmountMajor, so a plan can be priced at nothing. A
        // negative price fails.
        RuleFor(x => x.PriceOverrideMajor)
            .GreaterThanOrEqualTo(0).When(x => x.PriceOverrideMajor.HasValue);
    }
}

/// <summary>Where the link between the Assess set and its school stands.</summary>
public class AssessSchoolLinkStatusDto
{
    /// <summary>Whether the plan covers a school and therefore whether it could link.</summary>
    public bool IncludedInPlan { get; init; }
    /// <summary>NotLinked, Linked or ContactUnverified.</summary>
    public string State { get; init; } = "NotLinked";
    /// <summary>A masked address, so the person can tell it is their own.</summary>
    public string? ContactEmailHint { get; init; }
    /// <summary>
    /// This is masked like the email hint. HasContact tells whether either hint exists.
    /// </summary>
    public string? ContactPhoneHint { get; init; }
    public bool HasContact { get; init; }
    /// <summary>Whether this account may start the link.</summary>
    public bool CanLink { get; init; }
    /// <summary>Whether this account is the school's own admin.</summary>
    public bool IsAdmin { get; init; }
    /// <summary>Whether this account has a seat.</summary>
    public bool HasAccess { get; init; }
    // The caps given to a school that has not bought a plan. Null when it is on a plan.
    public int? TrialMaxPapers { get; init; }
    public int? TrialMaxSittings { get; init; }
}

public class AssessSchoolLinkStartedDto
{
    /// <summary>A masked address or number, so the person knows where to look.</summary>
    public string? SentToEmail { get; init; }
    public string? SentToPhone { get; init; }
    /// <summary>
    /// The code sent must be used before this time.
    /// </summary>
    public DateTimeOffset ExpiresAt { get; init; }
}

public class VerifyAssessSchoolLinkRequest
{
    /// <summary>
    /// This is the code sent to the contact's email or phone by the start step.
    /// </summary>
    public string Code { get; init; } = string.Empty;
}

/// <summary>
/// A short code handed over to the main app.
/// </summary>
public class AssessHandoffDto
{
    /// <summary>
    /// The code is handed to the main app.
    /// </summary>
    public string Code { get; init; } = string.Empty;
}

/// <summary>Checks a review decision on a requested Assess set.</summary>
public class ReviewAssessOrganizationRequestValidator : FluentValidation.AbstractValidator<ReviewAssessOrganizationRequest>
{
    public ReviewAssessOrganizationRequestValidator()
    {
        RuleFor(x => x.Note).MaximumLength(500);
        // Null passes, and otherwise only these exact, case-sensitive words do.
        RuleFor(x => x.Mode).Must(m => m is null or "Trial" or "Invoice")
            .WithMessage("Mode must be Trial or Invoice.");
        RuleFor(x => x.Cycle).Must(c => c is null or "Monthly" or "Annual")
            .WithMessage("Cycle must be Monthly or Annual.");
        // Zero fails here, while the plan update accepts a zero price.
        RuleFor(x => x.CustomAmountMajor).GreaterThan(0)
            .When(x => x.CustomAmountMajor.HasValue);
    }
}

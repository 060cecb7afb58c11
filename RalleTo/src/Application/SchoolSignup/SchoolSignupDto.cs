using System.Diagnostics.CodeAnalysis;
using RalleTo.Application.Common;
using RalleTo.Application.Schools;

namespace RalleTo.Application.SchoolSignup;

public record SchoolSignupStartResultDto
{
    /// <summary>
    /// Returned by StartAsync; the id is what VerifyAsync and CompleteAsync look the staged request
    /// up by.
    /// </summary>
    public Guid OnboardingRequestId { get; init; }
    /// <summary>
    /// The code's expiry only, five minutes after start; verifying later moves the request's
    /// expiry, not this value.
    /// </summary>
    public DateTimeOffset ExpiresAt { get; init; }
}

/// <summary>
/// Finale of the registration flow once the admin has verified their code;
/// checks school-name uniqueness, picks the plan, and creates the school.
/// </summary>
public record CompleteSchoolSignupRequest
{
    public Guid OnboardingRequestId { get; init; }
    public Guid PlanId { get; init; }
}

/// <summary>Public "Enterprise inquiry" form - forwarded to the platform support inbox.</summary>
public record EnterpriseInquiryRequest
{
    public required string SchoolName { get; init; }
    public required string AdminEmail { get; init; }
    public required string AdminPhone { get; init; }
    /// <summary>
    /// Optional; sent as "-" in the inquiry email when null.
    /// </summary>
    public string? Notes { get; init; }
}

public record StartSchoolSignupRequest
{
    public string SchoolName { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string Phone { get; init; } = string.Empty;
    public string AdminEmail { get; init; } = string.Empty;
    public string AdminPhone { get; init; } = string.Empty;
    public string? TurnstileToken { get; init; }
}

public record PublicPlanDto(
    Guid Id,
    string Code,
    string Name,
    decimal AmountMajor,
    string[] AvailableFeatures,
    string[] NotAvailableFeatures);

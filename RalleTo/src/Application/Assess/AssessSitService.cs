using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

/// <summary>
/// The details an applicant gives to start an application.
/// </summary>
public class StartAssessApplicationRequest
{
    public string OrganisationName { get; init; } = string.Empty;
    public string Slug { get; init; } = string.Empty;
    public string ContactName { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    /// <summary>
    /// Country defaults to "GH" when the applicant does not send one.
    /// </summary>
    public string? Country { get; init; } = "GH";
    public string? Phone { get; init; } = string.Empty;
    /// <summary>The Turnstile widget's answer, where the deployment has Turnstile configured.</summary>
    public string? TurnstileToken { get; init; }
    /// <summary>What the applicant will use Assess for.</summary>
    public string? Usage { get; init; }
    public string? Details { get; init; }
}

/// <summary>
/// The country and contact details to be checked before an application starts.
/// </summary>
public class CheckAssessContactRequest
{
    public string? Country { get; init; } = "GH";
    public string Email { get; init; } = string.Empty;
    public string Phone { get; init; } = string.Empty;
}

/// <summary>
/// Email code always, plus the SMS code where the country requires it.
/// </summary>
public class VerifyAssessApplicationRequest
{
    public string Code { get; init; } = string.Empty;
    /// <summary>The code sent by SMS, where phone checking is in force for the country.</summary>
    public string? PhoneCode { get; init; }
}

public class CompleteAssessApplicationRequest
{
    /// <summary>The plan the applicant chose.</summary>
    public string? PlanCode { get; init; }
}

/// <summary>
/// What starting one returns: which application is now pending, and when its email code stops
/// working.
/// </summary>
public class AssessApplicationStartedDto
{
    public Guid ApplicationId { get; init; }
    public DateTimeOffset ExpiresAt { get; init; }
    /// <summary>
    /// Tells the form whether to ask for an SMS code as well.
    /// </summary>
    public bool PhoneCodeSent { get; init; }
}

/// <summary>
/// What happened when a new code was asked for: either it is on its way, or nothing was sent
/// because one went out a moment ago. The wait is handed back so the form can count it down
/// rather than offering a send that would only be refused.
/// </summary>
public class AssessResendOutcome
{
    /// <summary>
    /// Always set by whoever creates the outcome. The null! default only satisfies the compiler.
    /// </summary>
    public Result<AssessApplicationStartedDto> Result { get; init; } = null!;
    /// <summary>
    /// Set only when the send was refused for being too soon, so the form can count it down.
    /// </summary>
    public int? RetryAfterSeconds { get; init; }
}

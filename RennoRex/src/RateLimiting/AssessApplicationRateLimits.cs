/*
 * Defines five attribute presets for assessment application and support endpoints. Each preset
 * makes ASP.NET Core build a RateLimitFilter for the marked action and hands it a fixed name,
 * count and time span.
 */
using Microsoft.AspNetCore.Mvc;

namespace RennoRex.RateLimiting;

/// <summary>Application start (5/hour).</summary>
public sealed class AssessApplicationStartRateLimitAttribute : TypeFilterAttribute
{
    public AssessApplicationStartRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        // The array items are matched to RateLimitFilter's constructor parameters, and any
        // parameter not supplied here is resolved from dependency injection. The values are
        // constants, so changing a limit means rebuilding, unlike AiRateLimiter, which reads its
        // limit from AppInformation on each call.
        Arguments = new object[] { "assess-apply-start", 5, TimeSpan.FromHours(1) };
    }
}

/// <summary>Application step (20/hour).</summary>
public sealed class AssessApplicationStepRateLimitAttribute : TypeFilterAttribute
{
    public AssessApplicationStepRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = new object[] { "assess-apply-step", 20, TimeSpan.FromHours(1) };
    }
}

/// <summary>Application check (60/hour).</summary>
public sealed class AssessApplicationCheckRateLimitAttribute : TypeFilterAttribute
{
    public AssessApplicationCheckRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = new object[] { "assess-apply-check", 60, TimeSpan.FromHours(1) };
    }
}

/// <summary>Question import (20/hour).</summary>
public sealed class AssessQuestionImportRateLimitAttribute : TypeFilterAttribute
{
    public AssessQuestionImportRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = new object[] { "assess-question-import", 20, TimeSpan.FromHours(1) };
    }
}

/// <summary>Candidate contact-support (5/10 min).</summary>
public sealed class AssessCandidateContactRateLimitAttribute : TypeFilterAttribute
{
    public AssessCandidateContactRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = new object[] { "assess-candidate-contact", 5, TimeSpan.FromMinutes(10) };
    }
}

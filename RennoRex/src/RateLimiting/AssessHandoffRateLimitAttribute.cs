/*
 * Preset wiring RateLimitFilter to handoff actions with the name "assess-handoff", a count of 20
 * and a five-minute span.
 */
using Microsoft.AspNetCore.Mvc;

namespace RennoRex.RateLimiting;

/// <summary>Handoff exchange (20/5 min).</summary>
public sealed class AssessHandoffRateLimitAttribute : TypeFilterAttribute
{
    public AssessHandoffRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = new object[] { "assess-handoff", 20, TimeSpan.FromMinutes(5) };
    }
}

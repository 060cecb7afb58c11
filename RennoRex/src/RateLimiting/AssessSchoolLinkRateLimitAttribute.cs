/*
 * Preset wiring RateLimitFilter to school link actions with the name "assess-school-link", a count
 * of 20 and a ten-minute span.
 */
using Microsoft.AspNetCore.Mvc;

namespace RennoRex.RateLimiting;

/// <summary>School link (20/10 min).</summary>
public sealed class AssessSchoolLinkRateLimitAttribute : TypeFilterAttribute
{
    public AssessSchoolLinkRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = new object[] { "assess-school-link", 20, TimeSpan.FromMinutes(10) };
    }
}

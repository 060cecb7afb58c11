/*
 * Preset giving RateLimitFilter the name "assess-event-register", a count of 20 and a ten-minute
 * span.
 */
using Microsoft.AspNetCore.Mvc;

namespace RennoRex.RateLimiting;

/// <summary>Event registration (20/10 min).</summary>
public sealed class AssessEventRegisterRateLimitAttribute : TypeFilterAttribute
{
    public AssessEventRegisterRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = new object[] { "assess-event-register", 20, TimeSpan.FromMinutes(10) };
    }
}

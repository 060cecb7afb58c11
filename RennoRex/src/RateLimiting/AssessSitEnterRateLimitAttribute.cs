/*
 * Preset for sitting entry, where RateLimitFilter receives the name "assess-sit-enter", a count of
 * 90 and a ten-minute span.
 */
using Microsoft.AspNetCore.Mvc;

namespace RennoRex.RateLimiting;

/// <summary>Sitting entry (90/10 min).</summary>
public sealed class AssessSitEnterRateLimitAttribute : TypeFilterAttribute
{
    public AssessSitEnterRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = new object[] { "assess-sit-enter", 90, TimeSpan.FromMinutes(10) };
    }
}

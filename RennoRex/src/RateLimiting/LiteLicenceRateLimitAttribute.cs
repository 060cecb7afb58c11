/*
 * Preset passing RateLimitFilter the name "lite-licence", a count of 20 and a ten-minute span,
 * with values fixed at build time.
 */
using Microsoft.AspNetCore.Mvc;

namespace RennoRex.RateLimiting;

/// <summary>Lite licence activate/renew (20/10 min).</summary>
public sealed class LiteLicenceRateLimitAttribute : TypeFilterAttribute
{
    public LiteLicenceRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = new object[] { "lite-licence", 20, TimeSpan.FromMinutes(10) };
    }
}

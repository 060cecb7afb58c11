/*
 * Preset that applies RateLimitFilter with the name "email-change", a count of 10 and a 15-minute
 * span.
 */
using Microsoft.AspNetCore.Mvc;

namespace RennoRex.RateLimiting;

public sealed class EmailChangeRateLimitAttribute : TypeFilterAttribute
{
    public EmailChangeRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = new object[] { "email-change", 10, TimeSpan.FromMinutes(15) };
    }
}

/*
 * Two presets attach RateLimitFilter to payment actions, each with its own name and a ten-minute
 * span. Starting a payment allows 12 calls and a lookup allows 10.
 */
using Microsoft.AspNetCore.Mvc;

namespace RennoRex.RateLimiting;

/// <summary>Payment start (12/10 min).</summary>
public sealed class AssessPaymentStartRateLimitAttribute : TypeFilterAttribute
{
    public AssessPaymentStartRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = new object[] { "assess-payment-start", 12, TimeSpan.FromMinutes(10) };
    }
}

/// <summary>Payment lookup (10/10 min).</summary>
public sealed class AssessPaymentLookupRateLimitAttribute : TypeFilterAttribute
{
    public AssessPaymentLookupRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = new object[] { "assess-payment-lookup", 10, TimeSpan.FromMinutes(10) };
    }
}

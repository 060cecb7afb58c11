/*
 * Declares seven presets for booking, event door and public result endpoints, each wiring
 * RateLimitFilter to an action with its own name, count and window. Windows here are five or ten
 * minutes rather than an hour.
 */
using Microsoft.AspNetCore.Mvc;

namespace RennoRex.RateLimiting;

/// <summary>Booking create (20/10 min).</summary>
public sealed class AssessBookingCreateRateLimitAttribute : TypeFilterAttribute
{
    public AssessBookingCreateRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = new object[] { "assess-booking-create", 20, TimeSpan.FromMinutes(10) };
    }
}

/// <summary>Booking discount check (12/10 min).</summary>
public sealed class AssessBookingDiscountCheckRateLimitAttribute : TypeFilterAttribute
{
    public AssessBookingDiscountCheckRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = new object[] { "assess-booking-discount-check", 12, TimeSpan.FromMinutes(10) };
    }
}

/// <summary>Booking discount admin (60/10 min).</summary>
public sealed class AssessBookingDiscountAdminRateLimitAttribute : TypeFilterAttribute
{
    public AssessBookingDiscountAdminRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        // Discount checks and discount admin share a ten-minute window, but admin allows five
        // times as many calls, 60 against 12.
        Arguments = new object[] { "assess-booking-discount-admin", 60, TimeSpan.FromMinutes(10) };
    }
}

/// <summary>Booking read (300/5 min).</summary>
public sealed class AssessBookingReadRateLimitAttribute : TypeFilterAttribute
{
    public AssessBookingReadRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        // Reads get the second-largest allowance in this file after the door action: 300 in five
        // minutes averages one request per second.
        Arguments = new object[] { "assess-booking-read", 300, TimeSpan.FromMinutes(5) };
    }
}

/// <summary>Event door action (600/5 min).</summary>
public sealed class AssessEventDoorRateLimitAttribute : TypeFilterAttribute
{
    public AssessEventDoorRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = new object[] { "assess-event-door", 600, TimeSpan.FromMinutes(5) };
    }
}

/// <summary>Event door-code action (10/10 min).</summary>
public sealed class AssessEventDoorCodeRateLimitAttribute : TypeFilterAttribute
{
    public AssessEventDoorCodeRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        // The door-code preset is far tighter than the door preset: 10 in ten minutes against 600
        // in five, roughly 1 versus 120 per minute.
        Arguments = new object[] { "assess-event-door-code", 10, TimeSpan.FromMinutes(10) };
    }
}

/// <summary>Public result (120/10 min).</summary>
public sealed class AssessPublicResultRateLimitAttribute : TypeFilterAttribute
{
    public AssessPublicResultRateLimitAttribute() : base(typeof(RateLimitFilter))
    {
        Arguments = new object[] { "assess-public-result", 120, TimeSpan.FromMinutes(10) };
    }
}

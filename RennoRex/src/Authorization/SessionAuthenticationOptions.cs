/*
 * Options for the session authentication scheme: a cookie name plus three lifetimes, defaulting to
 * 24 hours, 30 days and 30 minutes.
 */
using System;
using Microsoft.AspNetCore.Authentication;

namespace RennoRex.Authorization;

public class SessionAuthenticationOptions : AuthenticationSchemeOptions
{
    public string CookieName { get; set; } = string.Empty;

    public TimeSpan SessionDuration { get; set; } = TimeSpan.FromHours(24);

    public TimeSpan RememberMeDuration { get; set; } = TimeSpan.FromDays(30);

    public TimeSpan ImpersonationDuration { get; set; } = TimeSpan.FromMinutes(30);
}

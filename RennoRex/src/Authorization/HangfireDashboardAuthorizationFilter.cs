using System.Security.Claims;
using System.Text.Encodings.Web;
using Hangfire.Dashboard;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;

namespace RennoRex.Authorization;

/// <summary>
/// Authorizes the Hangfire dashboard. The request is authenticated on demand against the console
/// scheme; access is then granted to a PlatformAdmin, or to any caller holding the
/// <c>hangfire.view</c> platform permission.
/// </summary>
public class HangfireDashboardAuthorizationFilter : IDashboardAuthorizationFilter
{
    public bool Authorize(DashboardContext context)
    {
        var httpContext = context.GetHttpContext();
        // The dashboard filter is synchronous, so authentication is blocked on here.
        var auth = httpContext.AuthenticateAsync("renvovex.console")
            .GetAwaiter().GetResult();
        // A failed or missing console authentication is denied before any role or claim checks
        // run.
        if (!auth.Succeeded || auth.Principal is null)
            return false;

        if (auth.Principal.IsInRole("PlatformAdmin"))
            return true;

        // Without the admin role, access needs this exact platform_permission claim value.
        return auth.Principal.HasClaim("platform_permission", "hangfire.view");
    }
}

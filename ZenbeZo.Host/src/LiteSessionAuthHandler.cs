using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using RalleTo.Application.Identity;
using RalleTo.Domain.Entities;
using ZenbeZo.Core.Access;
using ZenbeZo.Core.Auth;
using ZenbeZo.Core.Data;

namespace ZenbeZo.Host;

/// <summary>
/// Signs a request in from its session cookie. The principal carries the same claims the online
/// portal's controllers read, so their permission and feature checks keep working.
/// </summary>
public sealed class LiteSessionAuthHandler(
    IOptionsMonitor<AuthenticationSchemeOptions> options,
    ILoggerFactory logger,
    UrlEncoder encoder,
    LiteSessionStore sessions,
    LiteAppState state,
    TimeProvider time) : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var token = Request.Cookies[LiteHost.CookieName];
        // NoResult rather than Fail leaves the request anonymous, so endpoints that allow
        // anonymous callers still answer before setup finishes or without a cookie.
        if (state.Status != LiteStatus.Ready || string.IsNullOrEmpty(token))
        {
            return AuthenticateResult.NoResult();
        }

        // A null session is treated as ended, and the cookie is refused.
        var session = sessions.Touch(token, time.GetUtcNow());
        if (session is null)
        {
            return AuthenticateResult.Fail("The session has ended.");
        }

        var db = Context.RequestServices.GetRequiredService<LiteDbContext>();
        var account = await db.LiteUsers.AsNoTracking().Include(u => u.SchoolUser)
            .FirstOrDefaultAsync(u => u.SchoolUserId == session.UserId, Context.RequestAborted);
        // The school is looked up only when the account and its school user were found; otherwise
        // it stays null and the check below fails.
        var school = account?.SchoolUser is { } owner
            ? await db.Schools.AsNoTracking().Include(s => s.PlanRef).FirstOrDefaultAsync(s => s.Id == owner.SchoolId, Context.RequestAborted)
            : null;
        // A missing or inactive user, or a missing school, also ends the session, so the same
        // cookie fails at once on later requests.
        if (account?.SchoolUser is not { IsActive: true } user || school is null)
        {
            sessions.End(token);
            return AuthenticateResult.Fail("The account is not available.");
        }

        var principal = SchoolPrincipalFactory.Create(user, school.GetEffectiveLimits(), Scheme.Name,
            school.SubscriptionEndsAt, school.SetupCompletedAt is not null);
        // The claim is added only when a change is due, so readers must take its absence as false.
        if (account.MustChangePassword)
        {
            ((ClaimsIdentity)principal.Identity!).AddClaim(new Claim("lite_must_change_password", "true"));
        }

        // Set only on success, so LiteUser() reads the same user this handler loaded without
        // another query.
        Context.Items[LiteHost.UserItem] = user;
        Context.Items[LiteHost.TokenItem] = token;
        return AuthenticateResult.Success(new AuthenticationTicket(principal, Scheme.Name));
    }
}

public static class LiteHttpContextExtensions
{
    /// <summary>The signed-in person, as the session handler loaded them; null when no one is signed in.</summary>
    public static SchoolUser LiteUser(this HttpContext http) => (http.Items[LiteHost.UserItem] as SchoolUser)!;

    /// <summary>Signed in, and holding the permission (Owners hold every one).</summary>
    public static RouteHandlerBuilder RequireLitePermission(this RouteHandlerBuilder builder, string key) =>
        builder.RequireAuthorization().AddEndpointFilter(async (context, next) =>
            LitePermissionChecker.Has(context.HttpContext.LiteUser(), key)
                ? await next(context)
                : Results.Json(new { error = "forbidden", errors = new[] { "You do not have permission to do this." } },
                    statusCode: StatusCodes.Status403Forbidden));
}

using Microsoft.AspNetCore.Http;
using RalleTo.Application.Accounts;

namespace RennoRex.Authorization;

/// <summary>
/// The one source of truth for telling a first-party mobile app apart from a browser.
/// </summary>
/// <remarks>
/// The server decides which client it is serving; the client is never asked - a mobile client
/// tells us by presenting the platform bypass header.
/// </remarks>
public static class MobileClients
{
    /// <summary>
    /// The platform's own signal - the same header the Turnstile verification service
    /// bypasses Turnstile with.
    /// </summary>
    public const string BypassHeader = "X-Turnstile-Bypass";

    public static bool IsMobile(HttpRequest request, EvvoRix.Turnstile.ITurnstileVerificationService turnstile)
        => turnstile.IsBypassSecret(request.Headers[BypassHeader].FirstOrDefault());

    public static T WithIssuedTokens<T>(HttpContext context, T response, Func<T, AuthTokensDto, T> attach)
    {
        // The tokens are attached only if the session handler stored them in this request's Items;
        // otherwise the response is returned unchanged.
        if (context.Items.TryGetValue("issued_tokens", out var raw) &&
            raw is SessionAuthenticationHandler.IssuedTokens issued)
        {
            return attach(response, new AuthTokensDto
            {
                AccessToken = issued.AccessToken,
                AccessTokenExpiresAt = issued.AccessTokenExpiresAt,
                RefreshToken = issued.RefreshToken,
                RefreshTokenExpiresAt = issued.RefreshTokenExpiresAt,
            });
        }

        return response;
    }

    public static Microsoft.AspNetCore.Mvc.IActionResult RefreshFailed(RalleTo.Application.Identity.RefreshFailure failure)
    {
        // Unknown failures map to "invalid_refresh_token"; the message stays the same for every
        // key, so clients should branch on the error key.
        var key = failure switch
        {
            RalleTo.Application.Identity.RefreshFailure.Reused => "session_revoked",
            RalleTo.Application.Identity.RefreshFailure.NotRefreshable => "impersonation_not_refreshable",
            _ => "invalid_refresh_token",
        };
        return new Microsoft.AspNetCore.Mvc.UnauthorizedObjectResult(new
        {
            error = key,
            message = new[] { "Your session has expired. Please sign in again." },
        });
    }
}

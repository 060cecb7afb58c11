/*
 * Declares a mobile token service. It can be switched on or off, builds an access token from a
 * claims principal with scheme, session, epochs and expiry, and validates a token against an
 * expected scheme.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using RalleTo.Application.Accounts;
using RalleTo.Domain.Entities;

namespace RennoRex.Authorization;

public interface IMobileTokenService
{
    bool IsEnabled { get; }

    string CreateAccessToken(ClaimsPrincipal principal, string scheme, Guid sessionId, long userEpoch, long schoolEpoch, DateTimeOffset expiresAt);

    Task<MobileTokenPrincipal> ValidateAsync(string token, string expectedScheme);

    /// <summary>
    /// The caller supplies the refresh token and session here.
    /// </summary>
    Task<AuthTokensDto> IssueAsync(ClaimsPrincipal principal, string scheme, AuthSession session, string refreshToken);
}

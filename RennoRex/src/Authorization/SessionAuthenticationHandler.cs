using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Assess;
using RalleTo.Application.Common;
using RalleTo.Application.Identity;
using RalleTo.Domain.Constants;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RennoRex.Authorization;

/// <summary>
/// Authenticates against the AuthSessions table, either through the opaque session cookie
/// or a mobile JWT bearer token, and creates and removes those sessions on sign-in and sign-out.
/// </summary>
public partial class SessionAuthenticationHandler(
    IOptionsMonitor<SessionAuthenticationOptions> options,
    ILoggerFactory logger,
    UrlEncoder encoder,
    IApplicationDbContext db,
    IMobileTokenService tokens,
    IAuthEpochService epochs,
    IAppCache cache,
    IOptions<JwtSettings> jwt) : AuthenticationHandler<SessionAuthenticationOptions>(options, logger, encoder), IAuthenticationSignInHandler, IAuthenticationSignOutHandler
{
    /// <summary>AuthenticationProperties.Items key marking a sign-in as impersonation.</summary>
    public const string ImpersonatorItemKey = "impersonator_id";

    /// <summary>AuthenticationProperties.Items key asking for a mobile (JWT) sign-in.</summary>
    public const string MobileClientItemKey = "client_mobile";

    /// <summary>AuthSession.Client value for JWT/mobile sessions; null = site cookie.</summary>
    public const string MobileClient = "mobile";

    /// <summary>HttpContext.Items key holding tokens issued by a mobile SignInAsync, read back by the caller after its sign-in returns.</summary>
    public const string IssuedTokensItemKey = "issued_tokens";

    /// <summary>WWW-Authenticate value sent when an access token was rejected as out of date.</summary>
    public const string StaleTokenChallenge = "Bearer error=\"token_stale\"";

    private const string DeviceNameHeader = "X-Device-Name";
    private const string CloudflareCountryHeader = "CF-IPCountry";

    /// <summary>One-shot tokens returned by SignInAsync for a mobile sign-in, read back by the caller that triggered it via HttpContext.Items.</summary>
    public sealed record IssuedTokens(string AccessToken, string RefreshToken, DateTimeOffset AccessTokenExpiresAt, DateTimeOffset RefreshTokenExpiresAt);

    private static readonly TimeSpan SchoolAuthCacheTtl = TimeSpan.FromSeconds(60);
    private readonly IApplicationDbContext _db = db;
    private readonly IMobileTokenService _tokens = tokens;
    private readonly IAuthEpochService _epochs = epochs;
    private readonly IAppCache _cache = cache;
    private readonly JwtSettings _jwt = jwt.Value;
    private string? _failure;

    private TimeSpan MobileAccessDuration(bool isPersistent) =>
        isPersistent ? _jwt.RememberMeAccessTokenDuration : _jwt.AccessTokenDuration;
    private sealed record SessionCore(Guid Id, DateTimeOffset ExpiresAt, Guid? ImpersonatedByPlatformAdminId, bool IsPersistent);

    private sealed record CachedSchoolAuth(
        Guid UserId, Guid SchoolId, string Email, string Name, SchoolUserRole Role, string[] Permissions,
        bool UserIsActive, bool SchoolIsActive, DateTimeOffset? SubscriptionEndsAt, bool SetupComplete,
        PlanOverrides Overrides, PlanSnapshot Plan, bool TwoFactorRequired, bool TwoFactorEnabled,
        Guid SessionId, DateTimeOffset SessionExpiresAt, Guid? ImpersonatedByPlatformAdminId, bool IsPersistent,
        long UserEpoch, long SchoolEpoch);

    private static string SchoolAuthCacheKey(string tokenHash) => "auth:cache:School:" + tokenHash;

    /// <summary>
    /// A bearer token is tried first on the token schemes; otherwise the session cookie is looked up
    /// by its hash in AuthSessions and the principal is rebuilt from the current account rows, so a
    /// deactivated account or school stops authenticating at once.
    /// </summary>
    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        if (ReadBearerToken() is { Length: > 0 } bearer)
        {
            var bearerResult = await AuthenticateBearerAsync(bearer);
            if (!bearerResult.None)
                return bearerResult;
        }

        if (!Request.Cookies.TryGetValue(Options.CookieName, out var token) || string.IsNullOrEmpty(token))
            return AuthenticateResult.NoResult();

        var tokenHash = HashToken(token);
        var principal = Scheme.Name == "renvovex.desk"
            ? await AuthenticateSchoolAsync(tokenHash)
            : await AuthenticateAccountAsync(tokenHash);
        return principal is null
            ? AuthenticateResult.Fail("Invalid or expired session.")
            : AuthenticateResult.Success(new AuthenticationTicket(principal, Scheme.Name));
    }

    private async Task<(SessionCore Core, Guid UserId)?> FindSessionAsync(string tokenHash)
    {
        var now = DateTimeOffset.UtcNow;
        var row = await _db.AuthSessions.AsNoTracking()
            .Where(s => s.TokenHash == tokenHash && s.Scheme == Scheme.Name && s.ExpiresAt > now)
            .Select(s => new { s.Id, s.ExpiresAt, s.ImpersonatedByPlatformAdminId, s.IsPersistent, s.UserId })
            .FirstOrDefaultAsync(Context.RequestAborted);
        return row is null
            ? null
            : (new SessionCore(row.Id, row.ExpiresAt, row.ImpersonatedByPlatformAdminId, row.IsPersistent), row.UserId);
    }

    /// <summary>Console, portal, group and assess sessions: the account must still exist and be active.</summary>
    private async Task<ClaimsPrincipal?> AuthenticateAccountAsync(string tokenHash)
    {
        if (await FindSessionAsync(tokenHash) is not { } session)
            return null;
        var (core, userId) = session;
        var ct = Context.RequestAborted;
        ClaimsPrincipal? principal = Scheme.Name switch
        {
            "renvovex.console" => await _db.PlatformAdmins.AsNoTracking().FirstOrDefaultAsync(a => a.Id == userId && a.IsActive, ct) is { } admin
                ? PlatformPrincipalFactory.Create(admin, Scheme.Name) : null,
            "renvovex.portal" => await _db.Parents.AsNoTracking().FirstOrDefaultAsync(p => p.Id == userId && p.IsActive, ct) is { } parent
                ? ParentPrincipalFactory.Create(parent, Scheme.Name) : null,
            "renvovex.group" => await _db.GroupOwners.AsNoTracking().FirstOrDefaultAsync(o => o.Id == userId && o.IsActive, ct) is { } owner
                ? GroupPrincipalFactory.Create(owner, Scheme.Name) : null,
            // An Assess member's role and permissions follow its school link, so they are resolved
            // by the session read rather than taken from the row.
            "renvovex.assess" => await Context.RequestServices.GetRequiredService<IAssessAuthService>().GetSessionAsync(userId, ct) is { } assess
                ? AssessPrincipalFactory.Create(assess.UserId, assess.OrganisationId, assess.Email, assess.UserName,
                    Enum.Parse<AssessOrgRole>(assess.Role), assess.Permissions, Scheme.Name, assess.TwoFactorRequired && !assess.TwoFactorEnabled) : null,
            _ => null,
        };
        if (principal is not null)
            AddSessionClaims(principal, core);
        return principal;
    }

    /// <summary>
    /// Desk sessions are served from a short cache keyed by the token hash; the cached entry
    /// carries the epochs it was read under, so a user or school epoch bump forces a fresh read and
    /// a revoked session fails.
    /// </summary>
    private async Task<ClaimsPrincipal?> AuthenticateSchoolAsync(string tokenHash)
    {
        var cacheKey = SchoolAuthCacheKey(tokenHash);
        var auth = await _cache.GetAsync<CachedSchoolAuth>(cacheKey, Context.RequestAborted);
        if (auth is not null)
        {
            var epoch = await _epochs.GetAsync(Scheme.Name, auth.UserId, auth.SchoolId, auth.SessionId);
            if (epoch.SessionRevoked)
            {
                await _cache.RemoveAsync(cacheKey);
                return null;
            }
            if (auth.SessionExpiresAt <= DateTimeOffset.UtcNow || epoch.IsStale(auth.UserEpoch, auth.SchoolEpoch))
                auth = null;
        }

        if (auth is null)
        {
            auth = await LoadSchoolAuthAsync(tokenHash);
            if (auth is null)
                return null;
            await _cache.SetAsync(cacheKey, auth, SchoolAuthCacheTtl);
        }

        if (!auth.UserIsActive || !auth.SchoolIsActive)
            return null;

        var principal = SchoolPrincipalFactory.Create(
            new SchoolUserIdentity(auth.UserId, auth.SchoolId, auth.Email, auth.Name, auth.Role, auth.Permissions),
            School.ResolveLimits(auth.Overrides, auth.Plan),
            Scheme.Name,
            auth.SubscriptionEndsAt,
            auth.SetupComplete,
            auth.TwoFactorRequired && !auth.TwoFactorEnabled);
        AddSessionClaims(principal, new SessionCore(auth.SessionId, auth.SessionExpiresAt, auth.ImpersonatedByPlatformAdminId, auth.IsPersistent));
        return principal;
    }

    private async Task<CachedSchoolAuth?> LoadSchoolAuthAsync(string tokenHash)
    {
        if (await FindSessionAsync(tokenHash) is not { } session)
            return null;
        var (core, userId) = session;
        var ct = Context.RequestAborted;
        var user = await _db.SchoolUsers.AsNoTracking().FirstOrDefaultAsync(u => u.Id == userId, ct);
        if (user is null)
            return null;
        var school = await _db.Schools.AsNoTracking().Include(s => s.PlanRef).FirstOrDefaultAsync(s => s.Id == user.SchoolId, ct);
        if (school is null)
            return null;
        var twoFactor = await _db.TwoFactorCredentials.AsNoTracking()
            .Where(c => c.Scheme == Scheme.Name && c.OwnerId == user.Id)
            .Select(c => new { c.Required, c.Enabled })
            .FirstOrDefaultAsync(ct);
        var epoch = await _epochs.GetAsync(Scheme.Name, user.Id, school.Id, core.Id);
        return new CachedSchoolAuth(
            user.Id, school.Id, user.Email, user.Name, user.Role, user.Permissions,
            user.IsActive, school.IsActive, school.SubscriptionEndsAt, school.SetupCompletedAt is not null,
            PlanOverrides.From(school), PlanSnapshot.From(school.PlanRef),
            twoFactor?.Required ?? false, twoFactor?.Enabled ?? false,
            core.Id, core.ExpiresAt, core.ImpersonatedByPlatformAdminId, core.IsPersistent,
            epoch.UserEpoch, epoch.SchoolEpoch);
    }

    /// <summary>"sid" lets sign-out and the session lists find this session; "impersonator" marks a platform admin acting as the user.</summary>
    private static void AddSessionClaims(ClaimsPrincipal principal, SessionCore session)
    {
        if (principal.Identity is not ClaimsIdentity identity)
            return;
        identity.AddClaim(new Claim("sid", session.Id.ToString()));
        if (session.ImpersonatedByPlatformAdminId is { } impersonatorId)
            identity.AddClaim(new Claim("impersonator", impersonatorId.ToString()));
    }

    private async Task<AuthenticateResult> AuthenticateBearerAsync(string bearer)
    {
        // Token-based schemes only
        if ((Scheme.Name is not ("renvovex.desk" or "renvovex.portal")) || !_tokens.IsEnabled)
            return AuthenticateResult.NoResult();

        var validated = await _tokens.ValidateAsync(bearer, Scheme.Name);
        if (validated is null)
        {
            // _failure is read by HandleChallengeAsync to put the reason into WWW-Authenticate,
            // e.g. Bearer error="token_stale".
            _failure = "invalid_token";
            return AuthenticateResult.Fail("Invalid or expired access token.");
        }
        var principal = validated.Principal;
        // The null-forgiving parse assumes every validated token carries a NameIdentifier claim; a
        // missing or malformed one throws here instead of failing authentication.
        var userId = Guid.Parse(principal.FindFirstValue(ClaimTypes.NameIdentifier)!);
        Guid? tokenSchoolId = Guid.TryParse(principal.FindFirstValue("school_id"), out var sid) ? sid : null;
        var epoch = await _epochs.GetAsync(Scheme.Name, userId, tokenSchoolId, validated.SessionId);
        if (epoch.SessionRevoked)
        {
            _failure = "session_revoked";
            return AuthenticateResult.Fail("This session has been signed out.");
        }
        // Checked after revocation, so a revoked session reports session_revoked rather than
        // token_stale even when its epochs are also out of date.
        if (epoch.IsStale(validated.UserEpoch, validated.SchoolEpoch))
        {
            _failure = "token_stale";
            return AuthenticateResult.Fail("Access token is out of date.");
        }
        // When the epoch store can't answer, revocation is confirmed from AuthSessions instead; a
        // row that was deleted or has expired fails the token.
        if (!epoch.Available)
        {
            // Epoch backend unavailable: fall back to the database
            var stillActive = await _db.AuthSessions.AnyAsync(s =>
                s.Id == validated.SessionId && s.Scheme == Scheme.Name && s.ExpiresAt > DateTimeOffset.UtcNow);
            if (!stillActive)
            {
                _failure = "session_revoked";
                return AuthenticateResult.Fail("This session has been signed out.");
            }
        }
        // The session id is added as a "sid" claim so SignOutAsync can find and revoke the bearer
        // session without a cookie.
        if (principal.Identity is ClaimsIdentity ci)
            ci.AddClaim(new Claim("sid", validated.SessionId.ToString()));
        return AuthenticateResult.Success(new AuthenticationTicket(principal, Scheme.Name));
    }

    private string? ReadBearerToken()
    {
        // Only the first Authorization value is read; the "Bearer " prefix is matched
        // case-insensitively and the rest is trimmed.
        var header = Request.Headers.Authorization.FirstOrDefault();
        if (header is not null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            return header["Bearer ".Length..].Trim();

        // Hub connections can't always set headers, so /hubs/* alone reads ?access_token=.
        if (Request.Path.StartsWithSegments("/hubs", StringComparison.OrdinalIgnoreCase))
            return Request.Query["access_token"].FirstOrDefault();

        return null;
    }

    protected override Task HandleChallengeAsync(AuthenticationProperties properties)
    {
        if (_failure is not null)
            Response.Headers.WWWAuthenticate = $"Bearer error=\"{_failure}\"";
        return base.HandleChallengeAsync(properties);
    }

    /// <summary>Creates a session: a mobile sign-in gets a JWT and refresh token handed back through HttpContext.Items, any other sign-in gets the session cookie.</summary>
    public async Task SignInAsync(ClaimsPrincipal user, AuthenticationProperties? properties)
    {
        var userId = Guid.Parse(user.FindFirstValue(ClaimTypes.NameIdentifier)!);
        // Every sign-in mints an opaque token regardless of client.
        var token = Base64UrlTextEncoder.Encode(RandomNumberGenerator.GetBytes(32));
        var ip = Request.HttpContext.Connection.RemoteIpAddress?.ToString();
        Guid? impersonatorId = properties?.Items.TryGetValue(ImpersonatorItemKey, out var rawImp) == true && Guid.TryParse(rawImp, out var parsedImp) ? parsedImp : null;
        var isPersistent = properties?.IsPersistent == true;
        // Impersonation takes precedence over remember-me, so an impersonated sign-in always gets
        // ImpersonationDuration whatever IsPersistent says.
        var duration = impersonatorId is not null ? Options.ImpersonationDuration : isPersistent ? Options.RememberMeDuration : Options.SessionDuration;
        var now = DateTimeOffset.UtcNow;
        // An impersonated sign-in never becomes mobile, and the mobile request is ignored when the
        // token service is disabled, so these fall back to a cookie.
        var isMobile = impersonatorId is null && (properties?.Items.ContainsKey(MobileClientItemKey) ?? false)
            && _tokens.IsEnabled;

        var session = new AuthSession
        {
            TokenHash = HashToken(token), Scheme = Scheme.Name, UserId = userId,
            ExpiresAt = now.Add(duration), IpAddress = ip,
            ImpersonatedByPlatformAdminId = impersonatorId,
            IsPersistent = isPersistent,
        };
        session.Client = isMobile ? MobileClient : null;
        session.UserAgent = Request.Headers.UserAgent.ToString() is { Length: > 0 } ua ? ua : null;
        session.DeviceName = Request.Headers[DeviceNameHeader].ToString() is { Length: > 0 } dn ? dn : null;
        // The country comes from the CF-IPCountry header as sent, so it is only as reliable as
        // whatever sets that header in front of the service.
        session.Location = CountryLookup.FromIsoCode(Request.Headers[CloudflareCountryHeader]);
        // The refresh token is handed back with the access token through Context.Items.
        string? refreshToken = null;
        if (isMobile)
        {
            refreshToken = Base64UrlTextEncoder.Encode(RandomNumberGenerator.GetBytes(32));
            session.RefreshTokenHash = HashToken(refreshToken);
            // The refresh lifetime is separate from ExpiresAt, which for mobile sessions holds the
            // access token expiry.
            session.RefreshExpiresAt = now.Add(_jwt.RefreshTokenDuration);
            // Mobile access tokens follow JwtSettings rather than the cookie session duration.
            session.ExpiresAt = now.Add(MobileAccessDuration(isPersistent));
        }
        _db.AuthSessions.Add(session);
        // The session is saved before tokens are issued so that session.Id exists to embed in the
        // JWT.
        await _db.SaveChangesAsync();
        if (isMobile)
        {
            // The refresh token is non-null here because it was set in the matching isMobile
            // branch above.
            await IssueMobileTokensAsync(user, session, refreshToken!);
        }
        if (!isMobile)
        {
            Response.Cookies.Append(Options.CookieName, token, new CookieOptions
            {
                HttpOnly = true,
                Secure = true,
                SameSite = SameSiteMode.None,
                // The cookie expires with the session.
                Expires = now.Add(duration)
            });
        }
    }

    private async Task IssueMobileTokensAsync(ClaimsPrincipal user, AuthSession session, string refreshToken)
    {
        var schoolId = Guid.TryParse(user.FindFirstValue("school_id"), out var sid) ? sid : (Guid?)null;
        // The current epochs are embedded in the token so a later epoch bump makes IsStale reject
        // it.
        var (userEpoch, schoolEpoch) = await _epochs.GetForIssueAsync(Scheme.Name, session.UserId, schoolId);
        var jwtTok = _tokens.CreateAccessToken(user, Scheme.Name, session.Id, userEpoch, schoolEpoch, session.ExpiresAt);
        // RefreshExpiresAt is always set for mobile sessions before this is called, so .Value
        // cannot throw on this path.
        Context.Items[IssuedTokensItemKey] = new IssuedTokens(jwtTok, refreshToken, session.ExpiresAt, session.RefreshExpiresAt!.Value);
    }

    public async Task SignOutAsync(AuthenticationProperties? properties)
    {
        // A cookie takes precedence: when both a cookie and a bearer "sid" are present, only the
        // cookie's session is removed.
        if (Request.Cookies.TryGetValue(Options.CookieName, out var token) && !string.IsNullOrEmpty(token))
        {
            // This site's cookie path.
            var tokenHash = HashToken(token);
            await _db.AuthSessions.Where(s => s.TokenHash == tokenHash && s.Scheme == Scheme.Name)
                .ExecuteDeleteAsync();
            // Only the desk scheme caches school auth by token hash, so the entry is dropped to
            // stop the deleted session authenticating from cache for up to SchoolAuthCacheTtl.
            if (Scheme.Name == "renvovex.desk")
                await _cache.RemoveAsync(SchoolAuthCacheKey(tokenHash));
        }
        else if (Guid.TryParse(Context.User.FindFirstValue("sid"), out var sessionId))
        {
            // A bearer token the client holds itself.
            await _db.AuthSessions.Where(s => s.Id == sessionId && s.Scheme == Scheme.Name)
                .ExecuteDeleteAsync();
            // Marking the session revoked in the epoch store makes outstanding access tokens fail
            // before their expiry, not just the deleted row.
            await _epochs.RevokeSessionAsync(sessionId);
        }
        // Runs on both paths, so a bearer sign-out also clears any stale cookie the client holds.
        Response.Cookies.Delete(Options.CookieName);
    }

    private static string HashToken(string token) => SessionTokens.Hash(token);
}

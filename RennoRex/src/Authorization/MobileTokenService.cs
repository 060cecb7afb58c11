/*
 * Mints and checks HS256 access tokens for mobile clients, carrying a flattened copy of the
 * caller's identity claims under short keys plus session id, scheme and two epoch numbers.
 * IssueAsync looks up the current user and school epochs, calls CreateAccessToken and packages the
 * token with the refresh token it was given. ValidateAsync reverses the mapping: it verifies
 * signature, issuer, audience and lifetime, rejects tokens for another scheme or lacking a session
 * id or subject, and rebuilds a ClaimsPrincipal with the original claim types. The key is built
 * once in the constructor; when settings are not configured it stays null, so minting throws and
 * validation returns null.
 */
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using RalleTo.Application.Identity;

namespace RennoRex.Authorization;

/// <summary>
/// Mints and validates the app's own mobile access tokens. Symmetric HS256 - signed and
/// verified in-process with one shared secret.
/// </summary>
public class MobileTokenService : IMobileTokenService
{
    private readonly JwtSettings _settings;
    private readonly IAuthEpochService _epochs;
    /// <summary>
    /// Null when JwtSettings.IsConfigured is false; IsEnabled and both token paths depend on this.
    /// </summary>
    private readonly SymmetricSecurityKey? _key;
    /// <summary>
    /// With inbound mapping off, short names such as "sub" and "rl" come back exactly as written,
    /// which is what ValidateAsync looks them up by.
    /// </summary>
    private readonly JsonWebTokenHandler _handler = new() { MapInboundClaims = false };

    public MobileTokenService(IOptions<JwtSettings> settings, IAuthEpochService epochs)
    {
        _settings = settings.Value;
        _epochs = epochs;
        // The key bytes are the UTF-8 encoding of SigningKey, and the same key both signs and
        // verifies.
        _key = _settings.IsConfigured ? new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_settings.SigningKey)) : null;
    }

    public bool IsEnabled => _key is not null;

    public string CreateAccessToken(ClaimsPrincipal principal, string scheme, Guid sessionId, long userEpoch, long schoolEpoch, DateTimeOffset expiresAt)
    {
        if (_key is null)
            throw new InvalidOperationException("Mobile tokens are not configured - check IsEnabled before minting.");

        // Fixed claims: subject, a fresh jti for every token, session id, scheme, and both epochs
        // as numbers.
        var claims = new Dictionary<string, object?>
        {
            ["sub"] = principal.FindFirstValue(ClaimTypes.NameIdentifier),
            ["jti"] = Guid.NewGuid().ToString(),
            ["sid"] = sessionId.ToString(),
            ["sch"] = scheme,
            ["ue"] = userEpoch,
            ["se"] = schoolEpoch,
        };

        // Re-derived identity, evaluated at issuance - never rebuilt from any old token.
        AddIfPresent(claims, "nm", principal.FindFirstValue(ClaimTypes.Name));
        AddIfPresent(claims, "em", principal.FindFirstValue(ClaimTypes.Email));
        // FindFirstValue copies only the first claim of each type, so a principal with several
        // roles carries just one "rl"; missing or empty values add no key at all.
        AddIfPresent(claims, "rl", principal.FindFirstValue(ClaimTypes.Role));
        AddIfPresent(claims, "scid", principal.FindFirstValue("school_id"));

        // Multi-valued claims become arrays; empty lists are left out, so GetStrings later finds
        // no key and yields nothing.
        var permissions = principal.FindAll("permission").Select(c => c.Value).ToArray();
        if (permissions.Length != 0)
            claims["pm"] = permissions;
        var features = principal.FindAll("feature").Select(c => c.Value).ToArray();
        if (features.Length != 0)
            claims["ft"] = features;

        var subscriptionEnds = principal.FindFirst("subscription_ends_at");
        if (subscriptionEnds is not null)
            claims["sxp"] = subscriptionEnds.Value;
        // Flags are written only when the claim is exactly "true", and then as a boolean rather
        // than a string.
        if (principal.HasClaim("setup_complete", "true"))
            claims["stp"] = true;
        if (principal.HasClaim("two_factor_setup_required", "true"))
            claims["tfr"] = true;

        // Expiry is whatever the caller passes (IssueAsync uses the session's expiry), not a fixed
        // lifetime.
        var descriptor = new SecurityTokenDescriptor
        {
            Issuer = _settings.Issuer,
            Audience = _settings.Audience,
            Expires = expiresAt.UtcDateTime,
            IssuedAt = DateTime.UtcNow,
            Claims = claims!,
            SigningCredentials = new SigningCredentials(_key, SecurityAlgorithms.HmacSha256),
        };
        return _handler.CreateToken(descriptor);
    }

    public async Task<MobileTokenPrincipal?> ValidateAsync(string token, string expectedScheme)
    {
        // A disabled service answers like an invalid token, with null.
        if (!IsEnabled)
            return null;

        // One minute of clock skew means a token is still accepted up to 60 seconds past its exp.
        var result = await _handler.ValidateTokenAsync(token, new TokenValidationParameters
        {
            ValidateIssuer = true,
            ValidIssuer = _settings.Issuer,
            ValidateAudience = true,
            ValidAudience = _settings.Audience,
            ValidateIssuerSigningKey = true,
            IssuerSigningKey = _key,
            ValidateLifetime = true,
            ClockSkew = TimeSpan.FromMinutes(1),
        });

        if (!result.IsValid)
            return null;

        var claims = result.Claims;
        // A token minted for one scheme must not authenticate another.
        if (GetString(claims, "sch") != expectedScheme)
            return null;
        // The session id must parse as a Guid or the token is rejected.
        if (!Guid.TryParse(GetString(claims, "sid"), out var sessionId))
            return null;
        var subject = GetString(claims, "sub");
        if (string.IsNullOrEmpty(subject))
            return null;

        // Short keys are mapped back to the claim types the rest of the pipeline reads, mirroring
        // CreateAccessToken.
        var rebuilt = new List<Claim> { new(ClaimTypes.NameIdentifier, subject) };
        AddIfPresent(rebuilt, ClaimTypes.Name, GetString(claims, "nm"));
        AddIfPresent(rebuilt, ClaimTypes.Email, GetString(claims, "em"));
        AddIfPresent(rebuilt, ClaimTypes.Role, GetString(claims, "rl"));
        AddIfPresent(rebuilt, "school_id", GetString(claims, "scid"));
        foreach (var p in GetStrings(claims, "pm"))
            rebuilt.Add(new Claim("permission", p));
        foreach (var f in GetStrings(claims, "ft"))
            rebuilt.Add(new Claim("feature", f));
        // Any "sxp" value yields a claim, even one that converts to an empty string.
        if (claims.TryGetValue("sxp", out var subEnds))
            rebuilt.Add(new Claim("subscription_ends_at", subEnds?.ToString() ?? string.Empty));
        // Only a boolean true counts; a string "true" would not set the flag.
        if (claims.TryGetValue("stp", out var setupDone) && setupDone is true)
            rebuilt.Add(new Claim("setup_complete", "true"));
        if (claims.TryGetValue("tfr", out var setupRequired) && setupRequired is true)
            rebuilt.Add(new Claim("two_factor_setup_required", "true"));

        // Setting Role as the role claim type lets IsInRole checks such as the SchoolAdmin one
        // work on this principal.
        var principal = new ClaimsPrincipal(new ClaimsIdentity(
            rebuilt,
            expectedScheme,
            ClaimTypes.Name,
            ClaimTypes.Role));

        // Missing or unparsable epochs become 0 through GetLong.
        return new MobileTokenPrincipal(
            principal,
            sessionId,
            GetLong(claims, "ue"),
            GetLong(claims, "se"));
    }

    public async Task<RalleTo.Application.Accounts.AuthTokensDto> IssueAsync(
        ClaimsPrincipal principal,
        string scheme,
        RalleTo.Domain.Entities.AuthSession session,
        string refreshToken)
    {
        // A missing or non-Guid school_id means the epoch lookup runs with no school.
        var schoolId = Guid.TryParse(principal.FindFirstValue("school_id"), out var s) ? s : (Guid?)null;
        var (userEpoch, schoolEpoch) = await _epochs.GetForIssueAsync(scheme, session.UserId, schoolId);

        // The access token expires with the session itself.
        var access = CreateAccessToken(principal, scheme, session.Id, userEpoch, schoolEpoch, session.ExpiresAt);
        return new RalleTo.Application.Accounts.AuthTokensDto
        {
            AccessToken = access,
            AccessTokenExpiresAt = session.ExpiresAt,
            RefreshToken = refreshToken,
            RefreshTokenExpiresAt = session.RefreshExpiresAt ?? session.ExpiresAt,
        };
    }

    private static void AddIfPresent(IDictionary<string, object?> claims, string type, string? value)
    {
        if (!string.IsNullOrEmpty(value))
            claims[type] = value;
    }

    private static void AddIfPresent(List<Claim> claims, string type, string? value)
    {
        if (!string.IsNullOrEmpty(value))
            claims.Add(new Claim(type, value));
    }

    private static string? GetString(IDictionary<string, object> claims, string key)
        => claims.TryGetValue(key, out var v) ? v?.ToString() : null;

    /// <summary>
    /// Returns 0 when the key is absent or the value does not parse as a long.
    /// </summary>
    private static long GetLong(IDictionary<string, object> claims, string key)
        => claims.TryGetValue(key, out var v) && long.TryParse(v?.ToString(), out var n) ? n : 0;

    /// <summary>
    /// A permission list survives the round trip as either a single string or a JSON array; both
    /// are flattened to the individual slugs the ordinary claims pipeline expects.
    /// </summary>
    private static IEnumerable<string> GetStrings(IDictionary<string, object> claims, string key)
    {
        if (!claims.TryGetValue(key, out var v) || v is null)
            return [];
        // The string arm must come before the IEnumerable arm, because a string is itself
        // enumerable and would otherwise be split into single characters.
        return v switch
        {
            string s => [s],
            IEnumerable<string> strings => strings,
            System.Collections.IEnumerable enumerable => enumerable.Cast<object?>().Select(o => o?.ToString()).Where(o => !string.IsNullOrEmpty(o))!,
            _ => [v.ToString()!],
        };
    }
}

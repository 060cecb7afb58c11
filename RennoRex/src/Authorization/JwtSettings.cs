namespace RennoRex.Authorization;

/// <summary>
/// JWT configuration. Access-token lifetimes are read from here, not hard-coded.
/// </summary>
public class JwtSettings
{
    public const string SectionName = "JwtSettings";

    /// <summary>True once a signing key has been provided.</summary>
    public bool IsConfigured => !string.IsNullOrWhiteSpace(SigningKey);

    /// <summary>
    /// Left empty, IsConfigured is false.
    /// </summary>
    public string SigningKey { get; set; } = string.Empty;
    public string Issuer { get; set; } = "rennorex";
    public string Audience { get; set; } = "renvovex-mobile";

    /// <summary>
    /// How long an access token is valid (exp = iat + this).
    /// </summary>
    public TimeSpan AccessTokenDuration { get; set; } = TimeSpan.FromDays(7);

    /// <summary>
    /// How long a Remember Me access token is valid (exp = iat + this) — 30 days.
    /// </summary>
    public TimeSpan RememberMeAccessTokenDuration { get; set; } = TimeSpan.FromDays(30);

    /// <summary>
    /// Sets the default refresh-token rolling window.
    /// </summary>
    public TimeSpan RefreshTokenDuration { get; set; } = TimeSpan.FromDays(90);

    /// <summary>
    /// Keeps a just-rotated copy usable just long enough for one interrupted successor response.
    /// </summary>
    public TimeSpan RefreshTokenGrace { get; set; } = TimeSpan.FromSeconds(60);
}

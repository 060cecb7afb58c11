namespace EvvoRix.Turnstile;

/// <summary>
/// Bound from the "TurnstileSettings" section.
/// </summary>
public class TurnstileSettings
{
    public const string SectionName = "TurnstileSettings";

    /// <summary>
    /// Siteverify API base address; must end with a slash.
    /// </summary>
    public string BaseUrl { get; set; } = "https://challenges.cloudflare.com/turnstile/v0/";

    public string SecretKey { get; set; } = string.Empty;

    /// <summary>
    /// A request carrying this value in its bypass header skips the remote check; null or empty
    /// turns the bypass off.
    /// </summary>
    public string? BypassSecret { get; set; }
}

using Microsoft.Extensions.Configuration;

namespace EvvoRix.AI;

/// <summary>
/// Bound from the "AiSettings" configuration section by AddRenvovexAi.
/// </summary>
public class AiSettings
{
    /// <summary>
    /// Whether the AI features are switched on.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Optional override for the API base URL. Leave empty to use Anthropic's default. Set
    /// this to route through an Anthropic-compatible gateway or proxy.
    /// </summary>
    public string BaseUrl { get; set; } = string.Empty;

    public string ApiKey { get; set; } = string.Empty;

    /// <summary>
    /// The model id to request, for example <c>claude-sonnet-4-6</c>. Kept in configuration
    /// so it can move forward without a code change.
    /// </summary>
    public string Model { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to 20 when configuration leaves it unset.
    /// </summary>
    public int RequestsPerMinute { get; set; } = 20;
}

using System.Text.Json;
using System.Text.Json.Serialization;

namespace Calsario.Hubtel.Payments.Models;

/// <summary>
/// Represents the locally relevant fields returned by Hubtel after payment initiation.
/// </summary>
public sealed class Payment
{
    /// <summary>The checkout URL to which the customer should be redirected.</summary>
    [JsonPropertyName("checkoutUrl")]
    public string? CheckoutUrl { get; init; }

    /// <summary>Hubtel's unique identifier for this checkout, returned by v2 initiation.</summary>
    [JsonPropertyName("checkoutId")]
    public string? CheckoutId { get; init; }

    /// <summary>The caller-supplied or generated unique identifier for this payment.</summary>
    [JsonPropertyName("clientReference")]
    public string? ClientReference { get; init; }

    /// <summary>Additional fields retained for future diagnostic or reconciliation use.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? AdditionalData { get; init; }
}

using System.Text.Json.Serialization;

namespace EvvoRix.Payments;

/// <summary>
/// Hubtel's callback payload.
/// Hubtel POSTs this to your callbackUrl after a transaction is completed.
/// </summary>
public record HubtelCallbackPayload
{
    /// <summary>
    /// Names are pinned so binding does not depend on the serializer's naming policy.
    /// </summary>
    [JsonPropertyName("ResponseCode")]
    public string ResponseCode { get; init; } = null!;

    [JsonPropertyName("Status")]
    public string Status { get; init; } = null!;

    /// <summary>
    /// Initialised with null! to satisfy nullability; nothing here stops a payload with no Data
    /// from binding as null.
    /// </summary>
    [JsonPropertyName("Data")]
    public HubtelCallbackData Data { get; init; } = null!;
}

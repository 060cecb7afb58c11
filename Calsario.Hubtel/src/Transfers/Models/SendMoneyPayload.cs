/*
 * Request body for sending money to a mobile number. The attributes fix the JSON names, including
 * PrimaryCallbackURL with its upper-case URL suffix.
 */
using System.Text.Json.Serialization;

namespace Calsario.Hubtel.Transfers.Models;

internal sealed class SendMoneyPayload
{
    /// <summary>
    /// Recipient name and email are optional and may be null; every other member must be set at
    /// creation.
    /// </summary>
    [JsonPropertyName("RecipientName")]
    public string? RecipientName { get; init; }

    [JsonPropertyName("RecipientMsisdn")]
    public required string RecipientMsisdn { get; init; }

    [JsonPropertyName("CustomerEmail")]
    public string? CustomerEmail { get; init; }

    [JsonPropertyName("Channel")]
    public required string Channel { get; init; }

    [JsonPropertyName("Amount")]
    public required decimal Amount { get; init; }

    [JsonPropertyName("PrimaryCallbackURL")]
    public required string PrimaryCallbackUrl { get; init; }

    [JsonPropertyName("Description")]
    public required string Description { get; init; }

    [JsonPropertyName("ClientReference")]
    public required string ClientReference { get; init; }
}

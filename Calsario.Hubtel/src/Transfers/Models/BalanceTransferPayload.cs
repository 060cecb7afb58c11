/*
 * Request body for a balance transfer. The attributes fix the capitalised JSON names, and every
 * required member must be set when an instance is created.
 */
using System.Text.Json.Serialization;

namespace Calsario.Hubtel.Transfers.Models;

internal sealed class BalanceTransferPayload
{
    [JsonPropertyName("Description")]
    public required string Description { get; init; }

    [JsonPropertyName("Amount")]
    public required decimal Amount { get; init; }

    [JsonPropertyName("ClientReference")]
    public required string ClientReference { get; init; }

    [JsonPropertyName("DestinationAccountNumber")]
    public required string DestinationAccountNumber { get; init; }

    [JsonPropertyName("PrimaryCallbackUrl")]
    public required string PrimaryCallbackUrl { get; init; }
}

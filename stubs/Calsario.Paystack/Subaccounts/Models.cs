// Stand-in for the Calsario.Paystack client library: subaccount request and response models.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Calsario.Paystack.Subaccounts.Models;

public sealed class CreateSubaccountRequest
{
    public required string BusinessName { get; init; }
    public required string SettlementBank { get; init; }
    public required string AccountNumber { get; init; }
    public decimal PercentageCharge { get; init; }
    public string? PrimaryContactName { get; init; }
    public string? PrimaryContactEmail { get; init; }
}

public sealed class UpdateSubaccountRequest
{
    public string? BusinessName { get; init; }
    public string? SettlementBank { get; init; }
    public string? AccountNumber { get; init; }
    public decimal? PercentageCharge { get; init; }
    public string? PrimaryContactName { get; init; }
    public string? PrimaryContactEmail { get; init; }
}

public sealed class Subaccount
{
    public string? SubaccountCode { get; init; }
    public string? AccountNumber { get; init; }
    public string? SettlementBank { get; init; }
    public decimal PercentageCharge { get; init; }
    public string? PrimaryContactName { get; init; }
    public string? PrimaryContactEmail { get; init; }
    public bool Active { get; init; }

    /// <summary>Every field not modelled above, as sent.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement> AdditionalData { get; init; } = new Dictionary<string, JsonElement>();
}

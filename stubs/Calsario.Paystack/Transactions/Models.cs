// Stand-in for the Calsario.Paystack client library: transaction request and response models.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Calsario.Paystack.Transactions.Models;

public sealed class InitializeTransactionRequest
{
    public required string Email { get; init; }

    /// <summary>In the currency's minor unit.</summary>
    public required long Amount { get; init; }

    public string? Reference { get; init; }
    public string? CallbackUrl { get; init; }
    public IReadOnlyDictionary<string, string>? Metadata { get; init; }
    public string? Subaccount { get; init; }
    public long? TransactionCharge { get; init; }
    public string? Bearer { get; init; }
    public string? Currency { get; init; }
}

public sealed class TransactionInitialization
{
    public string? AuthorizationUrl { get; init; }
    public string? Reference { get; init; }
}

public sealed class Transaction
{
    public string? Status { get; init; }
    public long? Amount { get; init; }
    public string? Currency { get; init; }

    /// <summary>Every field not modelled above (metadata included), as sent.</summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement> AdditionalData { get; init; } = new Dictionary<string, JsonElement>();
}

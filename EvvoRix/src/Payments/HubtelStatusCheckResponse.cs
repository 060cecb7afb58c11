/*
 * These records receive the status check reply through case-insensitive JSON binding. The outer
 * record holds the provider's message and code, but only its Data part is handed back to callers.
 * Every field is nullable, so a missing field stays null instead of failing the bind.
 */
namespace EvvoRix.Payments;

/// <summary>
/// Response of the Hubtel transaction status check. Amounts here are in MAJOR currency units.
/// </summary>
public record HubtelStatusCheckResponse
{
    public string? Message { get; init; }
    public string? ResponseCode { get; init; }
    public HubtelStatusCheckData? Data { get; init; }
}

public record HubtelStatusCheckData
{
    public DateTimeOffset? Date { get; init; }
    public string? Status { get; init; }
    public string? TransactionId { get; init; }
    public string? ExternalTransactionId { get; init; }
    public string? PaymentMethod { get; init; }
    public string? ClientReference { get; init; }
    public string? CurrencyCode { get; init; }
    public decimal? Amount { get; init; }
    public decimal? Charges { get; init; }
    public decimal? AmountAfterCharges { get; init; }
    public bool? IsFulfilled { get; init; }
}

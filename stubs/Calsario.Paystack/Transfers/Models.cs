// Stand-in for the Calsario.Paystack client library: transfer, recipient and balance models.
namespace Calsario.Paystack.Transfers.Models;

public sealed class CreateTransferRecipientRequest
{
    /// <summary>"ghipss", "mobile_money", ...</summary>
    public required string Type { get; init; }
    public required string Name { get; init; }
    public string? AccountNumber { get; init; }
    public string? BankCode { get; init; }
    public string? Currency { get; init; }
}

public sealed class TransferRecipient
{
    public string? RecipientCode { get; init; }
}

public sealed class BulkTransferRequest
{
    public string? Currency { get; init; }
    public string Source { get; init; } = "balance";
    public required List<BulkTransferItem> Transfers { get; init; }
}

public sealed class BulkTransferItem
{
    /// <summary>In the currency's minor unit.</summary>
    public long Amount { get; init; }
    public required string Recipient { get; init; }
    public string? Reference { get; init; }
    public string? Reason { get; init; }
}

public sealed class BulkTransferResult
{
    public string? Reference { get; init; }
    public string? TransferCode { get; init; }
}

public sealed class Transfer
{
    public string? Status { get; init; }
}

public sealed class BalanceEntry
{
    public string? Currency { get; init; }

    /// <summary>In the currency's minor unit.</summary>
    public long Balance { get; init; }
}

using System.Text.Json.Serialization;

namespace EvvoRix.Payments;

// Hubtel Balance Transfer envelope:
//
//   { "ResponseCode": "0000", "Message": "Successful",
//     "Data": { "ClientReference": "...", "Description": "...",
//               "Amount": 10, "Charges": 0, "Meta": "{...}", "RecipientName": "JANE SAMPLE" } }
//
// All fields are tolerant — Hubtel's schema varies by account product and
// we don't want a missing optional field to blow up the whole response.

/// <summary>Request body for POST /members/{AccountNumber}/transfer.</summary>
public record HubtelBalanceTransferRequest
{
    /// <summary>
    /// The required members force every field to be set when the request is constructed, so a
    /// request cannot be built with any of them left unset.
    /// </summary>
    public required string Description { get; init; }
    /// <summary>
    /// The amount is stated in major currency units and held as decimal, so fractional amounts keep
    /// their exact value.
    /// </summary>
    public required decimal AmountMajor { get; init; }
    public required string ClientReference { get; init; }
    public required string DestinationAccountNumber { get; init; }
    public required string PrimaryCallbackUrl { get; init; }
}

public record HubtelBalanceTransferEnvelope
{
    public string? ResponseCode { get; init; }
    public string? Message { get; init; }
    public HubtelBalanceTransferData? Data { get; init; }
}

public record HubtelBalanceTransferData
{
    public string? ClientReference { get; init; }
    public string? Description { get; init; }
    /// <summary>
    /// Nullable so that an absent amount reads as null rather than zero, which would look like a
    /// real zero-value transfer.
    /// </summary>
    public decimal? Amount { get; init; }
    public decimal? Charges { get; init; }
    /// <summary>Raw JSON string; Hubtel double-encodes this so we keep it opaque.</summary>
    public string? Meta { get; init; }
    public string? RecipientName { get; init; }
}

/// <summary>
/// Envelope returned by GET /transactions/transfer/status/{hubtelRef}.
///
/// Top-level <c>{Message, ResponseCode, Code}</c> with the transfer data under <c>Data</c>.
/// </summary>
public record HubtelTransferStatusEnvelope
{
    public string? Message { get; init; }
    public string? ResponseCode { get; init; }
    /// <summary>
    /// Code is a separate field from ResponseCode, and both stay nullable.
    /// </summary>
    public string? Code { get; init; }
    public HubtelTransferStatusData? Data { get; init; }
}

public record HubtelTransferStatusData
{
    public string? Id { get; init; }
    /// <summary>
    /// Timestamps stay raw strings, so an unexpected date format cannot break deserialization.
    /// </summary>
    public string? CreatedAt { get; init; }
    public string? UpdatedAt { get; init; }
    public string? TransferDescription { get; init; }
    public decimal? TransferAmount { get; init; }
    public string? ClientReference { get; init; }
    public string? CallbackUrl { get; init; }
    public string? FromAccountType { get; init; }
    public string? FromAccountId { get; init; }
    public string? ToAccountType { get; init; }
    public string? ToAccountId { get; init; }
    public string? FromBusinessId { get; init; }
    public string? ToBusinessId { get; init; }
    /// <summary>"CREATED" | "CONFIRMED" | "PENDING" | "SUCCESSFUL" | "FAILED"</summary>
    public string? Status { get; init; }
    public string? FailureReason { get; init; }
}

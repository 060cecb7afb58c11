/*
 * Defines the inputs and outputs of Hubtel disbursement calls: mobile money and bank sends,
 * send-status lookups, and moves from the collection account to the disbursement account. Request
 * classes use required init properties, so callers must set every non-optional field when they
 * build the object. The transfer client then checks those fields and copies them into its own
 * payloads. Response classes map camelCase JSON names onto nullable properties and collect any
 * unmapped JSON into AdditionalData, so unexpected fields from Hubtel are kept rather than
 * dropped. The two result records wrap a response code with Success and Pending flags that the
 * client derives from that code.
 */
namespace Calsario.Hubtel.Transfers.Models;

using System.Text.Json;
using System.Text.Json.Serialization;
using Calsario.Hubtel.Internal;

/// <summary>Parameters for Mobile Money disbursement through Hubtel's send-money API.</summary>
public sealed class SendMoneyRequest
{
    /// <summary>
    /// Copied into the payload as given; unlike the phone number, SendMoneyAsync does not check it
    /// for blanks.
    /// </summary>
    public required string RecipientName { get; init; }
    /// <summary>
    /// Must be non-blank, or SendMoneyAsync throws before any request is sent.
    /// </summary>
    public required string RecipientMsisdn { get; init; }
    public string? CustomerEmail { get; init; }
    /// <summary>
    /// Passed through unchanged; the client only requires it to be non-blank.
    /// </summary>
    public required string Channel { get; init; }
    /// <summary>
    /// Must be above zero. The client rounds it to two places away from zero, so 12.345 is sent as
    /// 12.35.
    /// </summary>
    public required decimal Amount { get; init; }
    /// <summary>
    /// Sent as the string form of the URI.
    /// </summary>
    public required Uri PrimaryCallbackUrl { get; init; }
    public required string Description { get; init; }
    /// <summary>
    /// Must be non-blank and at most 36 characters; GetSendStatusAsync later looks the send up by
    /// this same value.
    /// </summary>
    public required string ClientReference { get; init; }
}

/// <summary>Parameters for disbursement to a Ghana bank account.</summary>
public sealed class SendToBankRequest
{
    /// <summary>Use Hubtel's bank code, for example <c>GMB</c>.</summary>
    public required string BankCode { get; init; }
    public required decimal Amount { get; init; }
    public required Uri PrimaryCallbackUrl { get; init; }
    public required string Description { get; init; }
    /// <summary>
    /// Required to be non-blank; the optional bank and recipient fields below are copied into the
    /// payload as given.
    /// </summary>
    public required string BankAccountNumber { get; init; }
    public string? BankAccountName { get; init; }
    public string? RecipientPhoneNumber { get; init; }
    public string? BankName { get; init; }
    public string? BankBranch { get; init; }
    public string? BankBranchCode { get; init; }
    /// <summary>
    /// Bound by the same 36-character limit as SendMoneyRequest.ClientReference.
    /// </summary>
    public required string ClientReference { get; init; }
}

/// <summary>
/// Success is true only for response code 0000 and Pending only for 0001. Any other code leaves
/// both false, so callers must read ResponseCode and Message to learn what happened.
/// </summary>
public sealed record SendMoneyResult(
    bool Success,
    bool Pending,
    string? ResponseCode,
    string? Message,
    SendMoneyData? Data);

public sealed class SendMoneyData
{
    [JsonPropertyName("amountDebited")] public decimal? AmountDebited { get; init; }
    [JsonPropertyName("transactionId")] public string? TransactionId { get; init; }
    [JsonPropertyName("description")] public string? Description { get; init; }
    [JsonPropertyName("clientReference")] public string? ClientReference { get; init; }
    [JsonPropertyName("externalTransactionId")] public string? ExternalTransactionId { get; init; }
    [JsonPropertyName("amount")] public decimal? Amount { get; init; }
    [JsonPropertyName("charges")] public decimal? Charges { get; init; }
    /// <summary>
    /// Kept as raw JSON because its shape is not fixed by this model.
    /// </summary>
    [JsonPropertyName("meta")] public JsonElement? Meta { get; init; }
    [JsonPropertyName("recipientName")] public string? RecipientName { get; init; }
    /// <summary>
    /// Receives every response property that the attributes above do not map.
    /// </summary>
    [JsonExtensionData] public IDictionary<string, JsonElement>? AdditionalData { get; init; }
}

public sealed class TransferStatus
{
    [JsonPropertyName("transactionId")] public string? TransactionId { get; init; }
    [JsonPropertyName("networkTransactionId")] public string? NetworkTransactionId { get; init; }
    [JsonPropertyName("amount")] public decimal? Amount { get; init; }
    [JsonPropertyName("fees")] public decimal? Fees { get; init; }
    [JsonPropertyName("clientReference")] public string? ClientReference { get; init; }
    [JsonPropertyName("channel")] public string? Channel { get; init; }
    [JsonPropertyName("customerNumber")] public string? CustomerNumber { get; init; }
    /// <summary>
    /// Returned as text and not mapped to any enum here.
    /// </summary>
    [JsonPropertyName("transactionStatus")] public string? TransactionStatus { get; init; }
    /// <summary>
    /// Kept as the raw string from the response and not parsed into a date.
    /// </summary>
    [JsonPropertyName("createdAt")] public string? CreatedAt { get; init; }
    [JsonExtensionData] public IDictionary<string, JsonElement>? AdditionalData { get; init; }
}

/// <summary>Parameters for moving funds from collection to disbursement within Hubtel.</summary>
public sealed class BalanceTransferRequest
{
    public required decimal Amount { get; init; }
    public required string Description { get; init; }
    public required string ClientReference { get; init; }
    /// <summary>
    /// This request does not name a destination; the client always sends to the configured
    /// disbursement account.
    /// </summary>
    public required Uri PrimaryCallbackUrl { get; init; }
}

/// <summary>
/// Unlike SendMoneyResult, Success here also accepts code 200 as well as 0000; 0001 still marks
/// Pending.
/// </summary>
public sealed record TransferResult(
    bool Success,
    bool Pending,
    string? ResponseCode,
    string? Message,
    TransferData? Data);

public sealed class TransferData
{
    [JsonPropertyName("clientReference")] public string? ClientReference { get; init; }
    [JsonPropertyName("description")] public string? Description { get; init; }
    [JsonPropertyName("amount")] public decimal? Amount { get; init; }
    [JsonPropertyName("charges")] public decimal? Charges { get; init; }
    [JsonPropertyName("meta")] public JsonElement? Meta { get; init; }
    [JsonPropertyName("recipientName")] public string? RecipientName { get; init; }
    [JsonExtensionData] public IDictionary<string, JsonElement>? AdditionalData { get; init; }
}

public sealed class BalanceTransferStatus
{
    [JsonPropertyName("id")] public string? Id { get; init; }
    [JsonPropertyName("createdAt")] public string? CreatedAt { get; init; }
    [JsonPropertyName("updatedAt")] public string? UpdatedAt { get; init; }
    [JsonPropertyName("transferDescription")] public string? TransferDescription { get; init; }
    [JsonPropertyName("transferAmount")] public decimal? TransferAmount { get; init; }
    [JsonPropertyName("clientReference")] public string? ClientReference { get; init; }
    [JsonPropertyName("callbackUrl")] public string? CallbackUrl { get; init; }
    [JsonPropertyName("fromAccountType")] public string? FromAccountType { get; init; }
    [JsonPropertyName("fromAccountId")] public string? FromAccountId { get; init; }
    [JsonPropertyName("toAccountType")] public string? ToAccountType { get; init; }
    [JsonPropertyName("toAccountId")] public string? ToAccountId { get; init; }
    [JsonPropertyName("fromBusinessId")] public string? FromBusinessId { get; init; }
    [JsonPropertyName("toBusinessId")] public string? ToBusinessId { get; init; }
    [JsonPropertyName("status")] public string? Status { get; init; }
    /// <summary>
    /// Passed through as text alongside Status and not interpreted by the client.
    /// </summary>
    [JsonPropertyName("failureReason")] public string? FailureReason { get; init; }
    [JsonExtensionData] public IDictionary<string, JsonElement>? AdditionalData { get; init; }
}

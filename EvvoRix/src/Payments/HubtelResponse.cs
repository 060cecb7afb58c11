namespace EvvoRix.Payments;

/// <summary>Payload returned by Hubtel for a send-money (cash-out) call.</summary>
public record HubtelSendMoneyResponseData
{
    /// <summary>Amount debited from the account. Major currency units.</summary>
    public decimal? AmountDebited { get; init; }
    /// <summary>Hubtel-assigned transaction ID.</summary>
    public string? TransactionId { get; init; }
    /// <summary>Human-readable description of the debit.</summary>
    public string? Description { get; init; }
    /// <summary>Client reference echoed back from the request.</summary>
    public string? ClientReference { get; init; }
    /// <summary>Network-level transaction ID (from MTN / Vodafone etc.).</summary>
    public string? ExternalTransactionId { get; init; }
    /// <summary>Amount transferred. Major currency units.</summary>
    public decimal? Amount { get; init; }
    /// <summary>Charges applied. Major currency units.</summary>
    public decimal? Charges { get; init; }
    /// <summary>Meta field returned by Hubtel (may be a phone number).</summary>
    public string? Meta { get; init; }
    /// <summary>Recipient registered name on the Hubtel account.</summary>
    public string? RecipientName { get; init; }
}

/// <summary>Result of a Hubtel disbursement call.</summary>
/// <param name="Success">True for ResponseCode "0000" (immediate success).</param>
/// <param name="Pending">True for ResponseCode "0005" (queued asynchronously; poll for final status).</param>
/// <param name="ResponseCode">Raw Hubtel response code.</param>
/// <param name="Message">Hubtel human-readable message.</param>
/// <param name="Data">Response payload. May be null on failure.</param>
public record HubtelDisbursementResult(
    bool Success,
    bool Pending,
    string? ResponseCode,
    string? Message,
    HubtelSendMoneyResponseData? Data = null);

/// <summary>Raw transaction status envelope from Hubtel Transaction Status API.</summary>
public record HubtelTransactionStatusEnvelope
{
    /// <summary>Hubtel response code: "0000" = found, "0001" = not found.</summary>
    public string? ResponseCode { get; init; }
    /// <summary>Transaction status payload when found.</summary>
    public HubtelTransactionStatusData? Data { get; init; }
}

/// <summary>Transaction status data from Hubtel.</summary>
public record HubtelTransactionStatusData
{
    /// <summary>
    /// Hubtel-assigned ID, kept separate from the network-level ID on the next property.
    /// </summary>
    public string? TransactionId { get; init; }
    public string? NetworkTransactionId { get; init; }
    /// <summary>
    /// Amount and fees are both nullable, so a response that leaves either out does not read as
    /// zero.
    /// </summary>
    public decimal? Amount { get; init; }
    public decimal? Fees { get; init; }
    /// <summary>
    /// Client reference from the original request, which ties this status back to the earlier
    /// disbursement.
    /// </summary>
    public string? ClientReference { get; init; }
    public string? Channel { get; init; }
    public string? CustomerNumber { get; init; }
    /// <summary>
    /// Kept as the raw status string from Hubtel; these records map it to no enum.
    /// </summary>
    public string? TransactionStatus { get; init; }
    /// <summary>
    /// Timestamp kept as the raw string from Hubtel; no date format is parsed or enforced here.
    /// </summary>
    public string? CreatedAt { get; init; }
}

/// <summary>Raw balance envelope from Hubtel.</summary>
public record HubtelBalanceEnvelope
{
    /// <summary>
    /// Raw Hubtel response code for the balance query; the record itself does not interpret it.
    /// </summary>
    public string? ResponseCode { get; init; }
    public string? Message { get; init; }
    /// <summary>
    /// Null when the balance could not be read; the response code and message are then the only
    /// detail.
    /// </summary>
    public HubtelBalanceData? Data { get; init; }
}

/// <summary>Balance data from Hubtel.</summary>
public record HubtelBalanceData
{
    /// <summary>
    /// Nullable, so a missing amount stays null instead of reading as a zero balance.
    /// </summary>
    public decimal? Amount { get; init; }
}

/// <summary>Wrapper result for balance queries that handles null data gracefully</summary>
public record HubtelBalanceQueryResult
{
    /// <summary>Balance amount in major currency units, null if data unavailable</summary>
    public decimal? AmountMajor { get; init; }
    /// <summary>Descriptive reason for null response (e.g., "API returned null data", "Connection failed", "Empty response body")</summary>
    public string? ErrorReason { get; init; }
}

namespace EvvoRix.Payments;

/// <summary>
/// Wraps Paystack's Transfers + TransferRecipients APIs for payouts.
/// Outbound Paystack payouts: recipients are enrolled once, then paid in bulk.
/// </summary>
public interface IPaystackTransferService
{
    /// <summary>
    /// Creates a Paystack <c>TransferRecipient</c> for the given account;
    /// <see cref="PaystackRecipientRequest.BankOrMomoCode"/> is sent as Paystack's
    /// <c>BankCode</c> field.
    /// Enrols a payee for transfers. <c>bank_code</c> is a bank code or a mobile-money channel code
    /// alike.
    /// </summary>
    Task<PaystackRecipientResult> CreateRecipientAsync(PaystackRecipientRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Initiates a bulk transfer for all the given lines in a single Paystack call.
    /// Hands Paystack a batch of transfers, each crediting its own recipient. Returns one result per
    /// line, so the caller keys each outcome back to the row it sent.
    /// </summary>
    Task<IReadOnlyList<PaystackBulkTransferLineResult>> InitiateBulkTransferAsync(IReadOnlyList<PaystackBulkTransferLine> lines, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks a transfer's current status by its caller-generated reference — the
    /// returned <see cref="PaystackTransferStatusResult.Resolved"/> flag stays
    /// <c>false</c> while Paystack still reports the transfer in a processing state,
    /// so the caller simply tries again later.
    /// Asks where a transfer now stands.
    /// </summary>
    Task<PaystackTransferStatusResult> VerifyTransferAsync(string reference, CancellationToken cancellationToken = default);
}

/// <summary>
/// Type, AccountNumber and BankOrMomoCode are passed to Paystack unchanged; the currency is always
/// fixed by the service.
/// </summary>
public record PaystackRecipientRequest(string Type, string Name, string AccountNumber, string BankOrMomoCode);

/// <summary>
/// RecipientCode is non-null exactly when Success is true; Message is set only on failure.
/// </summary>
public record PaystackRecipientResult(bool Success, string? RecipientCode, string? Message);

/// <summary>
/// One leg of a Paystack bulk transfer — the caller-generated <see cref="Reference"/>
/// is used to match Paystack's result back to this line.
/// </summary>
public record PaystackBulkTransferLine(string RecipientCode, long AmountMinor, string Reference, string Reason);

/// <summary>
/// <paramref name="Accepted"/> reflects Paystack's response for this specific
/// transfer leg — it does not mean the funds have settled; a later
/// <see cref="IPaystackTransferService.VerifyTransferAsync"/> check tells that.
/// </summary>
public record PaystackBulkTransferLineResult(string Reference, bool Accepted, string? TransferCode, string? Message);

/// <summary>
/// <paramref name="Resolved"/> is <c>false</c> while Paystack still reports the
/// transfer in a processing state — the caller must check again later.
/// </summary>
public record PaystackTransferStatusResult(bool Resolved, bool Success, string? FailureReason);

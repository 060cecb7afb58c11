namespace EvvoRix.Payments;

/// <summary>
/// Outbound Paystack payouts: recipients are enrolled once, then paid in bulk.
/// </summary>
public interface IPaystackTransferService
{
    /// <summary>
    /// Enrols a payee for transfers. <c>bank_code</c> is a bank code or a mobile-money channel code
    /// alike.
    /// </summary>
    Task<PaystackRecipientResult> CreateRecipientAsync(PaystackRecipientRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Hands Paystack a batch of transfers, each crediting its own recipient. Returns one result per
    /// line, so the caller keys each outcome back to the row it sent.
    /// </summary>
    Task<IReadOnlyList<PaystackBulkTransferLineResult>> InitiateBulkTransferAsync(IReadOnlyList<PaystackBulkTransferLine> lines, CancellationToken cancellationToken = default);

    /// <summary>
    /// Asks where a transfer now stands.
    /// </summary>
    Task<PaystackTransferStatusResult> VerifyTransferAsync(string reference, CancellationToken cancellationToken = default);
}

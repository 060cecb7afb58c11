using RalleTo.Application.Common;

namespace RalleTo.Application.LiteLicences;

/// <summary>
/// Public, self-serve side of Lite Spark License purchase.
/// </summary>
public interface ILiteLicenceService
{
    /// <summary>The current per-seat rate and the base charged at zero seats.</summary>
    Task<LiteLicencePricingDto> GetPricingAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Validates input, computes the total server-side and opens a Paystack transaction.
    /// </summary>
    Task<Result<InitiateLiteLicenceDto>> InitiatePurchaseAsync(InitiateLiteLicenceRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Re-verifies <paramref name="reference"/> with Paystack and issues the order.
    /// Safe to call repeatedly.
    /// </summary>
    Task<Result<LiteLicenceOrderStatusDto>> VerifyAndIssueAsync(string reference,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Issues an order already proven paid, with the paid amount and currency in hand.
    /// </summary>
    Task<Result> ConfirmPaidAsync(string reference, long paidMinor, string paidCurrency,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the same reference as VerifyAndIssueAsync and ConfirmPaidAsync, and returns the same
    /// status shape as VerifyAndIssueAsync.
    /// </summary>
    Task<Result<LiteLicenceOrderStatusDto>> GetStatusAsync(string reference,
        CancellationToken cancellationToken = default);
}

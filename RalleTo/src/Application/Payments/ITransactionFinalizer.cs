using RalleTo.Application.Common;

namespace RalleTo.Application.Payments;

/// <summary>
/// Platform-level transaction reconciliation.
/// </summary>
public interface ITransactionFinalizer
{
    /// <summary>
    /// Finalizes the transaction for <paramref name="reference"/>, optionally from webhook data.
    /// </summary>
    Task<Result<bool>> FinalizeAsync(
        string reference,
        string paymentType,
        Guid schoolId,
        System.Text.Json.JsonElement? webhookData = null,
        CancellationToken cancellationToken = default);
}

namespace RalleTo.Application.Payments;

/// <summary>
/// On-demand, per-school verification of a pending Hubtel transaction against Hubtel.
/// </summary>
public interface IHubtelStatusChecker
{
    /// <returns>true when the transaction is now finalized; false when it is still pending.</returns>
    Task<bool> CheckAndFinalizeAsync(Guid schoolId, string reference, CancellationToken cancellationToken = default);
}

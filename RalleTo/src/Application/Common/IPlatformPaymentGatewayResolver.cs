using EvvoRix.Payments;

namespace RalleTo.Application.Common;

/// <summary>
/// Resolves the payment-gateway <see cref="IPlatformPaymentService"/> for a
/// <b>platform-scope</b> charge — the platform's own operational payments.
/// </summary>
public interface IPlatformPaymentGatewayResolver
{
    /// <summary>
    /// Resolved per call rather than injected, so a change of platform gateway takes effect without
    /// a restart; use only for platform charges, not a school's own.
    /// </summary>
    Task<IPlatformPaymentService> GetAsync(CancellationToken cancellationToken = default);
}

using RalleTo.Application.Common;

namespace RalleTo.Application.Subscriptions;

/// <summary>
/// School subscription payments, plan switches and usage.
/// </summary>
public interface ISubscriptionPaymentService
{
    /// <summary>
    /// Starts payment of the school's subscription; no plan or amount is passed.
    /// </summary>
    Task<Result<InitiateSubscriptionPaymentDto>> InitiatePaymentAsync(Guid schoolId, CancellationToken cancellationToken = default);
    // Moves a school to a different plan immediately, prorating the difference. For
    // upgrades charges the (prorated) price difference inline via saved card / link.
    Task<Result> SwitchPlanAsync(Guid schoolId, Guid newPlanId, CancellationToken cancellationToken = default);
    // Returns the plan's student/teacher usage vs its limits (no locked-in allowance;
    // new students/teachers are billed at the flat seat rate).
    Task<PlanUsageDto> GetPlanUsageAsync(Guid schoolId, CancellationToken cancellationToken = default);
}

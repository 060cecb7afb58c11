using RalleTo.Application.Common;

namespace RalleTo.Application.Platform;

/// <summary>
/// Platform-side reads of Paystack payout subaccounts — the financial accounts schools
/// (and event organisers) use to receive their settlements. Read-only: subaccounts are
/// provisioned by the owning school through <c>ISchoolPaystackAccountService</c>, so the
/// platform never creates or rotates one. Both methods are GETs against Paystack made
/// server-side with the platform's own secret key.
/// </summary>
public interface IPlatformPayoutAccountService
{
    /// <summary>
    /// A single page of Paystack's subaccount list (per_page capped at
    /// <c>PlatformPayoutAccount.MaxPageSize</c>, page defaulting to 1), enriched with
    /// the matching Renvovex school. Forwards Paystack's own pagination shape through untouched.
    /// </summary>
    Task<Result<PagedResult<PlatformPayoutAccountListItemDto>>> GetAllAsync(
        int page,
        int pageSize,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// One subaccount from Paystack's detail endpoint, enriched with the matching
    /// Renvovex school. Used to look up a single school's account, including one
    /// that was never stored on the Renvovex school record itself.
    /// </summary>
    Task<Result<PlatformPayoutAccountDetailDto>> GetByIdAsync(
        string subaccountIdOrCode,
        CancellationToken cancellationToken = default);
}

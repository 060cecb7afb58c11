using RalleTo.Application.Common;

namespace RalleTo.Application.Payments;

/// <summary>
/// Read-only. Balance, ledger and activity feed each cover the whole school, and no member here
/// moves money.
/// </summary>
public interface ISchoolWalletService
{
    /// <summary>Current wallet balance.</summary>
    Task<SchoolWalletBalanceDto> GetBalanceAsync(Guid schoolId, CancellationToken cancellationToken = default);

    /// <summary>Whole-school wallet ledger, paginated.</summary>
    Task<PagedResult<SchoolWalletEntryDto>> GetLedgerAsync(Guid schoolId, int page, int pageSize, CancellationToken cancellationToken = default);

    /// <summary>
    /// Whole-school wallet activity feed, paginated.
    /// </summary>
    Task<PagedResult<SchoolWalletActivityDto>> GetActivityAsync(Guid schoolId, int page, int pageSize, CancellationToken cancellationToken = default);
}

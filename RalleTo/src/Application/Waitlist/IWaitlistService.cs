/*
 * Declares the waitlist operations: a join call whose source tag defaults to "landing", plus
 * listing, summary and update calls.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.Waitlist;

/// <summary>
/// Landing-page early-access interest list ("Join waitlist").
/// </summary>
public interface IWaitlistService
{
    /// <summary>Joins the interest list.</summary>
    Task<Result<JoinWaitlistResult>> JoinAsync(JoinWaitlistRequest request, string source = "landing", CancellationToken cancellationToken = default);

    /// <summary>
    /// The filters are nullable, so callers can omit search, country or the contacted flag.
    /// </summary>
    Task<PagedResult<WaitlistEntryDto>> ListAsync(int page, int pageSize, string? search, string? country, bool? contacted, CancellationToken cancellationToken = default);

    Task<WaitlistSummaryDto> SummaryAsync(CancellationToken cancellationToken = default);

    /// <summary>Updates notes / contacted flag.</summary>
    Task<Result<WaitlistEntryDto>> UpdateAsync(Guid id, UpdateWaitlistEntryRequest request, string? adminName, CancellationToken cancellationToken = default);
}

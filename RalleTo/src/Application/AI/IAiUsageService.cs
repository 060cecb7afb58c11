using RalleTo.Application.Common;

namespace RalleTo.Application.AI;

/// <summary>Read side of the cross-tenant AI usage log.</summary>
public interface IAiUsageService
{
    /// <summary>
    /// The filterable raw log, newest-first, paged.
    /// </summary>
    Task<PagedResult<AiUsageLogDto>> GetLogsAsync(AiUsageLogQuery query, CancellationToken cancellationToken = default);

    /// <summary>
    /// Per-school usage totals, as an un-paginated overview.
    /// </summary>
    Task<List<AiUsageSchoolSummaryDto>> GetSchoolSummaryAsync(CancellationToken cancellationToken = default);
}

using RalleTo.Application.Common;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Alerts;

/// <summary>Network-alert admin API: creator and paged list.</summary>
public interface IAlertService
{
    /// <summary>
    /// Records a new alert on behalf of <paramref name="actorName"/>.
    /// </summary>
    Task<AlertDto> CreateAsync(CreateAlertRequest request, string actorName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Not scoped by school: alerts are network-wide.
    /// </summary>
    Task<PagedResult<AlertDto>> GetAllAsync(int page, int pageSize, CancellationToken cancellationToken = default);
}

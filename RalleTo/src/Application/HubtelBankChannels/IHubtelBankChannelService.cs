/*
 * Contract for bank channels that belong to no school, since no method takes a schoolId: full
 * list, active list by channel type, lookup, create and update.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.HubtelBankChannels;

public interface IHubtelBankChannelService
{
    Task<IReadOnlyList<HubtelBankChannelDto>> GetAllAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Filters by channel type, while GetAllAsync takes no filter at all.
    /// </summary>
    Task<IReadOnlyList<HubtelBankChannelDto>> GetActiveAsync(Domain.Enums.HubtelBankChannelType type, CancellationToken cancellationToken = default);
    Task<Result<HubtelBankChannelDto>> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<Result<HubtelBankChannelDto>> CreateAsync(CreateHubtelBankChannelRequest request, CancellationToken cancellationToken = default);
    Task<Result<HubtelBankChannelDto>> UpdateAsync(Guid id, UpdateHubtelBankChannelRequest request, CancellationToken cancellationToken = default);
}

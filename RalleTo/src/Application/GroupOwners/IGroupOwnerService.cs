/*
 * Contract for group owners: a credential check, a profile lookup and a dashboard for a school
 * group.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.GroupOwners;

public interface IGroupOwnerService
{
    /// <summary>
    /// Returns the GroupOwner entity itself, or null, rather than a DTO or a Result.
    /// </summary>
    Task<Domain.Entities.GroupOwner?> ValidateCredentialsAsync(string email, string password, CancellationToken cancellationToken = default);
    Task<Result<GroupOwnerProfileDto>> GetProfileAsync(Guid ownerId, CancellationToken cancellationToken = default);
    Task<Result<GroupDashboardDto>> GetDashboardAsync(Guid schoolGroupId, CancellationToken cancellationToken = default);
}

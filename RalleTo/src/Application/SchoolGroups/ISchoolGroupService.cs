/*
 * Administers school groups: a query-driven paged listing, detail lookup, creation and update,
 * linking and unlinking schools, and creating or deactivating group owners. Each mutating method
 * takes an actor string and returns a Result. GetUnlinkedSchoolsAsync returns unlinked school
 * options, optionally filtered by a search string.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.SchoolGroups;

public interface ISchoolGroupService
{
    Task<PagedResult<SchoolGroupDto>> GetAllAsync(SchoolGroupQuery query, CancellationToken cancellationToken = default);
    Task<Result<SchoolGroupDetailDto>> GetByIdAsync(Guid groupId, CancellationToken cancellationToken = default);
    Task<Result<SchoolGroupDto>> CreateAsync(CreateSchoolGroupRequest request, string actor, CancellationToken cancellationToken = default);
    Task<Result<SchoolGroupDto>> UpdateAsync(Guid groupId, UpdateSchoolGroupRequest request, string actor, CancellationToken cancellationToken = default);
    Task<List<UnlinkedSchoolOption>> GetUnlinkedSchoolsAsync(string? search, CancellationToken cancellationToken = default);
    /// <summary>
    /// Link and unlink both name the school within a specific group through the pair of ids.
    /// </summary>
    Task<Result> LinkSchoolAsync(Guid groupId, Guid schoolId, string actor, CancellationToken cancellationToken = default);
    /// <summary>Unlinking an already-unlinked school isn't an error — it's an idempotent no-op.</summary>
    Task<Result> UnlinkSchoolAsync(Guid groupId, Guid schoolId, string actor, CancellationToken cancellationToken = default);
    Task<Result<GroupOwnerDto>> CreateOwnerAsync(Guid groupId, CreateGroupOwnerRequest request, string actor, CancellationToken cancellationToken = default);
    /// <summary>
    /// This interface deactivates owners but offers no call to delete one, and the owner is always
    /// addressed within its group.
    /// </summary>
    Task<Result> DeactivateOwnerAsync(Guid groupId, Guid ownerId, string actor, CancellationToken cancellationToken = default);
}

/*
 * Declares class-room operations, each scoped to a school id: create, paged listing, lookup by id,
 * update and a select list.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.ClassRooms;

public interface IClassRoomService
{
    Task<Result<ClassRoomDto>> CreateAsync(Guid schoolId, CreateClassRoomRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Listing defaults to page 1 with 20 items per page and returns the page itself, not a Result.
    /// </summary>
    Task<PagedResult<ClassRoomDto>> GetAllAsync(
        Guid schoolId,
        int page = 1,
        int pageSize = 20,
        CancellationToken cancellationToken = default);

    Task<Result<ClassRoomDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);

    Task<Result<ClassRoomDto>> UpdateAsync(Guid schoolId, Guid id, UpdateClassRoomRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// The select list also comes back unwrapped, as a plain list.
    /// </summary>
    Task<List<ClassRoomSelectDto>> GetSelectAsync(Guid schoolId, CancellationToken cancellationToken = default);
}

/*
 * Declares the visitor and pickup operations for one school, split between two audiences. Desk
 * calls take a nullable actor string; parent portal calls take none. Pickup persons belong to a
 * student and can only be deactivated through this interface, never deleted. The visitor log holds
 * pickup and visitor check-ins, and CheckOutAsync closes an entry by its id.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.VisitorManagement;

public interface IVisitorManagementService
{
    // Desk (school-admin) — pickup-person management
    Task<Result<List<AuthorizedPickupPersonDto>>> GetPickupPersonsAsync(Guid schoolId, Guid studentId, CancellationToken cancellationToken = default);
    /// <summary>
    /// actor is nullable, so a desk change can be made without a named actor.
    /// </summary>
    Task<Result<AuthorizedPickupPersonDto>> CreatePickupPersonAsync(Guid schoolId, Guid studentId, CreatePickupPersonRequest request, string? actor, CancellationToken cancellationToken = default);
    Task<Result<AuthorizedPickupPersonDto>> UpdatePickupPersonAsync(Guid schoolId, Guid studentId, Guid personId, UpdatePickupPersonRequest request, string? actor, CancellationToken cancellationToken = default);
    Task<Result> DeactivatePickupPersonAsync(Guid schoolId, Guid studentId, Guid personId, string? actor, CancellationToken cancellationToken = default);

    // Desk — visitor log
    Task<Result<VisitorLogEntryDto>> CheckInPickupAsync(Guid schoolId, CheckInPickupRequest request, string? actor, CancellationToken cancellationToken = default);
    Task<Result<VisitorLogEntryDto>> CheckInVisitorAsync(Guid schoolId, CheckInVisitorRequest request, string? actor, CancellationToken cancellationToken = default);
    /// <summary>
    /// Check-out is addressed by the log entry id alone, so it can close an entry made by either
    /// check-in call.
    /// </summary>
    Task<Result<VisitorLogEntryDto>> CheckOutAsync(Guid schoolId, Guid entryId, string? actor, CancellationToken cancellationToken = default);
    /// <summary>
    /// Paged and not wrapped in Result, so this call has no failure value to inspect.
    /// </summary>
    Task<PagedResult<VisitorLogEntryDto>> GetLogAsync(Guid schoolId, VisitorLogQuery query, CancellationToken cancellationToken = default);

    // Portal (parent) — pickup-person self-service, scoped to a child
    Task<List<AuthorizedPickupPersonDto>> GetParentPickupPersonsAsync(Guid schoolId, Guid studentId, CancellationToken cancellationToken = default);
    /// <summary>
    /// The parent calls mirror the desk pickup-person calls but drop the actor argument.
    /// </summary>
    Task<Result<AuthorizedPickupPersonDto>> CreateParentPickupPersonAsync(Guid schoolId, Guid studentId, CreatePickupPersonRequest request, CancellationToken cancellationToken = default);
    Task<Result<AuthorizedPickupPersonDto>> UpdateParentPickupPersonAsync(Guid schoolId, Guid studentId, Guid personId, UpdatePickupPersonRequest request, CancellationToken cancellationToken = default);
    Task<Result> DeactivateParentPickupPersonAsync(Guid schoolId, Guid studentId, Guid personId, CancellationToken cancellationToken = default);

    /// <summary>Portal view of a child's pickup/visitor log.</summary>
    Task<List<ParentVisitorLogEntryDto>> GetParentVisitorLogAsync(Guid schoolId, Guid studentId, int count, CancellationToken cancellationToken = default);
}

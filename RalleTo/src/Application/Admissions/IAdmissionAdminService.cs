/*
 * All members are scoped by school id. Reads of lists, counts and settings return data directly,
 * while id lookups, decisions and settings updates return a Result so they can fail.
 */
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Admissions;

/// <summary>Admin side of admissions: list/review/accept/reject and the payment settings.</summary>
public interface IAdmissionAdminService
{
    /// <summary>
    /// Page defaults to 1 and page size to 20. The status and free-text search filters are both
    /// nullable and default to null.
    /// </summary>
    Task<PagedResult<AdmissionApplicationListItemDto>> GetAllAsync(Guid schoolId, int page = 1, int pageSize = 20,
        AdmissionApplicationStatus? status = null, string? search = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// The lookup needs both the school and the application id, so an id is looked up only within
    /// the school it is called with.
    /// </summary>
    Task<Result<AdmissionApplicationDetailDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default);

    /// <summary>How many applications are still waiting for a decision (for the admin badge).</summary>
    Task<int> GetPendingCountAsync(Guid schoolId, CancellationToken cancellationToken = default);

    /// <summary>The admissions fee payments received.</summary>
    Task<PagedResult<AdmissionPaymentListItemDto>> GetPaymentsAsync(Guid schoolId, int page = 1, int pageSize = 20,
        string? search = null, CancellationToken cancellationToken = default);

    /// <summary>Accept/reject an application.</summary>
    Task<Result<AdmissionApplicationDetailDto>> AcceptAsync(Guid schoolId, Guid id, ReviewAdmissionApplicationRequest request, string actorName, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the same request type and actor name as AcceptAsync and returns the updated detail
    /// view.
    /// </summary>
    Task<Result<AdmissionApplicationDetailDto>> RejectAsync(Guid schoolId, Guid id, ReviewAdmissionApplicationRequest request, string actorName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the settings DTO directly; only the update can report a failure.
    /// </summary>
    Task<AdmissionSettingsDto> GetSettingsAsync(Guid schoolId, CancellationToken cancellationToken = default);
    /// <summary>
    /// On success, returns the settings as they stand after the update.
    /// </summary>
    Task<Result<AdmissionSettingsDto>> UpdateSettingsAsync(Guid schoolId, UpdateAdmissionSettingsRequest request, CancellationToken cancellationToken = default);
}

using RalleTo.Application.Common;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Platform;

/// <summary>
/// Admin-side management of schools; most mutations return the refreshed detail DTO inside a Result
/// so the caller can re-render without a follow-up read.
/// </summary>
public interface IPlatformSchoolService
{
    /// <summary>
    /// Every filter is optional: a null searchField, search or planId leaves that filter unapplied,
    /// and paging defaults to page 1 of 20.
    /// </summary>
    Task<PagedResult<PlatformSchoolListItemDto>> GetAllAsync(
        int page = 1,
        int pageSize = 20,
        SchoolSearchField? searchField = null,
        string? search = null,
        Guid? planId = null,
        CancellationToken cancellationToken = default);
    Task<PlatformSchoolDetailDto> GetByIdAsync(Guid schoolId, CancellationToken cancellationToken = default);
    Task<Result<PlatformSchoolDetailDto>> UpdatePlanAsync(Guid schoolId, UpdateSchoolPlanRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// verificationNote comes after the cancellation token, so callers must pass it by name or
    /// supply the token first.
    /// </summary>
    Task<Result<PlatformSchoolDetailDto>> SetActiveAsync(Guid schoolId, bool isActive, CancellationToken cancellationToken = default, string? verificationNote = null);
    Task<Result<PlatformSchoolDetailDto>> UpdateSubscriptionAsync(Guid schoolId, UpdateSchoolSubscriptionRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Domain changes sit beside RemoveDomainAsync, which is exempt from the 24-hour lockout that
    /// school-initiated changes face.
    /// </summary>
    Task<Result<PlatformSchoolDetailDto>> SetDomainAsync(Guid schoolId, SetSchoolDomainRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Platform-admin-initiated removal of a school's custom login domain. Distinct
    /// from the school-side OTP-protected confirmation-code flow entirely: returns
    /// the school to its initial system-generated domain name, and is exempt from
    /// the 24-hour change lockout (the lockout only gates school-initiated changes).
    /// </summary>
    Task<Result<PlatformSchoolDetailDto>> RemoveDomainAsync(Guid schoolId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Parent-domain set and remove are their own pair, separate from the login-domain pair.
    /// </summary>
    Task<Result<PlatformSchoolDetailDto>> SetParentDomainAsync(Guid schoolId, SetSchoolParentDomainRequest request, CancellationToken cancellationToken = default);
    Task<Result<PlatformSchoolDetailDto>> RemoveParentDomainAsync(Guid schoolId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Approval is the first step of a purge; RetryPurgeAsync only reruns a Failed attempt and
    /// mints no new code.
    /// </summary>
    Task<Result<SchoolDeletionRequestAdminDto>> ApprovePurgeAsync(Guid schoolId, Guid adminId, CancellationToken cancellationToken = default, string? verificationNote = null);
    Task<PagedResult<SchoolDeletionRequestAdminDto>> GetDeletionRequestsAsync(int page = 1, int pageSize = 20, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the school's current deletion request for the admin view, outside a Result wrapper.
    /// </summary>
    Task<SchoolDeletionRequestAdminDto> GetCurrentDeletionRequestAsync(Guid schoolId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the updated school detail so the admin screen refreshes from one response.
    /// </summary>
    Task<Result<PlatformSchoolDetailDto>> UnbanAsync(Guid schoolId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Platform-admin-initiated removal of a school's pending (not yet purged) deletion
    /// request, code-verified to the school's own on-file contact channels. Only applies
    /// to a still-Pending request — one already Purging/Purged can't be undone through
    /// this path, since the data has already been scrubbed.
    /// </summary>
    Task<Result<SchoolDeletionRequestAdminDto>> CancelDeletionRequestAsync(Guid schoolId, Guid adminId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Re-runs the same purge <see cref="ApprovePurgeAsync"/> ultimately performs,
    /// without issuing a fresh verification code, for a request that already minted one
    /// and already deactivated the school but whose purge pass then failed. Only ever
    /// valid against a currently Failed request — a still-Pending one has nothing to
    /// retry yet (use <see cref="ApprovePurgeAsync"/> instead), and an already
    /// Purging/Purged one is treated as already finished.
    /// </summary>
    Task<Result<SchoolDeletionRequestAdminDto>> RetryPurgeAsync(Guid schoolId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Platform-admin–initiated permanent deletion of a school, bypassing every normal
    /// eligibility gate (known-user block, sign-in-within-the-last-6-months block, etc.) —
    /// the Master's Admin override. Always goes through a pending, email-code-verified
    /// request, same as a school's own self-serve request, so the actual purge can't
    /// proceed without a link only the school's on-file admin can confirm. This method
    /// only ever creates that request and sends the code email; the purge itself
    /// happens later, once the code is confirmed. Nothing here destroys the school
    /// row itself; the hard delete job does, and the rows that still refer to the school go
    /// with it.
    /// </summary>
    Task<Result> RequestHardDeleteAsync(Guid schoolId, Guid adminId, CancellationToken cancellationToken = default, string? verificationNote = null);
}

using RalleTo.Application.Common;

namespace RalleTo.Application.Impersonation;

/// <summary>
/// Lets a Platform Admin impersonate an account of a school. The caller has no school of its
/// own; the school is chosen by the admin in <see cref="PrepareAsync"/>.
/// </summary>
public interface IImpersonationService
{
    /// <summary>
    /// Builds the impersonating principal for the target school's account and records an
    /// <c>ImpersonationAudit</c> entry.
    /// </summary>
    /// <param name="schoolId">School the admin is impersonating.</param>
    /// <param name="userId">Specific account to impersonate; <c>null</c> = the school's OWNER
    /// account.</param>
    /// <param name="scheme">Cookie authentication scheme for the principal.</param>
    /// <param name="platformAdminId">Id of the platform admin — goes into the audit row and
    /// the principal.</param>
    /// <param name="platformAdminEmail">E-mail of the platform admin — goes into the
    /// audit row and the principal.</param>
    Task<Result<ImpersonationContext>> PrepareAsync(
        Guid schoolId, Guid? userId, string scheme,
        Guid platformAdminId, string platformAdminEmail,
        CancellationToken cancellationToken = default);

    /// <summary>Paginated read-only view of the audit log, newest first.</summary>
    Task<PagedResult<ImpersonationAuditDto>> GetAuditAsync(
        int page = 1, int pageSize = 20, CancellationToken cancellationToken = default);
}

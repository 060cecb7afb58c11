using RalleTo.Application.Common;

namespace RalleTo.Application.Impersonation;

/// <summary>
/// Lets a platform admin act as a school user, with an audit trail.
/// </summary>
public interface IImpersonationService
{
    /// <summary>
    /// Issue a deep-link handoff for a platform admin to open the RalleTo
    /// dashboard <i>as</i> a specific user of <paramref name="schoolId"/>.
    /// </summary>
    Task<Result<ImpersonationContext>> PrepareAsync(
        Guid schoolId, Guid? userId, string scheme,
        Guid platformAdminId, string platformAdminEmail, CancellationToken cancellationToken = default);

    /// <summary>
    /// Audit entries are paged, 20 rows per page by default.
    /// </summary>
    Task<PagedResult<ImpersonationAuditDto>> GetAuditAsync(
        int page = 1, int pageSize = 20, CancellationToken cancellationToken = default);
}

using RalleTo.Application.Common;

namespace RalleTo.Application.Assess;

/// <summary>
/// The read-only audit page.
/// </summary>
public interface IAssessAuditService
{
    /// <summary>
    /// Read-only, and not scoped by organisation in its signature.
    /// </summary>
    Task<AssessAuditPageDto> ListAsync(AssessAuditQuery query, CancellationToken cancellationToken = default);
}

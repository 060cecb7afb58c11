/*
 * Declares per-school saved payout recipients: listing, narrowed to one recipient kind when kind
 * is given, creating, and deleting.
 */
using RalleTo.Application.Common;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payments;

/// <summary>
/// Per-school saved payroll bank accounts and Hubtel Mobile Money numbers.
/// </summary>
public interface IHubtelSavedRecipientService
{
    Task<List<HubtelSavedRecipientDto>> GetAllAsync(Guid schoolId, HubtelRecipientKind? kind, CancellationToken cancellationToken = default);
    Task<Result<HubtelSavedRecipientDto>> CreateAsync(Guid schoolId, CreateHubtelSavedRecipientRequest request, string? actor, CancellationToken cancellationToken = default);
    /// <summary>
    /// Deletion is addressed by both school id and recipient id and returns a plain Result with no
    /// payload.
    /// </summary>
    Task<Result> DeleteAsync(Guid schoolId, Guid recipientId, CancellationToken cancellationToken = default);
}

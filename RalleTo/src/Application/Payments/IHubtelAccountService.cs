/*
 * Declares Hubtel account onboarding in two groups. The school-side calls are keyed by school id
 * and read, submit, switch provider and fetch documents. The platform-admin calls are keyed by
 * account id and list, verify, update disbursement details, reject, reset and fetch documents.
 */
using RalleTo.Application.Common;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payments;

public interface IHubtelAccountService
{
    /// <summary>
    /// The return type is nullable, so callers must handle a null account.
    /// </summary>
    Task<HubtelAccountDto?> GetForSchoolAsync(Guid schoolId, CancellationToken cancellationToken = default);
    /// <summary>
    /// The actor is nullable here, whereas the admin actions further down require a non-null actor.
    /// </summary>
    Task<Result<HubtelAccountDto>> SubmitAsync(Guid schoolId, SubmitHubtelAccountRequest request, string? actor, CancellationToken cancellationToken = default);

    /// <summary>
    /// Switches which provider this school's fee collections go through.
    /// </summary>
    Task<Result> SwitchProviderAsync(Guid schoolId, PaymentProvider provider, CancellationToken cancellationToken = default);

    /// <summary>
    /// docType selects which stored document to return; this variant is addressed by school id, and
    /// DownloadDocumentAsync at the end by account id.
    /// </summary>
    Task<HubtelAccountDocumentDto> DownloadDocumentForSchoolAsync(Guid schoolId, string docType, CancellationToken cancellationToken = default);

    /// <summary>Platform admin: all accounts, optionally filtered to one status.</summary>
    Task<PagedResult<HubtelAccountDto>> GetAllAsync(HubtelAccountStatus? status, int page, int pageSize, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the DTO directly rather than wrapped in a Result, unlike the admin actions that
    /// follow.
    /// </summary>
    Task<HubtelAccountDto> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<Result<HubtelAccountDto>> VerifyAsync(Guid id, VerifyHubtelAccountRequest request, string actor, CancellationToken cancellationToken = default);
    Task<Result<HubtelAccountDto>> UpdateDisbursementAccountAsync(Guid id, UpdateDisbursementAccountRequest request, string actor, CancellationToken cancellationToken = default);
    Task<Result<HubtelAccountDto>> RejectAsync(Guid id, string reason, string actor, CancellationToken cancellationToken = default);
    /// <summary>
    /// Like RejectAsync, this requires a reason string alongside the actor.
    /// </summary>
    Task<Result<HubtelAccountDto>> ResetVerificationAsync(Guid id, string reason, string actor, CancellationToken cancellationToken = default);
    Task<HubtelAccountDocumentDto> DownloadDocumentAsync(Guid id, string docType, CancellationToken cancellationToken = default);
}

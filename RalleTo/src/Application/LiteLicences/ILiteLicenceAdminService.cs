/*
 * Declares the platform-admin operations on Lite licences: paged listing with optional search and
 * status filters, detail lookup, issuing, and lifecycle actions on one licence addressed by its
 * id.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.LiteLicences;

/// <summary>Platform-admin side of Lite Spark License management.</summary>
public interface ILiteLicenceAdminService
{
    Task<PagedResult<LiteLicenceAdminDto>> ListAsync(int page, int pageSize, string? search, string? status,
        CancellationToken cancellationToken = default);

    Task<Result<LiteLicenceDetailDto>> GetAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Issuing requires a non-null admin name, while every follow-up action below accepts a
    /// nullable one.
    /// </summary>
    Task<Result<IssuedLiteLicenceDto>> IssueAsync(IssueLiteLicenceRequest request, string adminName,
        CancellationToken cancellationToken = default);

    Task<Result> ResendKeyAsync(Guid id, string? adminName, CancellationToken cancellationToken = default);
    Task<Result> RevokeAsync(Guid id, string? reason, string? adminName, CancellationToken cancellationToken = default);
    Task<Result> ReinstateAsync(Guid id, string? adminName, CancellationToken cancellationToken = default);
    /// <summary>
    /// Both ids are needed because this targets one activation inside the licence given by id.
    /// </summary>
    Task<Result> DeactivateActivationAsync(Guid id, Guid activationId, string? adminName,
        CancellationToken cancellationToken = default);
}

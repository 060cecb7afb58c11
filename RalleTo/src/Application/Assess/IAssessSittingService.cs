using RalleTo.Application;
using System.Security.Cryptography;
using RalleTo.Application.AssessmentWeights;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Http;
using System.IO.Compression;
using System.Text.Json;

namespace RalleTo.Application.Assess;

/// <summary>The organizer's sitting catalogue.</summary>
public interface IAssessSittingService
{
    /// <summary>
    /// The organization's catalogue, listed from the organization id.
    /// </summary>
    Task<AssessSittingListDto> ListAsync(Guid organizationId,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the DTO directly; what happens for a missing sitting is up to the implementation.
    /// </summary>
    Task<AssessSittingDto> GetAsync(Guid organizationId, Guid sittingId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The school classes a sitting can be tied to.
    /// </summary>
    Task<IReadOnlyList<AssessSchoolClassDto>> GetSchoolClassesAsync(
        Guid organizationId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The userId is recorded as the creator.
    /// </summary>
    Task<Result<AssessSittingDto>> CreateAsync(Guid organizationId, Guid userId,
        SaveAssessSittingRequest request, CancellationToken cancellationToken = default);

    /// <summary>The editor's own save: every field the dialog owns, at once.</summary>
    Task<Result<AssessSittingDto>> UpdateAsync(Guid organizationId, Guid sittingId,
        SaveAssessSittingRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Copies a sitting into a new one, made by userId.
    /// </summary>
    Task<Result<AssessSittingDto>> DuplicateAsync(Guid organizationId, Guid userId,
        Guid sittingId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Publishing can fail, and the reason comes back in the Result.
    /// </summary>
    Task<Result<AssessSittingDto>> PublishAsync(Guid organizationId, Guid sittingId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Closes the sitting to further entries.
    /// </summary>
    Task<Result<AssessSittingDto>> CloseAsync(Guid organizationId, Guid sittingId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Delete a sitting. A sitting with responses is refused unless
    /// mayDeleteResponses is set.
    /// </summary>
    Task<Result> DeleteAsync(Guid organizationId, Guid sittingId, bool mayDeleteResponses = false,
        CancellationToken cancellationToken = default);

    /// <summary>Deleted sittings that can still be recovered.</summary>
    Task<IReadOnlyList<AssessDeletedSittingDto>> BinAsync(Guid organizationId,
        CancellationToken cancellationToken = default);

    /// <summary>Recover a sitting from the bin.</summary>
    Task<Result> RestoreAsync(Guid organizationId, Guid sittingId,
        CancellationToken cancellationToken = default);

    /// <summary>Remove a binned sitting for good.</summary>
    Task<Result> DeleteForeverAsync(Guid organizationId, Guid sittingId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes soft-deleted sittings whose retention has passed. Returns the
    /// count removed.
    /// </summary>
    Task<int> PurgeExpiredAsync(CancellationToken cancellationToken = default);
}

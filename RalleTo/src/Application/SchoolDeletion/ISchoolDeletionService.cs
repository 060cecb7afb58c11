using RalleTo.Application.Common;

namespace RalleTo.Application.SchoolDeletion;

/// <summary>
/// Deletion is two-step: start sends a code, and confirm takes that code plus the confirming user.
/// </summary>
public interface ISchoolDeletionService
{
    Task<Result> StartRequestAsync(Guid schoolId, CancellationToken cancellationToken = default);
    Task<Result<SchoolDeletionRequestDto>> ConfirmRequestAsync(Guid schoolId, Guid userId, string code, CancellationToken cancellationToken = default);
    Task<SchoolDeletionRequestDto> GetCurrentAsync(Guid schoolId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Public (unauthenticated) counterpart to <see cref="StartRequestAsync"/>, used to
    /// cancel a pending deletion request for the school identified by
    /// <paramref name="schoolSlug"/>.
    /// </summary>
    Task<Result> StartCancelAsync(string? schoolSlug, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the code sent by StartCancelAsync and identifies the school only by slug, which may be
    /// null.
    /// </summary>
    Task<Result> ConfirmCancelAsync(string? schoolSlug, string code, CancellationToken cancellationToken = default);
}

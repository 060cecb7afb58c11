/*
 * Admin catalogue for AI packs. Listing returns data directly, while create and update return a
 * Result so they can fail.
 */
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Assess;

/// <summary>AI pack administration: the catalogue list, create and update.</summary>
public interface IAssessAiPackService
{
    Task<IReadOnlyList<AssessAiPackDto>> ListAsync(CancellationToken cancellationToken = default);
    Task<Result<AssessAiPackDto>> CreateAsync(UpsertAssessAiPackDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Uses the same upsert DTO as CreateAsync, with the id choosing which pack to change.
    /// </summary>
    Task<Result<AssessAiPackDto>> UpdateAsync(Guid id, UpsertAssessAiPackDto dto, CancellationToken cancellationToken = default);
}

/*
 * Contract for the plan and seat-pack catalogue. Plans and packs each have list, create and update
 * members, with one upsert record per kind. Only plans can be fetched singly, and neither can be
 * deleted through it.
 */
using RalleTo.Application;
using RalleTo.Application.Common;
using Microsoft.EntityFrameworkCore;

namespace RalleTo.Application.Assess;

/// <summary>The plans the owner edits and schools price from, and, separately,
/// the seat packs a school buys to use beyond its allowance.</summary>
public interface IAssessPlanService
{
    Task<IReadOnlyList<AssessPlanDto>> ListPlansAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the plan directly rather than a Result, unlike the writes, so this signature has no
    /// failure path for an unknown id.
    /// </summary>
    Task<AssessPlanDto> GetPlanAsync(Guid id, CancellationToken cancellationToken = default);

    Task<Result<AssessPlanDto>> CreatePlanAsync(UpsertAssessPlanDto dto,
        CancellationToken cancellationToken = default);

    Task<Result<AssessPlanDto>> UpdatePlanAsync(Guid id, UpsertAssessPlanDto dto,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<AssessSeatPackDto>> ListSeatPacksAsync(CancellationToken cancellationToken = default);

    Task<Result<AssessSeatPackDto>> CreateSeatPackAsync(UpsertAssessSeatPackDto dto,
        CancellationToken cancellationToken = default);

    Task<Result<AssessSeatPackDto>> UpdateSeatPackAsync(Guid id, UpsertAssessSeatPackDto dto,
        CancellationToken cancellationToken = default);

    Task<PublicAssessPricingDto> GetPublicPricingAsync(CancellationToken cancellationToken = default);
}

/*
 * Contract to read and upsert a school's assessment weight, keyed only by school id; both members
 * return a Result, so even the read can fail.
 */
using RalleTo.Application;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.AssessmentWeights;

public interface IAssessmentWeightService
{
    Task<Result<AssessmentWeightDto>> GetAsync(Guid schoolId, CancellationToken cancellationToken = default);

    Task<Result<AssessmentWeightDto>> UpsertAsync(
        Guid schoolId,
        UpsertAssessmentWeightRequest request,
        CancellationToken cancellationToken = default);
}

/*
 * Reads and updates a school's census supplement; updates also take an actor, and both calls
 * return the DTO wrapped in a Result.
 */
using RalleTo.Application.Common;

namespace RalleTo.Application.SchoolDataExports;

public interface ICensusSupplementService
{
    Task<Result<CensusSupplementDto>> GetAsync(Guid schoolId, CancellationToken cancellationToken = default);
    Task<Result<CensusSupplementDto>> UpdateAsync(Guid schoolId, UpdateCensusSupplementRequest request, string actor, CancellationToken cancellationToken = default);
}

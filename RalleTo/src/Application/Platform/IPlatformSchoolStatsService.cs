/*
 * Returns a PlatformSchoolStatsDto for one school, identified by its id.
 */
namespace RalleTo.Application.Platform;

public interface IPlatformSchoolStatsService
{
    Task<PlatformSchoolStatsDto> GetAsync(Guid schoolId, CancellationToken cancellationToken = default);
}

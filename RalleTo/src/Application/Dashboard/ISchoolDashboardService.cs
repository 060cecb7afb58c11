/*
 * Contract for loading one school's dashboard summary as a single DTO.
 */
namespace RalleTo.Application.Dashboard;

public interface ISchoolDashboardService
{
    Task<SchoolDashboardDto> GetAsync(Guid schoolId, CancellationToken cancellationToken = default);
}

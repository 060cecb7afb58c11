/*
 * Declares a single read that fetches the dashboard view for one organisation id.
 */
namespace RalleTo.Application.Assess;

/// <summary>The organization dashboard.</summary>
public interface IAssessDashboardService
{
    Task<AssessDashboardDto> GetAsync(
        Guid organizationId,
        CancellationToken cancellationToken = default);
}

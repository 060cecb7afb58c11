/*
 * Supplies data series for the platform dashboard charts. Growth and payment series take a
 * ChartBucket argument, while the distribution, active-user and breakdown charts take none. A
 * second group serves assessment charts: organisation, event and candidate growth, plus breakdowns
 * by organisation plan, form kind and sitting status.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Platform;

public interface IPlatformDashboardChartService
{
    Task<List<ChartPointDto>> GetStudentsGrowthAsync(ChartBucket bucket, CancellationToken cancellationToken = default);
    Task<List<ChartPointDto>> GetStaffGrowthAsync(ChartBucket bucket, CancellationToken cancellationToken = default);
    Task<List<PlanDistributionPointDto>> GetPlanDistributionAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a single ActiveUsersChartDto rather than a list of points, unlike every other method
    /// here.
    /// </summary>
    Task<ActiveUsersChartDto> GetActiveUsersAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Payment series use MoneyChartPointDto instead of the plain ChartPointDto used by the growth
    /// series.
    /// </summary>
    Task<List<MoneyChartPointDto>> GetPaymentsReceivedAsync(ChartBucket bucket, CancellationToken cancellationToken = default);

    // ---- Renvovex Assess charts ----
    Task<List<ChartPointDto>> GetAssessOrganisationsGrowthAsync(ChartBucket bucket, CancellationToken cancellationToken = default);
    Task<List<ChartPointDto>> GetAssessEventsGrowthAsync(ChartBucket bucket, CancellationToken cancellationToken = default);
    Task<List<ChartPointDto>> GetAssessCandidatesGrowthAsync(ChartBucket bucket, CancellationToken cancellationToken = default);
    Task<List<AssessBreakdownPointDto>> GetAssessOrganisationPlansAsync(CancellationToken cancellationToken = default);
    Task<List<AssessBreakdownPointDto>> GetAssessFormKindsAsync(CancellationToken cancellationToken = default);
    Task<List<AssessBreakdownPointDto>> GetAssessSittingStatusesAsync(CancellationToken cancellationToken = default);
}

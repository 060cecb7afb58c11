/*
 * Supplies the data series behind a school's dashboard charts. Each series is scoped by school id
 * and further narrowed by term, academic year or a DateOnly range: attendance per term, gender
 * ratio, weekly fees, per-term grade averages and monthly expenses.
 */
namespace RalleTo.Application.Dashboard;

public interface ISchoolDashboardChartService
{
    Task<List<AttendanceChartPointDto>> GetAttendanceAsync(Guid schoolId, Guid termId, CancellationToken cancellationToken = default);
    Task<List<GenderRatioPointDto>> GetGenderRatioAsync(Guid schoolId, CancellationToken cancellationToken = default);
    Task<List<MoneyChartPointDto>> GetFeesWeeklyAsync(Guid schoolId, Guid academicYearId, CancellationToken cancellationToken = default);
    Task<List<TermGradeAverageDto>> GetGradingByTermAsync(Guid schoolId, Guid academicYearId, CancellationToken cancellationToken = default);
    Task<List<MoneyChartPointDto>> GetExpensesMonthlyAsync(Guid schoolId, DateOnly from, DateOnly to, CancellationToken cancellationToken = default);
}

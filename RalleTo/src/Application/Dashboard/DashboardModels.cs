/*
 * Immutable data records carrying dashboard chart points: money values per date bucket, daily
 * attendance counts, per-class gender counts and per-term average scores.
 */
namespace RalleTo.Application.Dashboard;

public record MoneyChartPointDto(DateOnly Bucket, decimal Value);

public record AttendanceChartPointDto(DateOnly Date, int Present, int Absent, int Excused);

public record GenderRatioPointDto(string ClassName, int Male, int Female, int Other);

public record TermGradeAverageDto(Guid TermId, string TermName, int Order, decimal AverageScore, int AssessedCount);

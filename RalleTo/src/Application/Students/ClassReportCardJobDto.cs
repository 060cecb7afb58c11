/*
 * Carries a bulk report-card job's state to callers. The counts stay null until the job is Ready,
 * and NotReady defaults to an empty list.
 */
namespace RalleTo.Application.Students;

public record ClassReportCardJobDto
{
    public Guid JobId { get; init; }
    public string Status { get; init; } = string.Empty;
    public string? DownloadUrl { get; init; }
    public DateTimeOffset? ExpiresAt { get; init; }
    public int? TotalStudents { get; init; }
    public int? IncludedCount { get; init; }
    public IReadOnlyList<NotReadyStudentDto> NotReady { get; init; } = Array.Empty<NotReadyStudentDto>();
    public string? FailureReason { get; init; }
}

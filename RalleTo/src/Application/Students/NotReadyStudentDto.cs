namespace RalleTo.Application.Students;

/// <summary>
/// A student left out of a class report-card run, with the reason shown to the admin.
/// </summary>
public record NotReadyStudentDto
{
    public Guid StudentId { get; init; }
    public string StudentName { get; init; } = string.Empty;
    public string AdmissionNumber { get; init; } = string.Empty;
    public string Reason { get; init; } = string.Empty;
}

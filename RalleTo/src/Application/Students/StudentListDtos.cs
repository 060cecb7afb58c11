/*
 * Rows for a student list and for a student's past assessment results. Each history row is one
 * subject in one term, labeled with its year, term and subject names.
 */
namespace RalleTo.Application.Students;

public record StudentListItemDto
{
    public Guid Id { get; init; }
    public string AdmissionNumber { get; init; } = string.Empty;
    public string? ImageUrl { get; init; }
    public string FirstName { get; init; } = string.Empty;
    public string LastName { get; init; } = string.Empty;
    public string Gender { get; init; } = string.Empty;
    public string ClassName { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public DateTimeOffset? ArchivedAt { get; init; }
    /// <summary>
    /// A count of the student's approved certificates, carried as a plain number rather than a
    /// list.
    /// </summary>
    public int ApprovedCertCount { get; init; }
}

public record StudentAssessmentHistoryItemDto
{
    public Guid Id { get; init; }
    public Guid AcademicYearId { get; init; }
    public string AcademicYearName { get; init; } = string.Empty;
    public Guid TermId { get; init; }
    public string TermName { get; init; } = string.Empty;
    /// <summary>
    /// TermOrder lets terms be sorted within a year without relying on their names.
    /// </summary>
    public int TermOrder { get; init; }
    public Guid SubjectId { get; init; }
    public string SubjectName { get; init; } = string.Empty;
    /// <summary>
    /// All three scores and the grade are nullable, so a subject with missing marks can still
    /// appear in the history.
    /// </summary>
    public decimal? ClassScore { get; init; }
    public decimal? ExamScore { get; init; }
    public decimal? TotalScore { get; init; }
    public string? Grade { get; init; }
    public string? GradeRemark { get; init; }
    public string Status { get; init; } = string.Empty;
}

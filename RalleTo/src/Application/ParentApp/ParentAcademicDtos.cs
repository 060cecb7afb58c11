/*
 * Records that carry one child's academic data to the parent side: the years the child was
 * enrolled in, the terms within a year, per-subject scores with grade, and the teacher's term
 * remark with days present. ParentAssessmentsResultDto bundles a term's subject list with its
 * optional remark. Name strings default to empty, while scores, grades and remark fields may be
 * null.
 */
namespace RalleTo.Application.ParentApp;

public record ParentTermDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    /// <summary>
    /// Terms are listed in ascending order of this value.
    /// </summary>
    public int Order { get; init; }
}

public record ParentAssessmentDto
{
    public Guid SubjectId { get; init; }
    public string SubjectName { get; init; } = string.Empty;
    public decimal? ClassWork { get; init; }
    public decimal? Exam { get; init; }
    public decimal? TotalScore { get; init; }
    public string? Grade { get; init; }
    public string? Remark { get; init; }

    /// <summary>
    /// Human-readable interpretation of the grade; null when there is none.
    /// </summary>
    public string? Interpretation { get; init; }

    public ParentAssessmentDto() { }
}

public record ParentRemarkDto
{
    public string? Conduct { get; init; }
    public string? Interest { get; init; }
    public string? Attitude { get; init; }
    public string? TeachersRemarks { get; init; }
    public int? DaysPresent { get; init; }
}

public record ParentAssessmentsResultDto
{
    /// <summary>
    /// Starts as an empty list, so a term with no assessments serializes as an empty array rather
    /// than null.
    /// </summary>
    public List<ParentAssessmentDto> Assessments { get; init; } = new();
    public ParentRemarkDto? Remark { get; init; }
}

public record ParentAcademicYearDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public int StartYear { get; init; }
    public int EndYear { get; init; }
    public bool IsCurrent { get; init; }
}

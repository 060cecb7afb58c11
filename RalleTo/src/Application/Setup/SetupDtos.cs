/*
 * Shapes for a school's setup steps: the subject and grading-system templates on offer, the choice
 * of which to apply, and the academic year and term to create. The requests carry template ids or
 * plain values, not whole objects.
 */
namespace RalleTo.Application.Setup;

public record SetupSubjectTemplateDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Code { get; init; }
    public bool IsCore { get; init; }
}

public record SetupSubjectsRequest
{
    /// <summary>
    /// Ids of the chosen subject templates; the list is empty by default rather than null.
    /// </summary>
    public List<Guid> TemplateIds { get; init; } = [];
}

public record SetupGradingSystemDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Type { get; init; }
    public string? Description { get; init; }
    public bool IsDefault { get; init; }
    public List<SetupGradingScaleDto> Scales { get; init; } = [];
}

/// <summary>
/// One grade band: scores from MinScore to MaxScore are given Grade, and Order places the band
/// within its scale.
/// </summary>
public record SetupGradingScaleDto
{
    public string Grade { get; init; } = string.Empty;
    public decimal MinScore { get; init; }
    public decimal MaxScore { get; init; }
    public string? Remark { get; init; }
    public string? Interpretation { get; init; }
    public int Order { get; init; }
}

public record SetupGradingRequest
{
    /// <summary>
    /// A single template id, so one grading system is chosen per request.
    /// </summary>
    public Guid GradingSystemTemplateId { get; init; }
}

public record SetupAcademicYearDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    /// <summary>
    /// Years are plain integers; a year running across two calendar years would be, for example,
    /// 2024 to 2025.
    /// </summary>
    public int StartYear { get; init; }
    public int EndYear { get; init; }
    public bool IsCurrent { get; init; }
}

public record SetupAcademicYearRequest
{
    public string Name { get; init; } = string.Empty;
    public int StartYear { get; init; }
    public int EndYear { get; init; }
}

public record SetupTermRequest
{
    public string Name { get; init; } = string.Empty;
    /// <summary>
    /// Order places the term within its academic year.
    /// </summary>
    public int Order { get; init; }
}

namespace RalleTo.Application.AcademicYears;

/// <summary>
/// StartYear and EndYear are separate integers. Name is free text and is not built from them here.
/// </summary>
public record AcademicYearDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public int StartYear { get; init; }
    public int EndYear { get; init; }
    public bool IsCurrent { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

public record AcademicYearSelectDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public bool IsCurrent { get; init; }
}

/// <summary>
/// Reports how many class-subject rows were copied into a year and the name of the year they came
/// from. That name is nullable.
/// </summary>
public record BackfillClassSubjectsResultDto
{
    public int ClassSubjectsCopied { get; init; }
    public string? CopiedFromAcademicYearName { get; init; }
}

public record CreateAcademicYearRequest
{
    public string Name { get; init; } = string.Empty;
    public int StartYear { get; init; }
    public int EndYear { get; init; }
    public bool IsCurrent { get; init; }
}

public record UpdateAcademicYearRequest
{
    public string Name { get; init; } = string.Empty;
    public int StartYear { get; init; }
    public int EndYear { get; init; }
    public bool IsCurrent { get; init; }
}

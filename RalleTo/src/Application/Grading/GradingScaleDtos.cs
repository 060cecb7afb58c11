namespace RalleTo.Application.Grading;

/// <summary>
/// One grade band as sent by a caller, shared by school grading systems and platform templates.
/// </summary>
public record GradingScaleInput
{
    public string Grade { get; init; } = string.Empty;
    public decimal MinScore { get; init; }
    public decimal MaxScore { get; init; }
    public string? Remark { get; init; }
    public string? Interpretation { get; init; }
    public int Order { get; init; }
}

public record GradingScaleDto
{
    public Guid Id { get; init; }
    public string Grade { get; init; } = string.Empty;
    public decimal MinScore { get; init; }
    public decimal MaxScore { get; init; }
    public string? Remark { get; init; }
    public string? Interpretation { get; init; }
    public int Order { get; init; }
}

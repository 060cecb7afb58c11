/*
 * Carries the input for creating a grading system: a name, optional text fields, a default flag, a
 * raw config string and score scales.
 */
using RalleTo.Application.Grading;

namespace RalleTo.Application.GradingSystems;

public record CreateGradingSystemRequest
{
    public string Name { get; init; } = string.Empty;
    public string? Type { get; init; }
    public string? Description { get; init; }
    public bool IsDefault { get; init; }
    public string? Config { get; init; }
    public List<GradingScaleInput> Scales { get; init; } = new();
}

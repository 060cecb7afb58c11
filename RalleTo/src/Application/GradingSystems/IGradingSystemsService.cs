/*
 * Holds the two shapes of a grading system: what a caller sends to change one, and the read model
 * sent back with id, creation time and scales.
 */
using RalleTo.Application.Grading;

namespace RalleTo.Application.GradingSystems;

public record UpdateGradingSystemRequest
{
    public string Name { get; init; } = string.Empty;
    public string? Type { get; init; }
    public string? Description { get; init; }
    public bool IsDefault { get; init; }
    public string? Config { get; init; }
    /// <summary>
    /// Starts as an empty list, so a request that leaves out scales has none instead of null.
    /// </summary>
    public List<GradingScaleInput> Scales { get; init; } = [];
}

public record GradingSystemDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Type { get; init; }
    public string Description { get; init; }
    public bool IsDefault { get; init; }
    /// <summary>
    /// Only the returned shape has this flag; the request has no field to set it.
    /// </summary>
    public bool IsSystem { get; init; }
    public string Config { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public List<GradingScaleDto> Scales { get; init; } = [];
}

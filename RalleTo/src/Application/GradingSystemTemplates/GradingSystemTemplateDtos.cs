/*
 * Shapes grading-system templates for reading and for create and update requests. Requests carry
 * grade bands as GradingScaleInput without ids, while the read model returns GradingScaleDto with
 * ids.
 */
using RalleTo.Application.Grading;

namespace RalleTo.Application.GradingSystemTemplates;

public record GradingSystemTemplateDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Type { get; init; }
    public string? Description { get; init; }
    public bool IsDefault { get; init; }
    public bool IsSystem { get; init; }
    /// <summary>
    /// Config is passed as a plain string, and nothing here parses or checks it.
    /// </summary>
    public string? Config { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public List<GradingScaleDto> Scales { get; init; } = [];
}

public record CreateGradingSystemTemplateRequest
{
    public string Name { get; init; } = string.Empty;
    public string? Type { get; init; }
    public string? Description { get; init; }
    public bool IsDefault { get; init; }
    public string? Config { get; init; }
    public List<GradingScaleInput> Scales { get; init; } = [];
}

public record UpdateGradingSystemTemplateRequest
{
    public string Name { get; init; } = string.Empty;
    public string? Type { get; init; }
    public string? Description { get; init; }
    public bool IsDefault { get; init; }
    public string? Config { get; init; }
    /// <summary>
    /// The update request carries the same fields as create, including the full list of scales.
    /// </summary>
    public List<GradingScaleInput> Scales { get; init; } = [];
}

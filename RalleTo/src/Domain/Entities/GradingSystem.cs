/*
 * A school's grading system with its scale bands, plus a template form with the same fields but no
 * school id. Config is a free string, and its format is left to the code that reads it.
 */
namespace RalleTo.Domain.Entities;

public class GradingSystem : BaseEntity
{
    public Guid SchoolId { get; set; }
    public required string Name { get; set; }
    public string? Type { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// IsDefault and IsSystem are plain flags, and nothing here stops more than one system in a
    /// school from being marked default.
    /// </summary>
    public bool IsDefault { get; set; }
    public bool IsSystem { get; set; }
    public string? Config { get; set; }

    public ICollection<GradingScale> Scales { get; set; } = new List<GradingScale>();
}

public class GradingSystemTemplate : BaseEntity
{
    public required string Name { get; set; }
    public string? Type { get; set; }
    public string? Description { get; set; }
    public bool IsDefault { get; set; }
    public bool IsSystem { get; set; }
    public string? Config { get; set; }

    public ICollection<GradingScaleTemplate> Scales { get; set; } = new List<GradingScaleTemplate>();
}

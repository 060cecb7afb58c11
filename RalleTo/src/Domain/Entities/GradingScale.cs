/*
 * One grade band in a grading system, with a minimum and maximum score, a remark, an
 * interpretation and an order. The template type has the same fields except the school id, and it
 * hangs off a system template.
 */
namespace RalleTo.Domain.Entities;

public class GradingScale : BaseEntity
{
    public Guid SchoolId { get; set; }
    public Guid GradingSystemId { get; set; }
    public GradingSystem? GradingSystem { get; set; }
    public required string Grade { get; set; }
    public decimal MinScore { get; set; }
    public decimal MaxScore { get; set; }
    public string? Remark { get; set; }
    public string? Interpretation { get; set; }
    public int Order { get; set; }
}

public class GradingScaleTemplate : BaseEntity
{
    public Guid GradingSystemTemplateId { get; set; }
    public GradingSystemTemplate? GradingSystemTemplate { get; set; }
    public required string Grade { get; set; }
    public decimal MinScore { get; set; }
    public decimal MaxScore { get; set; }
    public string? Remark { get; set; }
    public string? Interpretation { get; set; }
    public int Order { get; set; }
}

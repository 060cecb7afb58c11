namespace RalleTo.Domain.Entities;

/// <summary>A purchasable bundle of Assess AI generation credits.</summary>
public class AssessAiPack : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public int Credits { get; set; }
    public decimal PriceMajor { get; set; }
    public bool IsActive { get; set; } = true;
    public int SortOrder { get; set; }
    public bool IsHighlighted { get; set; }
}

using RalleTo.Domain.Enums;

namespace RalleTo.Application.Inventory;

/// <summary>
/// One aggregated row from the dispersal summary endpoint — how much of
/// each variant got physically issued, optionally split by recipient.
/// </summary>
public record InventoryDispersalSummaryRowDto
{
    /// <summary>
    /// Category id — null when it could not be resolved for the
    /// underlying rows.
    /// </summary>
    public Guid? CategoryId { get; init; }
    /// <summary>
    /// Non-nullable but has no initializer, so it stays null unless the row is built with a value.
    /// </summary>
    public string CategoryName { get; init; }
    public Guid? ItemId { get; init; }
    public string ItemName { get; init; }
    /// <summary>
    /// Null when the bucket's variant could not be resolved, matching CategoryId and ItemId.
    /// </summary>
    public Guid? VariantId { get; init; }
    public string VariantLabel { get; init; }
    /// <summary>
    /// Optional, since not every variant has a size.
    /// </summary>
    public string? Size { get; init; }

    /// <summary>Sum of <c>Quantity</c> across the matching dispersal rows.</summary>
    public int TotalQuantity { get; init; }

    /// <summary>Number of distinct dispersal rows aggregated into this bucket.</summary>
    public int DispersalCount { get; init; }

    /// <summary>
    /// Sum of <c>Quantity × UnitCostAtIssue</c> across cost-bearing
    /// dispersals. In major currency units.
    /// </summary>
    public decimal TotalCostMajor { get; init; }

    /// <summary>
    /// True when at least one dispersal in the bucket has no
    /// <c>UnitCostAtIssue</c>, so the cost column under-reports.
    /// </summary>
    public bool HasUncostedDispersals { get; init; }
}

/*
 * Records that carry inventory listing and stock-adjustment requests, a paging query and an
 * adjustment result; the only rules here are paging defaults and Range attributes.
 */
using System.ComponentModel.DataAnnotations;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Inventory;

public record UpdateInventoryVariantListingRequest
{
    public bool IsListedForSale { get; init; }

    public decimal? SalePriceMajor { get; init; }
}

public record CreateInventoryStockAdjustmentRequest
{
    public int QuantityDelta { get; init; }

    public InventoryAdjustmentReason Reason { get; init; }

    public string? Notes { get; init; }
}

public record InventoryStockAdjustmentQuery
{
    /// <summary>
    /// Range applies only where DataAnnotations validation runs; without a value, paging starts at
    /// page 1.
    /// </summary>
    [Range(1, int.MaxValue)]
    public int Page { get; init; } = 1;

    /// <summary>
    /// Page size defaults to 20 and is limited to 1 through 100.
    /// </summary>
    [Range(1, 100)]
    public int PageSize { get; init; } = 20;
}

public record InventoryStockAdjustmentDto
{
    public Guid Id { get; init; }

    public Guid VariantId { get; init; }

    public int QuantityDelta { get; init; }

    public InventoryAdjustmentReason Reason { get; init; }

    public string? Notes { get; init; }

    /// <summary>
    /// null! only silences the nullable warning, so whoever builds this record must set the name.
    /// </summary>
    public string PerformedByName { get; init; } = null!;

    public DateTimeOffset OccurredAt { get; init; }

    public int ResultingQuantityOnHand { get; init; }
}

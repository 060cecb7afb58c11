using RalleTo.Application.Common;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Inventory;

/// <summary>
/// One batch issuance: a single staff-side action that ships a single
/// (variant, quantity) tuple to a list of recipients. Each recipient
/// becomes its own <c>InventoryDispersal</c> row — the batch shape is
/// sugar, not a separate aggregate — so all downstream features (My
/// Inventory, the ledger, cost lookup) work unchanged.
/// </summary>
public record CreateBatchInventoryDispersalRequest
{
    public Guid VariantId { get; init; }
    /// <summary>
    /// Tells which kind of recipient every id in RecipientIds refers to; one batch cannot mix staff
    /// and customers.
    /// </summary>
    public InventoryDispersalRecipientType RecipientType { get; init; }
    /// <summary>
    /// Each id becomes its own dispersal row, so the number of ids sets the row count; an empty
    /// list yields no rows to issue.
    /// </summary>
    public IReadOnlyList<Guid> RecipientIds { get; init; } = Array.Empty<Guid>();

    /// <summary>
    /// Quantity given to EACH recipient (the issued unit per row). The
    /// recipient doesn't share one bulk count — every member of the
    /// batch receives this many units. Total stock decrement is
    /// <c>QuantityPerRecipient × recipients.Count</c>.
    /// </summary>
    public int QuantityPerRecipient { get; init; }

    public string? Reference { get; init; }
    public string? Notes { get; init; }
}

/// <summary>
/// Result of a successful batch issuance.
/// </summary>
public record BatchDispersalResultDto
{
    /// <summary>
    /// One id for the whole batch, while each recipient still gets a separate dispersal row.
    /// </summary>
    public Guid BatchId { get; init; }
    public int IssuedCount { get; init; }
    /// <summary>
    /// Equals QuantityPerRecipient × IssuedCount; for example 3 units to 4 recipients gives 12.
    /// </summary>
    public int TotalQuantity { get; init; }
}

/// <summary>
/// Query for the per-item dispersal summary — one row per variant,
/// optionally grouped further by staff or customer. Reuses the staff
/// dispersals filter shape (date range, recipient type, item) so the
/// UI can share state with the per-row list and BI export.
/// </summary>
public record InventoryDispersalSummaryQuery : InventoryDispersalFilter
{
    /// <summary>
    /// Optional secondary breakdown: one row per (variant, recipient).
    /// <c>None</c> collapses to one row per variant.
    /// </summary>
    public InventoryDispersalSummaryGroupBy GroupBy { get; init; }
}

/// <summary>
/// Staff's own "My Inventory" row. Slimmer than
/// <see cref="InventoryDispersalDto"/> — no recipient identity, no
/// issuer name, no cost.
/// </summary>
public record MyInventoryDispersalDto
{
    public Guid Id { get; init; }
    public string ItemName { get; init; } = string.Empty;
    public string VariantLabel { get; init; } = string.Empty;
    public string? Size { get; init; }
    public int Quantity { get; init; }
    public DateTimeOffset IssuedAt { get; init; }
    public string? Reference { get; init; }
    public string? Notes { get; init; }
}

/// <summary>Query for the staff's "My Inventory" page.</summary>
public record MyInventoryDispersalQuery
{
    /// <summary>
    /// Pages are numbered from 1, so the first page is the default.
    /// </summary>
    public int Page { get; init; } = 1;
    /// <summary>
    /// Rows per page; 20 unless the caller sets another size.
    /// </summary>
    public int PageSize { get; init; } = 20;
}

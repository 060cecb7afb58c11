using RalleTo.Domain.Enums;
using RalleTo.Application.Common;

namespace RalleTo.Application.Inventory;

/// <summary>How a dispersal summary sheet is broken down (the admin's column header).</summary>
public enum InventoryDispersalSummaryGroupBy
{
    /// <summary>One row per garment size (S, M, L …).</summary>
    Size,
    /// <summary>One row per exact variant (item + size).</summary>
    Variant,
    /// <summary>One row per item, summing across its sizes.</summary>
    Item,
    /// <summary>One row per category.</summary>
    Category
}

/// <summary>
/// Stock issued to students or staff, one at a time or in batches.
/// </summary>
public interface IInventoryDispersalService
{
    /// <summary>Issue stock to a recipient.</summary>
    Task<Result<InventoryDispersalRecordDto>> IssueAsync(
        Guid schoolId, Guid? issuedByUserId, CreateInventoryDispersalRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>Every collection, flat, for the issue/distribution/collection audit trail.</summary>
    Task<PagedResult<InventoryDispersalRecordDto>> GetHistoryAsync(
        Guid schoolId, InventoryDispersalHistoryQuery query, CancellationToken cancellationToken = default);

    /// <summary>
    /// How much of each garment size was collected, grouped by garment size
    /// (or by item, variant, or category).
    /// </summary>
    Task<IReadOnlyList<InventoryDispersalSummaryRowDto>> GetSummaryAsync(
        Guid schoolId, InventoryDispersalSummaryQuery query, CancellationToken cancellationToken = default);

    /// <summary>The signed-in staff member's own distributions.</summary>
    Task<Result<PagedResult<MyInventoryDispersalDto>>> GetMineAsync(
        Guid schoolId, Guid schoolUserId, MyInventoryDispersalQuery query, CancellationToken cancellationToken = default);

    // ---- Batch collection (many students OR a whole class) ----

    /// <summary>Search students or staff for the collector's recipient lookup.</summary>
    Task<IReadOnlyList<InventoryDispersalRecipientOptionDto>> SearchRecipientsAsync(
        Guid schoolId, InventoryDispersalRecipientType type, string? search,
        CancellationToken cancellationToken = default);

    /// <summary>The people a batch could be issued to — students of a class, or all staff.</summary>
    Task<IReadOnlyList<InventoryDispersalRecipientOptionDto>> GetBatchCandidatesAsync(
        Guid schoolId, InventoryDispersalRecipientType type, Guid? classRoomId,
        CancellationToken cancellationToken = default);

    /// <summary>Issue one stock line to many recipients.</summary>
    Task<Result<BatchDispersalResultDto>> IssueBatchAsync(
        Guid schoolId, Guid? issuedByUserId, CreateBatchInventoryDispersalRequest request,
        CancellationToken cancellationToken = default);
}

/*
 * Manages a school's inventory catalogue: items, their variants, sale listings and a log of stock
 * adjustments, all read and written through IApplicationDbContext. Every public method takes a
 * schoolId and filters queries by it, directly or through the variant's Item, so callers only
 * reach one school's rows. Writes validate and trim input first, return Result failures without
 * saving, and then call SaveChangesAsync once. Item reads and writes return DTOs built by
 * MapAsync, which reloads the item with its variants untracked, while variant operations shape the
 * tracked entity directly with MapVariant.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Inventory;

public class InventoryItemService : IInventoryItemService
{
    /// <summary>
    /// The single data context used for every query and save in this service; changes made to
    /// tracked entities here persist only when a method calls SaveChangesAsync.
    /// </summary>
    private readonly IApplicationDbContext _db;

    public InventoryItemService(IApplicationDbContext db) => _db = db;

    public async Task<Result<InventoryItemDto>> CreateAsync(Guid schoolId, CreateInventoryItemRequest request, CancellationToken cancellationToken = default)
    {
        // A null name becomes an empty string before trimming, so null, empty and whitespace-only
        // names all fail the same check.
        var name = (request.Name ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(name))
            return Result<InventoryItemDto>.Failure("Item name is required.");

        var unit = (request.UnitOfMeasure ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(unit))
            return Result<InventoryItemDto>.Failure("Unit of measure is required.");

        // The category must exist and belong to the same school, so an item can never be attached
        // to another school's category.
        var categoryExists = await _db.InventoryCategories
            .AnyAsync(c => c.Id == request.CategoryId && c.SchoolId == schoolId, cancellationToken);
        if (!categoryExists)
            return Result<InventoryItemDto>.Failure("Inventory category not found.");

        var item = new InventoryItem
        {
            SchoolId = schoolId,
            CategoryId = request.CategoryId,
            Name = name,
            Description = string.IsNullOrWhiteSpace(request.Description) ? null : request.Description.Trim(),
            UnitOfMeasure = unit,
            IsActive = request.IsActive
        };

        _db.InventoryItems.Add(item);
        await _db.SaveChangesAsync(cancellationToken);

        // item.Id is read after SaveChangesAsync, and MapAsync reloads the row untracked so the
        // DTO shows the stored values, including CreatedAt, plus the category name and the (at
        // this point empty) variant list.
        return Result<InventoryItemDto>.Success(await MapAsync(item.Id, schoolId, cancellationToken));
    }

    public async Task<PagedResult<InventoryItemDto>> GetAllAsync(Guid schoolId, InventoryItemQuery query, CancellationToken cancellationToken = default)
    {
        // Out-of-range paging is corrected instead of rejected: page 0 or -2 becomes 1, and a page
        // size of 0 becomes 1 while 500 becomes 100.
        var page = Math.Max(1, query.Page);
        var pageSize = Math.Clamp(query.PageSize, 1, 100);

        var items = _db.InventoryItems.Where(i => i.SchoolId == schoolId);

        // Each optional filter narrows the same IQueryable, so all supplied filters combine with
        // AND in a single SQL query.
        if (query.CategoryId is { } categoryId)
            items = items.Where(i => i.CategoryId == categoryId);

        if (query.IsActive is { } isActive)
            items = items.Where(i => i.IsActive == isActive);

        if (!string.IsNullOrWhiteSpace(query.Search))
        {
            var pattern = SearchPattern.Contains(query.Search);
            // ILike matches case-insensitively against the pattern built by
            // SearchPattern.Contains, with a backslash declared as the escape character.
            items = items.Where(i => EF.Functions.ILike(i.Name, pattern, "\\"));
        }

        // The total is counted after filtering but before paging, so it reports every matching
        // item, not just this page.
        var totalCount = await items.CountAsync(cancellationToken);

        // Only ids are fetched for the page; for example page 3 with page size 20 skips 40 names
        // and takes the next 20 in name order.
        var ids = await items
            .OrderBy(i => i.Name)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(i => i.Id)
            .ToListAsync(cancellationToken);

        var mapped = new List<InventoryItemDto>();
        // Each id is mapped in its own MapAsync call, which keeps the name order; an item that
        // returns null (for example one removed in between) is left out, so a page can hold fewer
        // items than TotalCount implies.
        foreach (var id in ids)
        {
            var dto = await MapAsync(id, schoolId, cancellationToken);
            if (dto is not null) mapped.Add(dto);
        }

        return new PagedResult<InventoryItemDto>
        {
            Items = mapped,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }

    public async Task<Result<InventoryItemDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        // MapAsync already filters by school, so an id from another school is reported as not
        // found.
        var dto = await MapAsync(id, schoolId, cancellationToken);
        return dto is null
            ? Result<InventoryItemDto>.Failure("Inventory item not found.")
            : Result<InventoryItemDto>.Success(dto);
    }

    public async Task<Result<InventoryItemDto>> UpdateAsync(Guid schoolId, Guid id, UpdateInventoryItemRequest request, CancellationToken cancellationToken = default)
    {
        // The item is loaded tracked, so the property assignments below are written by
        // SaveChangesAsync without any explicit Update call.
        var item = await _db.InventoryItems.FirstOrDefaultAsync(i => i.Id == id && i.SchoolId == schoolId, cancellationToken);
        if (item is null) return Result<InventoryItemDto>.Failure("Inventory item not found.");

        // The same name, unit and category rules as CreateAsync apply, but only after the item is
        // found, so a missing item is reported before invalid input.
        var name = (request.Name ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(name))
            return Result<InventoryItemDto>.Failure("Item name is required.");

        var unit = (request.UnitOfMeasure ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(unit))
            return Result<InventoryItemDto>.Failure("Unit of measure is required.");

        var categoryExists = await _db.InventoryCategories
            .AnyAsync(c => c.Id == request.CategoryId && c.SchoolId == schoolId, cancellationToken);
        if (!categoryExists)
            return Result<InventoryItemDto>.Failure("Inventory category not found.");

        item.CategoryId = request.CategoryId;
        item.Name = name;
        item.Description = string.IsNullOrWhiteSpace(request.Description) ? null : request.Description.Trim();
        item.UnitOfMeasure = unit;
        item.IsActive = request.IsActive;
        // UpdatedAt is set by hand here and in the variant methods, using UTC.
        item.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);

        return Result<InventoryItemDto>.Success(await MapAsync(item.Id, schoolId, cancellationToken));
    }

    public async Task<Result> DeleteAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        var item = await _db.InventoryItems.FirstOrDefaultAsync(i => i.Id == id && i.SchoolId == schoolId, cancellationToken);
        if (item is null) return Result.Failure("Inventory item not found.");

        // Orders reference variants, not items, so the item's purchase history is found through
        // its variant ids; with no variants the list is empty and the check below finds nothing.
        var variantIds = await _db.InventoryItemVariants
            .Where(v => v.ItemId == id)
            .Select(v => v.Id)
            .ToListAsync(cancellationToken);

        var hasHistory = await _db.InventoryOrders.AnyAsync(o => variantIds.Contains(o.VariantId), cancellationToken);
        if (hasHistory)
            return Result.Failure("This item has purchase history and can't be deleted. Turn off its listing or deactivate it instead.");

        // Variants are removed explicitly together with the item, and both removals go to the
        // database in the one SaveChangesAsync call.
        var variants = await _db.InventoryItemVariants.Where(v => variantIds.Contains(v.Id)).ToListAsync(cancellationToken);
        _db.InventoryItemVariants.RemoveRange(variants);
        _db.InventoryItems.Remove(item);

        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    public async Task<Result<InventoryItemVariantDto>> CreateVariantAsync(Guid schoolId, Guid itemId, CreateInventoryItemVariantRequest request, CancellationToken cancellationToken = default)
    {
        // The item must belong to the school; the variant itself has no school column and is
        // scoped through its item.
        var itemExists = await _db.InventoryItems
            .FirstOrDefaultAsync(i => i.Id == itemId && i.SchoolId == schoolId, cancellationToken) is not null;
        if (!itemExists) return Result<InventoryItemVariantDto>.Failure("Inventory item not found.");

        var label = (request.Label ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(label))
            return Result<InventoryItemVariantDto>.Failure("Variant label is required.");

        // Zero opening stock is allowed; only negative quantities are rejected. ReorderThreshold
        // is stored as given without checks.
        if (request.QuantityOnHand < 0)
            return Result<InventoryItemVariantDto>.Failure("Quantity on hand cannot be negative.");

        var variant = new InventoryItemVariant
        {
            ItemId = itemId,
            Label = label,
            Sku = string.IsNullOrWhiteSpace(request.Sku) ? null : request.Sku.Trim(),
            Size = string.IsNullOrWhiteSpace(request.Size) ? null : request.Size.Trim(),
            Color = string.IsNullOrWhiteSpace(request.Color) ? null : request.Color.Trim(),
            QuantityOnHand = request.QuantityOnHand,
            ReorderThreshold = request.ReorderThreshold,
            UnitCostMinor = Money.ToMinor(request.UnitCostMajor),
            IsActive = request.IsActive
        };

        _db.InventoryItemVariants.Add(variant);
        await _db.SaveChangesAsync(cancellationToken);

        return Result<InventoryItemVariantDto>.Success(MapVariant(variant));
    }

    public async Task<Result<InventoryItemVariantDto>> UpdateVariantAsync(Guid schoolId, Guid itemId, Guid variantId, UpdateInventoryItemVariantRequest request, CancellationToken cancellationToken = default)
    {
        // The lookup requires the variant to belong to the given item and that item to the school,
        // so a valid variant id under the wrong item is reported as not found.
        var variant = await _db.InventoryItemVariants
            .FirstOrDefaultAsync(v => v.Id == variantId && v.ItemId == itemId && v.Item.SchoolId == schoolId, cancellationToken);
        if (variant is null) return Result<InventoryItemVariantDto>.Failure("Inventory item variant not found.");

        var label = (request.Label ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(label))
            return Result<InventoryItemVariantDto>.Failure("Variant label is required.");

        variant.Label = label;
        variant.Sku = string.IsNullOrWhiteSpace(request.Sku) ? null : request.Sku.Trim();
        variant.Size = string.IsNullOrWhiteSpace(request.Size) ? null : request.Size.Trim();
        variant.Color = string.IsNullOrWhiteSpace(request.Color) ? null : request.Color.Trim();
        // QuantityOnHand is not changed here; after creation the only path in this service that
        // changes it is CreateStockAdjustmentAsync, which also logs the change.
        variant.ReorderThreshold = request.ReorderThreshold;
        variant.UnitCostMinor = Money.ToMinor(request.UnitCostMajor);
        variant.IsActive = request.IsActive;
        variant.UpdatedAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(cancellationToken);

        return Result<InventoryItemVariantDto>.Success(MapVariant(variant));
    }

    public async Task<Result> DeleteVariantAsync(Guid schoolId, Guid itemId, Guid variantId, CancellationToken cancellationToken = default)
    {
        var variant = await _db.InventoryItemVariants
            .FirstOrDefaultAsync(v => v.Id == variantId && v.ItemId == itemId && v.Item.SchoolId == schoolId, cancellationToken);
        if (variant is null) return Result.Failure("Inventory item variant not found.");

        // The count includes the variant being deleted, so a result of 1 means it is the item's
        // last variant and deletion is refused.
        var otherVariants = await _db.InventoryItemVariants.CountAsync(v => v.ItemId == itemId, cancellationToken);
        if (otherVariants <= 1)
            return Result.Failure("An item must keep at least one variant. Delete the item instead if it's no longer stocked.");

        // Orders are checked only after the last-variant rule, so an item's only variant is
        // refused with the last-variant message even if it also has orders.
        var hasOrders = await _db.InventoryOrders.AnyAsync(o => o.VariantId == variantId, cancellationToken);
        if (hasOrders)
            return Result.Failure("This variant has purchase history and can't be deleted. Turn off its listing or deactivate it instead.");

        _db.InventoryItemVariants.Remove(variant);
        await _db.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }

    public async Task<Result<InventoryItemVariantDto>> UpdateVariantListingAsync(Guid schoolId, Guid itemId, Guid variantId, UpdateInventoryVariantListingRequest request, CancellationToken cancellationToken = default)
    {
        var variant = await _db.InventoryItemVariants
            .FirstOrDefaultAsync(v => v.Id == variantId && v.ItemId == itemId && v.Item.SchoolId == schoolId, cancellationToken);
        if (variant is null) return Result<InventoryItemVariantDto>.Failure("Inventory item variant not found.");

        // Listing requires a positive sale price and stock above zero; for example a price of 0,
        // or a variant with 0 on hand, is refused. Unlisting skips both checks.
        if (request.IsListedForSale)
        {
            if (request.SalePriceMajor is null or <= 0)
                return Result<InventoryItemVariantDto>.Failure("A sale price is required to list this item for parents.");
            if (variant.QuantityOnHand <= 0)
                return Result<InventoryItemVariantDto>.Failure("This variant has no stock to sell.");
        }

        // The sale price from the request is written whether the variant is being listed or
        // unlisted.
        variant.SalePriceMinor = Money.ToMinor(request.SalePriceMajor);
        variant.IsListedForSale = request.IsListedForSale;
        variant.UpdatedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        return Result<InventoryItemVariantDto>.Success(MapVariant(variant));
    }

    /// <summary>
    /// Counts matching variants across all of the school's items in one SQL COUNT; for example on
    /// hand 3 with threshold 3 counts, while a null threshold never does.
    /// </summary>
    public async Task<int> GetLowStockCountAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        // "Low stock" = on hand is at or below the configured reorder threshold.
        // Only variants that actually opted into a threshold are counted.
        return await _db.InventoryItemVariants
            .Where(v => v.Item.SchoolId == schoolId && v.IsActive && v.ReorderThreshold != null
                        && v.QuantityOnHand <= v.ReorderThreshold)
            .CountAsync(cancellationToken);
    }

    public async Task<Result<InventoryStockAdjustmentDto>> CreateStockAdjustmentAsync(Guid schoolId, Guid itemId, Guid variantId, Guid? performedByUserId, CreateInventoryStockAdjustmentRequest request, CancellationToken cancellationToken = default)
    {
        var variant = await _db.InventoryItemVariants
            .FirstOrDefaultAsync(v => v.Id == variantId && v.ItemId == itemId && v.Item.SchoolId == schoolId, cancellationToken);
        if (variant is null) return Result<InventoryStockAdjustmentDto>.Failure("Inventory item variant not found.");

        // Atomic adjust-on-hand and log-who-and-why in one transaction, so the
        // running total on the variant can never drift from the write-off log.
        var newQuantity = variant.QuantityOnHand + request.QuantityDelta;
        if (newQuantity < 0)
            return Result<InventoryStockAdjustmentDto>.Failure("This adjustment would take quantity on hand below zero.");

        variant.QuantityOnHand = newQuantity;
        variant.UpdatedAt = DateTimeOffset.UtcNow;

        var adjustment = new InventoryStockAdjustment
        {
            SchoolId = schoolId,
            VariantId = variantId,
            QuantityDelta = request.QuantityDelta,
            Reason = request.Reason,
            Notes = string.IsNullOrWhiteSpace(request.Notes) ? null : request.Notes.Trim(),
            PerformedByUserId = performedByUserId,
            OccurredAt = DateTimeOffset.UtcNow
        };

        _db.InventoryStockAdjustments.Add(adjustment);
        // One SaveChangesAsync writes both the variant's new quantity and the new adjustment row.
        await _db.SaveChangesAsync(cancellationToken);

        // The performer's name is looked up only when a user id was given, and stays null if no
        // matching user is found.
        string? performedByName = performedByUserId is { } userId
            ? await _db.SchoolUsers.AsNoTracking().Where(u => u.Id == userId).Select(u => u.Name).FirstOrDefaultAsync(cancellationToken)
            : null;

        return Result<InventoryStockAdjustmentDto>.Success(new InventoryStockAdjustmentDto
        {
            Id = adjustment.Id,
            VariantId = variantId,
            QuantityDelta = adjustment.QuantityDelta,
            Reason = adjustment.Reason,
            Notes = adjustment.Notes,
            PerformedByName = performedByName,
            OccurredAt = adjustment.OccurredAt,
            ResultingQuantityOnHand = newQuantity
        });
    }

    public async Task<PagedResult<InventoryStockAdjustmentDto>> GetStockAdjustmentsAsync(Guid schoolId, Guid itemId, Guid variantId, InventoryStockAdjustmentQuery query, CancellationToken cancellationToken = default)
    {
        var page = Math.Max(1, query.Page);
        var pageSize = Math.Clamp(query.PageSize, 1, 100);

        // Filters by school, variant and the variant's item, so a variant id paired with the wrong
        // item returns an empty page.
        var adjustments = _db.InventoryStockAdjustments.AsNoTracking()
            .Where(a => a.SchoolId == schoolId && a.VariantId == variantId && a.Variant.ItemId == itemId);

        var totalCount = await adjustments.CountAsync(cancellationToken);

        // The variant's current on-hand quantity is the anchor for working backwards to each row's
        // historical quantity; if no variant matches, FirstOrDefaultAsync gives 0.
        var currentQuantity = await _db.InventoryItemVariants.AsNoTracking()
            .Where(v => v.Id == variantId)
            .Select(v => v.QuantityOnHand)
            .FirstOrDefaultAsync(cancellationToken);

        // Newest adjustments come first, and paging uses the same clamped values as GetAllAsync.
        var due = adjustments
            .OrderByDescending(a => a.OccurredAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize);

        var rows = await due
            .Select(a => new
            {
                a.Id,
                a.VariantId,
                a.QuantityDelta,
                a.Reason,
                a.Notes,
                a.PerformedByUserId,
                a.OccurredAt,
                // How much quantity on hand changed after this record was logged (recorded
                // deltas only).
                QuantityAfterDeltasSince = _db.InventoryStockAdjustments
                    .Where(x => x.VariantId == variantId && x.OccurredAt > a.OccurredAt)
                    .Sum(x => (int?)x.QuantityDelta) ?? 0
            })
            .ToListAsync(cancellationToken);

        // User names for the whole page are fetched in one query, which is skipped when no row has
        // a performer.
        var userIds = rows.Where(r => r.PerformedByUserId.HasValue).Select(r => r.PerformedByUserId!.Value).Distinct().ToList();
        var userNames = userIds.Count == 0
            ? new Dictionary<Guid, string>()
            : await _db.SchoolUsers.AsNoTracking().Where(u => userIds.Contains(u.Id)).ToDictionaryAsync(u => u.Id, u => u.Name, cancellationToken);

        return new PagedResult<InventoryStockAdjustmentDto>
        {
            Items = rows.Select(row => new InventoryStockAdjustmentDto
            {
                Id = row.Id,
                VariantId = row.VariantId,
                QuantityDelta = row.QuantityDelta,
                Reason = row.Reason,
                Notes = row.Notes,
                PerformedByName = row.PerformedByUserId is { } uid ? userNames.GetValueOrDefault(uid) : null,
                OccurredAt = row.OccurredAt,
                ResultingQuantityOnHand = currentQuantity - row.QuantityAfterDeltasSince
            }).ToList(),
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }

    /// <summary>Loads an item fresh (after save) and shapes it up with its variants.</summary>
    private async Task<InventoryItemDto?> MapAsync(Guid itemId, Guid schoolId, CancellationToken cancellationToken)
    {
        // AsNoTracking keeps this read separate from any tracked entity the caller just saved, and
        // Include brings the category so its name needs no extra query.
        var item = await _db.InventoryItems.AsNoTracking()
            .Include(i => i.Category)
            .FirstOrDefaultAsync(i => i.Id == itemId && i.SchoolId == schoolId, cancellationToken);

        if (item is null) return null;

        // Variants are queried separately and sorted by Label, so the DTO's variant order is the
        // same on every call.
        var variants = await _db.InventoryItemVariants.AsNoTracking()
            .Where(v => v.ItemId == itemId)
            .OrderBy(v => v.Label)
            .ToListAsync(cancellationToken);

        return new InventoryItemDto
        {
            Id = item.Id,
            CategoryId = item.CategoryId,
            CategoryName = item.Category?.Name ?? string.Empty,
            Name = item.Name,
            Description = item.Description,
            UnitOfMeasure = item.UnitOfMeasure,
            IsActive = item.IsActive,
            Variants = variants.Select(MapVariant).ToList(),
            CreatedAt = item.CreatedAt
        };
    }

    /// <summary>
    /// Shapes a variant without touching the database; callers pass either a tracked entity they
    /// just saved or an untracked one loaded in MapAsync.
    /// </summary>
    private static InventoryItemVariantDto MapVariant(InventoryItemVariant v) => new()
    {
        Id = v.Id,
        ItemId = v.ItemId,
        Label = v.Label,
        Sku = v.Sku,
        Size = v.Size,
        Color = v.Color,
        QuantityOnHand = v.QuantityOnHand,
        ReorderThreshold = v.ReorderThreshold,
        UnitCostMajor = Money.ToMajor(v.UnitCostMinor),
        IsLowStock = v.ReorderThreshold is { } threshold && v.QuantityOnHand <= threshold,
        SalePriceMajor = Money.ToMajor(v.SalePriceMinor),
        IsListedForSale = v.IsListedForSale,
        IsActive = v.IsActive
    };
}

/*
 * Lists, fulfils and cancels one school's inventory orders through the injected database context.
 * GetOrdersAsync returns one filtered page, newest first, projected into InventoryOrderDto.
 * FulfillAsync moves a Paid order to Fulfilled and adds a dispersal record for the student.
 * CancelAsync moves a Paid order to Cancelled and puts its quantity back into the variant's stock
 * with an adjustment row. Every order lookup matches both the order id and schoolId, so an order
 * from another school reads as not found.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Inventory;

/// <summary>
/// Query object for listing inventory orders.
/// </summary>
public record InventoryOrderQuery
{
    /// <summary>
    /// Values below 1 are raised to 1 by GetOrdersAsync.
    /// </summary>
    public int Page { get; init; } = 1;
    /// <summary>
    /// GetOrdersAsync clamps this into the range 1 to 100.
    /// </summary>
    public int PageSize { get; init; } = 20;

    /// <summary>Filter by order status. Null returns all statuses.</summary>
    public InventoryOrderStatus? Status { get; init; }
}

/// <summary>
/// Represents a single inventory order record.
/// </summary>
public record InventoryOrderDto
{
    public Guid Id { get; init; }
    public Guid StudentId { get; init; }
    public string StudentName { get; init; } = string.Empty;
    public Guid ParentId { get; init; }
    public string ParentName { get; init; } = string.Empty;
    public Guid VariantId { get; init; }
    public string ItemName { get; init; } = string.Empty;
    public string VariantLabel { get; init; } = string.Empty;
    public int Quantity { get; init; }
    public decimal UnitPriceMajorAtPurchase { get; init; }
    /// <summary>Total amount in major units.</summary>
    public decimal TotalMajor { get; init; }
    public InventoryOrderStatus Status { get; init; }
    /// <summary>
    /// Nullable yet defaults to empty, so an unset value reads as "" but a mapped null order
    /// reference stays null.
    /// </summary>
    public string? ReferenceNo { get; init; } = string.Empty;
    public string Provider { get; init; } = string.Empty;
    public DateTimeOffset? PaidAt { get; init; }
    public DateTimeOffset? FulfilledAt { get; init; }
    public string? FulfilledByName { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
}

public class InventoryOrderService : IInventoryOrderService
{
    private readonly IApplicationDbContext _db;

    public InventoryOrderService(IApplicationDbContext db)
    {
        _db = db;
    }

    public async Task<PagedResult<InventoryOrderDto>> GetOrdersAsync(
        Guid schoolId,
        InventoryOrderQuery query,
        CancellationToken cancellationToken = default)
    {
        // Example: Page 0 becomes 1, and PageSize 500 becomes 100; page 3 of size 20 then skips 40
        // rows.
        var page = Math.Max(1, query.Page);
        var pageSize = Math.Clamp(query.PageSize, 1, 100);

        var orders = _db.InventoryOrders
            .AsNoTracking()
            .Where(o => o.SchoolId == schoolId);

        // The pattern binds the status only when it has a value, so a null filter keeps every
        // status.
        if (query.Status is { } status)
            orders = orders.Where(o => o.Status == status);

        // Counted before Skip and Take, so TotalCount covers all matching orders, not just this
        // page.
        var totalCount = await orders.CountAsync(cancellationToken);

        // The projection runs in the query, so the related student, parent, variant and user rows
        // are read without Include.
        var items = await orders
            .OrderByDescending(o => o.CreatedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(o => new InventoryOrderDto
            {
                Id = o.Id,
                StudentId = o.StudentId,
                StudentName = o.Student.FirstName + " " + o.Student.LastName,
                ParentId = o.ParentId,
                ParentName = o.Parent.Name,
                VariantId = o.VariantId,
                ItemName = o.Variant.Item.Name,
                VariantLabel = o.Variant.Label,
                Quantity = o.Quantity,
                UnitPriceMajorAtPurchase = Money.ToMajor(o.UnitPriceMinorAtPurchase),
                TotalMajor = Money.ToMajor(o.TotalMinor),
                Status = o.Status,
                ReferenceNo = o.ReferenceNo,
                Provider = o.Provider.ToString(),
                PaidAt = o.PaidAt,
                FulfilledAt = o.FulfilledAt,
                FulfilledByName = o.FulfilledByUser != null ? o.FulfilledByUser.Name : null,
                CreatedAt = o.CreatedAt,
            })
            .ToListAsync(cancellationToken);

        // Page and PageSize echo the clamped values actually used, not the raw query.
        return new PagedResult<InventoryOrderDto>
        {
            Items = items,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount,
        };
    }

    public async Task<Result<InventoryOrderDto>> FulfillAsync(
        Guid schoolId,
        Guid orderId,
        Guid? fulfilledByUserId,
        CancellationToken cancellationToken = default)
    {
        // The variant and its item are loaded so the issue record can snapshot the cost and the
        // returned DTO can carry the item name and label; the student and parent give its names.
        var order = await _db.InventoryOrders
            .Include(o => o.Variant)
                .ThenInclude(v => v.Item)
            .Include(o => o.Student)
            .Include(o => o.Parent)
            .FirstOrDefaultAsync(
                o => o.Id == orderId && o.SchoolId == schoolId,
                cancellationToken);

        // This also covers an order id that exists under a different school.
        if (order is null)
            return Result<InventoryOrderDto>.Failure("Order not found.");

        // Checked before the Paid test so an already fulfilled order gets its own message instead
        // of the generic one.
        if (order.Status == InventoryOrderStatus.Fulfilled)
            return Result<InventoryOrderDto>.Failure("This order has already been fulfilled.");

        if (order.Status != InventoryOrderStatus.Paid)
            return Result<InventoryOrderDto>.Failure(
                "Only a paid order can be fulfilled.");

        // Create the dispersal record.
        var record = new InventoryDispersalRecord
        {
            SchoolId = schoolId,
            VariantId = order.VariantId,
            Quantity = order.Quantity,
            RecipientType = InventoryDispersalRecipientType.Student,
            RecipientStudentId = order.StudentId,
            IssuedByUserId = fulfilledByUserId,
            IssuedAt = DateTimeOffset.UtcNow,
            Reference = $"Inventory order {order.ReferenceNo}",
            // Snapshot the variant's current cost (may be null).
            UnitCostAtIssueMinor = order.Variant?.UnitCostMinor,
        };
        // Added to the context only; nothing is written until SaveChangesAsync below.
        _db.InventoryDispersalRecords.Add(record);

        // Mark the order as fulfilled.
        order.Status = InventoryOrderStatus.Fulfilled;
        // Only the status, timestamp, user and dispersal link change here; stock on hand is left
        // as it is.
        order.FulfilledAt = DateTimeOffset.UtcNow;
        order.FulfilledByUserId = fulfilledByUserId;
        order.DispersalRecordId = record.Id;

        // The new dispersal record and the order changes are saved in this one call.
        await _db.SaveChangesAsync(cancellationToken);

        string? fulfilledByName = null;
        // With no user id the name stays null, as does IssuedByUserId on the record; an id that
        // matches no user also gives a null name.
        if (fulfilledByUserId.HasValue)
        {
            fulfilledByName = await _db.SchoolUsers
                .AsNoTracking()
                .Where(u => u.Id == fulfilledByUserId.Value)
                .Select(u => u.Name)
                .FirstOrDefaultAsync(cancellationToken);
        }

        // Built from the tracked order already in memory, so it shows the new Fulfilled status and
        // timestamp without a second load.
        return Result<InventoryOrderDto>.Success(new InventoryOrderDto
        {
            Id = order.Id,
            StudentId = order.StudentId,
            StudentName = order.Student.FirstName + " " + order.Student.LastName,
            ParentId = order.ParentId,
            ParentName = order.Parent.Name,
            VariantId = order.VariantId,
            ItemName = order.Variant?.Item?.Name ?? string.Empty,
            VariantLabel = order.Variant?.Label ?? string.Empty,
            Quantity = order.Quantity,
            UnitPriceMajorAtPurchase = Money.ToMajor(order.UnitPriceMinorAtPurchase),
            TotalMajor = Money.ToMajor(order.TotalMinor),
            Status = order.Status,
            ReferenceNo = order.ReferenceNo,
            Provider = order.Provider.ToString(),
            PaidAt = order.PaidAt,
            FulfilledAt = order.FulfilledAt,
            FulfilledByName = fulfilledByName,
            CreatedAt = order.CreatedAt,
        });
    }

    /// <summary>
    /// Moves a Paid order to Cancelled and returns its quantity to stock; any other status is
    /// rejected unchanged.
    /// </summary>
    public async Task<Result> CancelAsync(
        Guid schoolId,
        Guid orderId,
        CancellationToken cancellationToken = default)
    {
        // The variant is loaded so its QuantityOnHand can be raised in place.
        var order = await _db.InventoryOrders
            .Include(o => o.Variant)
            .FirstOrDefaultAsync(
                o => o.Id == orderId && o.SchoolId == schoolId,
                cancellationToken);

        if (order is null)
            return Result.Failure("Order not found.");

        // Only paid, unfulfilled orders may be cancelled here.
        if (order.Status != InventoryOrderStatus.Paid)
            return Result.Failure(
                "Only a paid, unfulfilled order can be cancelled this way.");

        // Restore the reserved stock back to what it was before the order was placed.
        if (order.Variant is not null)
        {
            // Example: an order of 3 raises QuantityOnHand by 3, and the adjustment row records a
            // delta of +3.
            order.Variant.QuantityOnHand += order.Quantity;

            // The adjustment row logs the same positive delta under the Cancelled reason, so the
            // stock change can be traced.
            _db.InventoryStockAdjustments.Add(new InventoryStockAdjustment
            {
                SchoolId = schoolId,
                VariantId = order.VariantId,
                QuantityDelta = order.Quantity,
                Reason = InventoryAdjustmentReason.Cancelled,
            });
        }

        // Set even when the variant is missing, in which case no stock is restored.
        order.Status = InventoryOrderStatus.Cancelled;

        // Saves the stock increase, the adjustment and the status change together; because only
        // Paid orders reach here, a second cancel is rejected and cannot add the stock twice.
        await _db.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }
}

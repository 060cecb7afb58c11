/*
 * Releases stock still held by inventory orders that are awaiting payment past their expiry time.
 * Each order's quantity goes back to its variant, a ReservationExpired adjustment records it, and
 * the order is cancelled. Orders are saved one at a time, and DiscardPendingChanges rolls back a
 * failed order's tracked changes before the next one is tried. Once the query succeeds, a
 * successful health record is written even if some orders failed.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RennoRex.Jobs;

public class InventoryOrderExpiryJob
{
    private readonly IApplicationDbContext _db;
    private readonly ILogger<InventoryOrderExpiryJob> _logger;

    public InventoryOrderExpiryJob(IApplicationDbContext db, ILogger<InventoryOrderExpiryJob> logger)
    {
        _db = db;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow;
        // Include loads the tracked variant so its stock can be changed in place. Orders sharing a
        // variant resolve to the same tracked instance, so their quantities add up on it.
        var expired = await _db.InventoryOrders
            .Include(o => o.Variant)
            .Where(o => o.Status == InventoryOrderStatus.PendingPayment && o.ExpiresAt < now)
            .ToListAsync(cancellationToken);

        if (expired.Count == 0)
        {
            await WorkerHealthRecorder.RecordAsync(_db, "InventoryOrderExpiryJob", true, null, cancellationToken);
            return;
        }

        var released = 0;
        foreach (var order in expired)
        {
            try
            {
                // An order without a loaded variant stays PendingPayment and is picked up again on
                // the next run. For an order of 3 against a variant holding 10, the variant goes
                // to 13 and the adjustment records +3.
                if (order.Variant is null) continue;

                // The stock increase, the ReservationExpired adjustment and the cancellation are saved
                // together per order. One failing order then does not undo the orders already
                // released.
                order.Variant.QuantityOnHand += order.Quantity;
                _db.InventoryStockAdjustments.Add(new InventoryStockAdjustment
                {
                    SchoolId = order.SchoolId,
                    VariantId = order.VariantId,
                    QuantityDelta = order.Quantity,
                    Reason = InventoryAdjustmentReason.ReservationExpired
                });
                order.Status = InventoryOrderStatus.Cancelled;
                await _db.SaveChangesAsync(cancellationToken);
                released++;
            }
            catch (Exception ex)
            {
                // After a failed save, that order's pending changes are discarded so the next
                // order's save does not try them again.
                _logger.LogError(ex, "InventoryOrderExpiryJob failed releasing order {OrderId}", order.Id);
                DiscardPendingChanges();
            }
        }

        if (released > 0)
            _logger.LogInformation("InventoryOrderExpiryJob released {Count} expired inventory reservation(s).", released);
        await WorkerHealthRecorder.RecordAsync(_db, "InventoryOrderExpiryJob", true, null, cancellationToken);
    }

    private void DiscardPendingChanges()
    {
        // ToList takes a snapshot so entries can be detached during the loop. Orders saved earlier
        // are already Unchanged and are left alone.
        foreach (var entry in _db.ChangeTracker.Entries().ToList())
        {
            if (entry.State == EntityState.Added)
            {
                entry.State = EntityState.Detached;
            }
            else if (entry.State is EntityState.Modified or EntityState.Deleted)
            {
                entry.CurrentValues.SetValues(entry.OriginalValues);
                entry.State = EntityState.Unchanged;
            }
        }
    }
}

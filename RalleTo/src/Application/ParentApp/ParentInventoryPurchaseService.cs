/*
 * Serves the parent-facing inventory store for one student's school: it lists variants that can be
 * bought, pages through past orders, and starts a purchase. Every public method first resolves the
 * school through ParentAccessGuard and stops if the parent cannot reach the student. A purchase
 * reserves stock and saves a PendingPayment order before opening a Paystack checkout. The order's
 * reference ties it to later status checks. A status check asks Paystack or Hubtel about that
 * reference, lets the finalizer update the order, and then re-reads it to report Paid or Pending.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;
using RalleTo.Application.Payments;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Payments;
using System.Security.Cryptography;
using System.Text.Json;

namespace RalleTo.Application.ParentApp;

public class ParentInventoryPurchaseService : IParentInventoryPurchaseService
{
    /// <summary>
    /// Length of a stock reservation; it is added to the current UTC time to set the order's
    /// ExpiresAt.
    /// </summary>
    private static readonly TimeSpan ReservationWindow = TimeSpan.FromMinutes(15);

    private readonly IApplicationDbContext _db;
    private readonly IPaymentService _paystack;
    private readonly IHubtelStatusChecker _hubtelStatusChecker;
    private readonly ITransactionFinalizer _finalizer;
    private readonly IConfiguration _config;
    private readonly IAppInformationService _appInfo;

    public ParentInventoryPurchaseService(
        IApplicationDbContext db,
        IPaymentService paystack,
        IHubtelStatusChecker hubtelStatusChecker,
        ITransactionFinalizer finalizer,
        IConfiguration config,
        IAppInformationService appInfo)
    {
        _db = db;
        _paystack = paystack;
        _hubtelStatusChecker = hubtelStatusChecker;
        _finalizer = finalizer;
        _config = config;
        _appInfo = appInfo;
    }

    public async Task<Result<IReadOnlyList<InventoryStoreVariantDto>>> GetStoreAsync(
        Guid parentId,
        Guid studentId,
        CancellationToken cancellationToken = default)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, parentId, studentId, cancellationToken);
        if (schoolId is null)
            return Result<IReadOnlyList<InventoryStoreVariantDto>>.Failure("Student not found.");

        // Only variants with a sale price and at least one unit in stock are shown, so the
        // null-forgiving SalePriceMinor access in the projection cannot see null. Results are
        // sorted by item name, then variant label.
        var items = await _db.InventoryItemVariants
            .Include(v => v.Item)
            .Where(v => v.Item.SchoolId == schoolId
                     && v.IsActive
                     && v.Item.IsActive
                     && v.IsListedForSale
                     && v.SalePriceMinor != null
                     && v.QuantityOnHand > 0)
            .OrderBy(v => v.Item.Name)
            .ThenBy(v => v.Label)
            .Select(v => new InventoryStoreVariantDto
            {
                ItemId = v.ItemId,
                ItemName = v.Item.Name,
                ItemDescription = v.Item.Description,
                VariantId = v.Id,
                VariantLabel = v.Label,
                Size = v.Size,
                Color = v.Color,
                SalePriceMajor = Money.ToMajor(v.SalePriceMinor!.Value),
                QuantityOnHand = v.QuantityOnHand
            })
            .ToListAsync(cancellationToken);

        return Result<IReadOnlyList<InventoryStoreVariantDto>>.Success(items);
    }

    public async Task<Result<PagedResult<ParentInventoryOrderDto>>> GetOrderHistoryAsync(
        Guid parentId,
        Guid studentId,
        int page,
        int pageSize,
        CancellationToken cancellationToken = default)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, parentId, studentId, cancellationToken);
        if (schoolId is null)
            return Result<PagedResult<ParentInventoryOrderDto>>.Failure("Student not found.");

        // Orders are scoped to school, parent and student together, newest first. The query is
        // reused below for both the count and the page.
        var query = _db.InventoryOrders
            .Include(o => o.Variant)
                .ThenInclude(v => v.Item)
            .Where(o => o.SchoolId == schoolId && o.ParentId == parentId && o.StudentId == studentId)
            .OrderByDescending(o => o.CreatedAt);

        // Counted before Skip/Take, so TotalCount covers every matching order, not just this page.
        var totalCount = await query.CountAsync(cancellationToken);

        // Page numbers start at 1. Page 1 with pageSize 20 skips 0 rows; page 3 skips (3-1)*20 =
        // 40 and takes the next 20.
        var items = await query
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(o => new ParentInventoryOrderDto
            {
                Id = o.Id,
                ItemName = o.Variant.Item.Name,
                VariantLabel = o.Variant.Label,
                Quantity = o.Quantity,
                UnitPriceMajorAtPurchase = Money.ToMajor(o.UnitPriceMinorAtPurchase),
                TotalMajor = Money.ToMajor(o.TotalMinor),
                Status = o.Status,
                ReferenceNo = o.ReferenceNo,
                PaidAt = o.PaidAt,
                FulfilledAt = o.FulfilledAt,
                CreatedAt = o.CreatedAt
            })
            .ToListAsync(cancellationToken);

        return Result<PagedResult<ParentInventoryOrderDto>>.Success(new PagedResult<ParentInventoryOrderDto>
        {
            Items = items,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        });
    }

    public async Task<Result<InitiatePaymentDto>> InitiatePurchaseAsync(
        Guid parentId,
        Guid studentId,
        InitiateInventoryPurchaseRequest request,
        CancellationToken cancellationToken = default)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, parentId, studentId, cancellationToken);
        if (schoolId is null)
            return Result<InitiatePaymentDto>.Failure("Student not found.");

        // The quantity is checked here too, so a request that never passed through the validator
        // still cannot reserve zero or negative stock.
        if (request.Quantity < 1)
            return Result<InitiatePaymentDto>.Failure("Quantity must be at least 1.");

        // Online purchase requires the school to exist and have CollectFees turned on; otherwise
        // no order is created.
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null || !school.CollectFees)
            return Result<InitiatePaymentDto>.Failure(
                "This school is not accepting online payments yet.");

        // The variant must belong to the authorized school, so an id from another school reads as
        // unavailable rather than being sold.
        var variant = await _db.InventoryItemVariants
            .Include(v => v.Item)
            .FirstOrDefaultAsync(v =>
                v.Id == request.VariantId && v.Item.SchoolId == schoolId, cancellationToken);

        if (variant is null || variant.Item is null || !variant.Item.IsActive || !variant.IsActive
            || !variant.IsListedForSale || variant.SalePriceMinor is null)
            return Result<InitiatePaymentDto>.Failure("This item is not available for purchase.");

        // The stock check uses the quantity loaded here. The actual reservation is the decrement
        // below, committed by SaveChangesAsync.
        if (request.Quantity > variant.QuantityOnHand)
            return Result<InitiatePaymentDto>.Failure(
                "Not enough stock remaining for this item.");

        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.Id == parentId, cancellationToken);
        if (parent is null)
            return Result<InitiatePaymentDto>.Failure("Parent not found.");

        // The reference is generated before anything is saved and becomes both the order's
        // ReferenceNo and the Paystack transaction reference.
        var reference = await GenerateUniqueReferenceAsync(cancellationToken);
        var unitPriceMinor = variant.SalePriceMinor.Value;
        // The long cast keeps the multiplication in 64-bit arithmetic. For example, 2500 minor
        // units times quantity 3 gives TotalMinor 7500.
        var totalMinor = unitPriceMinor * (long)request.Quantity;

        // Reserve stock now so a concurrent buyer can't "buy" the last item while
        // this parent is still mid-payment.
        variant.QuantityOnHand -= request.Quantity;
        // Each reservation is logged as a negative adjustment matching the decrement. For a
        // quantity of 2, QuantityDelta is -2 with reason Reserved.
        _db.InventoryStockAdjustments.Add(new InventoryStockAdjustment
        {
            SchoolId = schoolId.Value,
            VariantId = variant.Id,
            QuantityDelta = -request.Quantity,
            Reason = InventoryAdjustmentReason.Reserved
        });

        // The price is copied onto the order at purchase time, so later price changes do not alter
        // what this order charges. The provider is always set to Paystack on this path.
        var order = new InventoryOrder
        {
            SchoolId = schoolId.Value,
            StudentId = studentId,
            ParentId = parentId,
            VariantId = variant.Id,
            Quantity = request.Quantity,
            UnitPriceMinorAtPurchase = unitPriceMinor,
            TotalMinor = totalMinor,
            Status = InventoryOrderStatus.PendingPayment,
            ReferenceNo = reference,
            Provider = PaymentProvider.Paystack,
            ExpiresAt = DateTimeOffset.UtcNow.Add(ReservationWindow)
        };
        _db.InventoryOrders.Add(order);

        try
        {
            // One save writes the stock decrement, the adjustment and the order together. Any
            // DbUpdateException is reported to the parent as a sell-out.
            await _db.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateException)
        {
            // Surface a friendly message instead of a 500.
            _db.ChangeTracker.Clear();
            // Clearing the change tracker discards the pending decrement, adjustment and order, so
            // a later SaveChanges on this context does not try to write them again.
            return Result<InitiatePaymentDto>.Failure(
                "This item just sold out. Please check back later.");
        }

        // The order and its reservation are already saved at this point. If checkout setup fails
        // below, the order stays PendingPayment with its ExpiresAt.
        return await InitiatePaystackPaymentAsync(school, order, parent, cancellationToken);
    }

    public async Task<Result<PaymentStatusDto>> CheckHubtelPaymentStatusAsync(
        Guid parentId,
        Guid studentId,
        string reference,
        CancellationToken cancellationToken = default)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, parentId, studentId, cancellationToken);
        if (schoolId is null)
            return Result<PaymentStatusDto>.Failure("Student not found.");

        // The lookup also matches the student, so a parent cannot poll another student's reference
        // within the school.
        var order = await _db.InventoryOrders.FirstOrDefaultAsync(
            o => o.SchoolId == schoolId && o.ReferenceNo == reference && o.StudentId == studentId,
            cancellationToken);

        // An unknown reference is reported as Pending, not as a failure.
        if (order is null)
            return Result<PaymentStatusDto>.Success(new PaymentStatusDto { Status = "Pending" });

        // Once paid or fulfilled there is nothing left to do.
        if (order.Status is InventoryOrderStatus.Paid or InventoryOrderStatus.Fulfilled)
            return Result<PaymentStatusDto>.Success(new PaymentStatusDto { Status = "Paid" });

        // Any status other than PendingPayment, Paid or Fulfilled is reported as Pending, and no
        // provider is contacted.
        if (order.Status != InventoryOrderStatus.PendingPayment)
            return Result<PaymentStatusDto>.Success(new PaymentStatusDto { Status = "Pending" });

        // Orders marked Hubtel are checked and finalized by the Hubtel checker. All others are
        // verified with Paystack and handed to the finalizer only when verification succeeds,
        // using the same "inventory-purchase" type sent in the checkout metadata.
        if (order.Provider == PaymentProvider.Hubtel)
        {
            await _hubtelStatusChecker.CheckAndFinalizeAsync(schoolId.Value, reference, cancellationToken);
        }
        else
        {
            var verified = await _paystack.VerifyTransactionAsync(reference, cancellationToken);
            if (verified.Success)
                await _finalizer.FinalizeAsync(reference, "inventory-purchase", schoolId.Value,
                    cancellationToken: cancellationToken);
        }

        // AsNoTracking forces a fresh read from the database. A tracked query would return the
        // order entity already loaded above, with its old status, even if finalization changed the
        // row.
        var updated = await _db.InventoryOrders.AsNoTracking()
            .FirstOrDefaultAsync(o => o.SchoolId == schoolId && o.ReferenceNo == reference, cancellationToken);

        // updated is null if the row is gone; the pattern then yields false and the result is
        // Pending.
        var paid = updated?.Status is InventoryOrderStatus.Paid or InventoryOrderStatus.Fulfilled;

        return Result<PaymentStatusDto>.Success(new PaymentStatusDto { Status = paid ? "Paid" : "Pending" });
    }

    private async Task<Result<InitiatePaymentDto>> InitiatePaystackPaymentAsync(
        School school, InventoryOrder order, Parent parent, CancellationToken cancellationToken)
    {
        // Paystack needs an email address, so parents without one get an address built from their
        // phone number.
        var email = string.IsNullOrWhiteSpace(parent.Email)
            ? $"{parent.PhoneNumber}@parents.renvovex.com"
            : parent.Email;

        // The surcharge only changes the amount charged, never the order's TotalMinor. If the
        // order is 7500 and the surcharge came to 150, a school that passes fees to parents
        // charges 7650; otherwise it charges 7500.
        var surchargeMinor = _paystack.CalculateSurchargeMinor(order.TotalMinor);
        var totalMinor = school.PaystackPassFeesToParent
            ? order.TotalMinor + surchargeMinor
            : order.TotalMinor;

        // The metadata carries the payment type and ids, so a returned transaction can be matched
        // back to this school, order, student and parent.
        var metadata = new Dictionary<string, string>
        {
            ["paymentType"] = "inventory-purchase",
            ["schoolId"] = school.Id.ToString(),
            ["inventoryOrderId"] = order.Id.ToString(),
            ["studentId"] = order.StudentId.ToString(),
            ["parentId"] = order.ParentId.ToString()
        };

        var result = await _paystack.InitializeTransactionAsync(new PaymentInitializeRequest
        {
            Email = email,
            Reference = order.ReferenceNo,
            AmountMinor = totalMinor,
            CallbackUrl = await BuildParentReturnUrlAsync(school, order.ReferenceNo, cancellationToken),
            Metadata = metadata
        }, cancellationToken);

        // Success also requires a non-blank payment URL; without one the provider's message is
        // returned as the failure.
        if (!result.Success || string.IsNullOrWhiteSpace(result.PaymentUrl))
            return Result<InitiatePaymentDto>.Failure(result.Message);

        // The provider's reference is preferred, with the order's own reference used when none
        // comes back.
        return Result<InitiatePaymentDto>.Success(new InitiatePaymentDto
        {
            PaymentUrl = result.PaymentUrl,
            Reference = result.Reference ?? order.ReferenceNo
        });
    }

    private async Task<string> GenerateUniqueReferenceAsync(CancellationToken cancellationToken)
    {
        // The loop draws 12-character alphanumeric codes until one is not already used by an
        // inventory order. Only InventoryOrders are checked.
        while (true)
        {
            var reference = SecureCodeGenerator.GenerateAlphanumericCode(12);
            var exists = await _db.InventoryOrders.AnyAsync(o => o.ReferenceNo == reference, cancellationToken);
            if (!exists) return reference;
        }
    }

    /// <summary>
    /// Payment returns to the school's parent portal dashboard with the reference in the paymentRef
    /// query string, e.g. origin + "/parent/dashboard?paymentRef=" + reference.
    /// </summary>
    private async Task<string> BuildParentReturnUrlAsync(
        School school,
        string reference,
        CancellationToken cancellationToken = default)
        => await SchoolUrlBuilder.BuildParentPortalOriginAsync(school, _config, _appInfo, cancellationToken)
           + $"/parent/dashboard?paymentRef={reference}";
}

/*
 * Completes a confirmed online payment by dispatching on its payment type string to a handler. The
 * handler marks the matching local record paid, credits the school's wallet where that type earns
 * one, and raises a platform notification. Each handler first looks for its own sign that the
 * payment was already applied (an existing fee payment row, a PaidAt stamp, or a Success or Paid
 * status) and, if found, returns success without changes, so the same reference can be finalized
 * more than once. Wallet credits go through CreditWalletAsync, which keys each entry on type and
 * reference so a second credit is skipped. Store orders also push messages to the student's
 * parents and to staff devices.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Application.FeePayments;
using RalleTo.Application.Identity;
using RalleTo.Application.PlatformNotifications;
using RalleTo.Application.PushNotifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Payments;
using EvvoRix.Push;

namespace RalleTo.Application.Payments;

public class TransactionFinalizer : ITransactionFinalizer
{
    private readonly IApplicationDbContext _db;
    private readonly IFeePaymentService _feePayments;
    private readonly IPlatformNotifier _platformNotifier;
    private readonly IPushDeviceService _pushDevices;
    private readonly IPushSender _pushSender;
    /// <summary>
    /// Used only for its surcharge calculation on minor amounts, both for the admission-fee net
    /// figure and inside wallet credits.
    /// </summary>
    private readonly IPaymentService _paystack;
    private readonly ILogger<TransactionFinalizer> _logger;
    /// <summary>
    /// Bumped for the school after a subscription extension has been saved.
    /// </summary>
    private readonly IAuthEpochService _epochs;

    public TransactionFinalizer(
        IApplicationDbContext db,
        IFeePaymentService feePayments,
        IPlatformNotifier platformNotifier,
        IPushDeviceService pushDevices,
        IPushSender pushSender,
        IPaymentService paystack,
        ILogger<TransactionFinalizer> logger,
        IAuthEpochService epochs)
    {
        _db = db;
        _feePayments = feePayments;
        _platformNotifier = platformNotifier;
        _pushDevices = pushDevices;
        _pushSender = pushSender;
        _paystack = paystack;
        _logger = logger;
        _epochs = epochs;
    }

    /// <summary>
    /// Routes on the exact, case-sensitive paymentType, and only the fee handler receives
    /// webhookData. An unrecognised type returns success with no work done, so the caller sees it
    /// as handled rather than failed.
    /// </summary>
    public async Task<Result<bool>> FinalizeAsync(string reference, string paymentType, Guid schoolId, System.Text.Json.JsonElement? webhookData = null, CancellationToken cancellationToken = default)
    {
        switch (paymentType)
        {
            case "fee":
                return await FinalizeFeeAsync(reference, schoolId, webhookData, cancellationToken);
            case "subscription":
                return await FinalizeSubscriptionAsync(reference, schoolId, cancellationToken);
            case "sms-topup":
                return await FinalizeSmsTopupAsync(reference, schoolId, cancellationToken);
            case "admission-fee":
                return await FinalizeAdmissionFeeAsync(reference, schoolId, cancellationToken);
            case "inventory-purchase":
                return await FinalizeInventoryPurchaseAsync(reference, schoolId, cancellationToken);
            default:
                return Result<bool>.Success(true);
        }
    }

    private async Task<Result<bool>> FinalizeFeeAsync(string reference, Guid schoolId, System.Text.Json.JsonElement? webhookData, CancellationToken ct)
    {
        // A fee payment already stored under this reference for this school means the payment was
        // applied before, so the call ends as a success without recording, crediting or notifying
        // again.
        var recorded = await _db.FeePayments.AnyAsync(p => p.SchoolId == schoolId && p.ReferenceNo == reference, ct);
        if (recorded)
        {
            return Result<bool>.Success(true);
        }

        // Only an unconsumed pending row counts; once ConsumedAt is set below, that row is not
        // picked up again.
        var pending = await _db.PendingFeePayments
            .FirstOrDefaultAsync(p => p.SchoolId == schoolId && p.ReferenceNo == reference && p.ConsumedAt == null, ct);

        Guid studentBillId;
        long amountMinor;
        // The pending row supplies the bill and amount; webhook metadata is the fallback when no
        // such row exists.
        if (pending is not null)
        {
            studentBillId = pending.StudentBillId;
            amountMinor = pending.AmountMinor;
        }
        else
        {
            // With neither a pending row nor a webhook payload there is nothing to record, yet
            // this still reports success rather than failure.
            if (webhookData is null)
            {
                return Result<bool>.Success(true);
            }

            var data = webhookData.Value;
            // The payload must carry both a metadata object and a reference property; the
            // reference value itself is never read, and the method's own reference argument is
            // used instead.
            if (!data.TryGetProperty("metadata", out var metadata) || !data.TryGetProperty("reference", out _))
            {
                return Result<bool>.Failure("Invalid webhook data for fee payment.");
            }

            // studentBillId must parse as a Guid and billAmountMinor as a long, each read from a
            // JSON string value.
            if (!TryGetGuid(metadata, "studentBillId", out studentBillId) || !TryGetLong(metadata, "billAmountMinor", out amountMinor))
            {
                return Result<bool>.Failure("Missing bill metadata.");
            }

            _logger.LogWarning("FinalizeFeeAsync fell back to webhook metadata for reference {Reference} - no PendingFeePayment row found.", reference);
        }

        // Payments known only from the webhook have no stored provider, so they are attributed to
        // Paystack.
        var provider = pending?.Provider ?? PaymentProvider.Paystack;
        var providerName = provider.ToString();
        // channel comes only from the webhook payload; it is null when there is no payload or no
        // channel property, and the note and notification then leave it out.
        var channel = webhookData is { } webhook && webhook.TryGetProperty("channel", out var channelEl)
            ? channelEl.GetString()
            : null;

        // Example: provider Paystack and channel card give the note "Paid online via Paystack
        // (card)."
        var recordRequest = new RecordPaymentRequest
        {
            StudentBillId = studentBillId,
            AmountPaid = Money.ToMajor(amountMinor),
            ReferenceNo = reference,
            Method = PaymentMethod.Online,
            Note = string.IsNullOrWhiteSpace(channel)
                ? $"Paid online via {providerName}."
                : $"Paid online via {providerName} ({channel}).",
            Provider = pending?.Provider ?? PaymentProvider.Paystack
        };

        var result = await _feePayments.RecordAsync(schoolId, recordRequest, providerName, ct);
        if (!result.Succeeded)
        {
            // Recording errors are joined with "; " into one failure message, and nothing after
            // this runs: the pending row stays unconsumed and no wallet credit is made.
            return Result<bool>.Failure(string.Join("; ", result.Errors));
        }

        if (pending is not null)
        {
            // The pending row is marked consumed only after RecordAsync succeeded; if this save
            // does not happen, the next call still stops at the recorded-payment check above.
            pending.ConsumedAt = DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(ct);
        }

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, ct);
        // Without a school row no wallet credit is made, though the notification below still goes
        // out under the name "A school".
        if (school is not null)
        {
            // The credit uses the full bill amount from the pending row or metadata, with the key
            // fee:{reference} blocking a second credit.
            await CreditWalletAsync(schoolId, WalletEntryReason.FeePayment, result.Data!.Id, amountMinor, school.PaystackPassFeesToParent, $"fee:{reference}", $"Fee payment {reference}", ct);
        }
        var schoolName = school?.Name ?? "A school";
        await _platformNotifier.NotifyAsync("fee.paid", $"{schoolName} received a fee payment", $"GHS {Money.ToMajor(amountMinor):0.00} paid online{(string.IsNullOrWhiteSpace(channel) ? "" : $" via {channel}")}.", schoolId, cancellationToken: ct);

        return Result<bool>.Success(true);
    }

    private async Task<Result<bool>> FinalizeSubscriptionAsync(string reference, Guid schoolId, CancellationToken ct)
    {
        // Unlike the fee path, a subscription must already have a payment row for this reference,
        // and its PaidAt stamp marks it as applied.
        var payment = await _db.SubscriptionPayments.FirstOrDefaultAsync(p => p.ReferenceNo == reference && p.SchoolId == schoolId, ct);
        if (payment is null)
        {
            return Result<bool>.Failure("SubscriptionPayment not found.");
        }
        if (payment.PaidAt is not null)
        {
            return Result<bool>.Success(true);
        }

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, ct);
        if (school is null)
        {
            return Result<bool>.Failure("School not found.");
        }

        // Remaining time on a subscription that has not yet ended is kept. One ending 10 days from
        // now moves to one calendar month after that date, while an ended or unset one runs one
        // month from now.
        var baseline = (school.SubscriptionEndsAt is { } currentEnd && currentEnd > DateTimeOffset.UtcNow)
            ? currentEnd
            : DateTimeOffset.UtcNow;
        var newEndsAt = baseline.AddMonths(1);

        school.SubscriptionStatus = SubscriptionStatus.Active;
        school.SubscriptionEndsAt = newEndsAt;
        // PaidAt and ExtendedTo are written in the same SaveChangesAsync call as the school's new
        // status and end date.
        payment.PaidAt = DateTimeOffset.UtcNow;
        payment.ExtendedTo = newEndsAt;

        await _db.SaveChangesAsync(ct);
        // The epoch bump runs only once the save has succeeded, and it is not given the
        // cancellation token.
        await _epochs.BumpSchoolAsync(school.Id);

        await _platformNotifier.NotifyAsync("school.payment", $"{school.Name} paid a subscription invoice", $"Subscription extended to {newEndsAt:dd MMM yyyy}.", school.Id, cancellationToken: ct);

        return Result<bool>.Success(true);
    }

    private async Task<Result<bool>> FinalizeSmsTopupAsync(string reference, Guid schoolId, CancellationToken ct)
    {
        var purchase = await _db.SmsTopupPurchases.FirstOrDefaultAsync(p => p.ReferenceNo == reference && p.SchoolId == schoolId, ct);
        if (purchase is null)
        {
            return Result<bool>.Failure("SmsTopupPurchase not found.");
        }
        if (purchase.PaidAt is not null)
        {
            return Result<bool>.Success(true);
        }

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, ct);
        if (school is null)
        {
            return Result<bool>.Failure("School not found.");
        }

        // Quantity is added onto the existing balance, and PaidAt, set in the same save, is what
        // stops a repeat call from adding it again. Example: a balance of 120 and a purchase of
        // 500 give 620, which the notification reports.
        school.SchoolSMSBalance += purchase.Quantity;
        purchase.PaidAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(ct);

        await _platformNotifier.NotifyAsync("sms.topup", $"{school.Name} bought {purchase.Quantity} SMS credits", $"New balance: {school.SchoolSMSBalance} credits.", school.Id, cancellationToken: ct);

        return Result<bool>.Success(true);
    }

    private async Task<Result<bool>> FinalizeAdmissionFeeAsync(string reference, Guid schoolId, CancellationToken ct)
    {
        // Status Success, not PaidAt, is this path's sign that the payment was already applied.
        var payment = await _db.AdmissionFormPayments.FirstOrDefaultAsync(p => p.ReferenceNo == reference && p.SchoolId == schoolId, ct);
        if (payment is null)
        {
            return Result<bool>.Failure("AdmissionFormPayment not found.");
        }
        if (payment.Status == AdmissionPaymentStatus.Success)
        {
            return Result<bool>.Success(true);
        }

        payment.Status = AdmissionPaymentStatus.Success;
        payment.PaidAt = DateTimeOffset.UtcNow;
        // The payment is saved as successful before the school is looked up, so a missing school
        // still leaves it paid, only without a wallet credit.
        await _db.SaveChangesAsync(ct);

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, ct);
        if (school is not null)
        {
            // The wallet is credited from the payment's own AmountPaid, which the notification
            // below also reports, less the surcharge when the parent paid it on top of the fee.
            var feePaid = school.AdmissionFormFeePassToParent
                ? payment.AmountPaid - _paystack.CalculateSurchargeMinor(school.AdmissionFormFee)
                : payment.AmountPaid;
            // feePaid goes in with the school's pass-to-parent flag. When the flag is set,
            // CreditWalletAsync deducts nothing further; otherwise it deducts its own surcharge
            // computed on AmountPaid.
            await CreditWalletAsync(schoolId, WalletEntryReason.AdmissionPayment, payment.Id, feePaid, school.AdmissionFormFeePassToParent, $"admission-fee:{reference}", $"Admission form fee {reference}", ct);
        }
        var schoolName = school?.Name ?? "A school";
        await _platformNotifier.NotifyAsync("admission.fee.paid", $"{schoolName} received an admission form fee payment", $"GHS {Money.ToMajor(payment.AmountPaid):0.00} paid online.", schoolId, cancellationToken: ct);

        return Result<bool>.Success(true);
    }

    private async Task<Result<bool>> FinalizeInventoryPurchaseAsync(string reference, Guid schoolId, CancellationToken ct)
    {
        var order = await _db.InventoryOrders.FirstOrDefaultAsync(o => o.ReferenceNo == reference && o.SchoolId == schoolId, ct);
        if (order is null)
        {
            return Result<bool>.Failure("InventoryOrder not found.");
        }
        // Paid and Fulfilled both mean the payment was already applied, so neither is changed
        // here.
        if (order.Status is InventoryOrderStatus.Paid or InventoryOrderStatus.Fulfilled)
        {
            return Result<bool>.Success(true);
        }

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, ct);
        var schoolName = school?.Name ?? "A school";

        // The order may have left PendingPayment (e.g. its reservation expired) before the parent
        // finished paying. The payment is not rejected; it is flagged for manual reconciliation instead.
        if (order.Status != InventoryOrderStatus.PendingPayment)
        {
            _logger.LogWarning(
                "Inventory purchase {Reference} confirmed by payment provider after order {OrderId} had already left PendingPayment (status {Status}).",
                reference, order.Id, order.Status);
            await _platformNotifier.NotifyAsync(
                "inventory.order.late_payment",
                $"{schoolName}: a paid inventory order arrived after its reservation expired",
                $"Reference {reference} needs manual reconciliation (order status is {order.Status}).",
                schoolId, cancellationToken: ct);
            // Returning success here leaves the order in its current status, with no wallet credit
            // and no push messages.
            return Result<bool>.Success(true);
        }

        // Only an order still in PendingPayment reaches this point and moves to Paid.
        order.Status = InventoryOrderStatus.Paid;
        order.PaidAt = DateTimeOffset.UtcNow;

        await _db.SaveChangesAsync(ct);

        if (school is not null)
        {
            // The credit is the order's TotalMinor and uses the school's PaystackPassFeesToParent
            // flag, the same one the fee path uses.
            await CreditWalletAsync(schoolId, WalletEntryReason.StoreOrder, order.Id, order.TotalMinor, school.PaystackPassFeesToParent, $"inventory-purchase:{reference}", $"Store order {reference}", ct);
        }

        await _platformNotifier.NotifyAsync("inventory.order.paid", $"{schoolName} received an inventory purchase", $"GHS {Money.ToMajor(order.TotalMinor):0.00} paid online.", schoolId, cancellationToken: ct);

        // Push messages go out last, after the order and wallet changes have been saved.
        await SendInventoryOrderNotificationsAsync(order, schoolId, ct);

        return Result<bool>.Success(true);
    }

    private async Task SendInventoryOrderNotificationsAsync(InventoryOrder order, Guid schoolId, CancellationToken ct)
    {
        // Reloads the order by id as a projection, taking the student's first and last name joined
        // by a space and the item name reached through the variant.
        var details = await _db.InventoryOrders
            .Where(o => o.Id == order.Id)
            .Select(o => new
            {
                StudentName = o.Student.FirstName + " " + o.Student.LastName,
                ItemName = o.Variant.Item.Name
            })
            .FirstOrDefaultAsync(ct);

        // If the order row is not found, no push message is sent to anyone.
        if (details is null)
        {
            return;
        }

        // Parents and staff receive this same payload; every value is a string, with the amount
        // formatted to two decimals.
        var data = new Dictionary<string, string>
        {
            ["studentId"] = order.StudentId.ToString(),
            ["orderId"] = order.Id.ToString(),
            ["itemName"] = details.ItemName,
            ["studentName"] = details.StudentName,
            ["quantity"] = order.Quantity.ToString(),
            ["amount"] = Money.ToMajor(order.TotalMinor).ToString("0.00")
        };

        // Tokens the sender reports as invalid are deactivated so that later sends skip them.
        var parentTokens = await _pushDevices.GetActiveTokensForParentsOfStudentsAsync([order.StudentId], ct);
        if (parentTokens.Count > 0)
        {
            var invalidParentTokens = await _pushSender.SendAsync(parentTokens, "inventory_order_paid", data, ct);
            await _pushDevices.DeactivateTokensAsync(invalidParentTokens, ct);
        }

        // Staff devices are chosen by the inventory.view permission and get the message type
        // inventory_order_placed, while parents get inventory_order_paid.
        var staffTokens = await _pushDevices.GetActiveTokensForSchoolAsync(schoolId, "inventory.view", ct);
        if (staffTokens.Count > 0)
        {
            var invalidStaffTokens = await _pushSender.SendAsync(staffTokens, "inventory_order_placed", data, ct);
            await _pushDevices.DeactivateTokensAsync(invalidStaffTokens, ct);
        }
    }

    /// <summary>
    /// Credits the school's Renvovex wallet with what the parent's payment is worth to it, skipping entirely if
    /// this exact payment has already been recorded, so a repeated confirmation does not credit it twice.
    /// </summary>
    private async Task CreditWalletAsync(
        Guid schoolId,
        WalletEntryReason reason,
        Guid referenceId,
        long netBillAmountMinor,
        bool passFeesToParent,
        string idempotencyKey,
        string description,
        CancellationToken ct)
    {
        // The check is by key alone, not by school; callers build keys from the payment type and
        // reference, such as fee:{reference}.
        var alreadyRecorded = await _db.SchoolWalletEntries.AnyAsync(e => e.IdempotencyKey == idempotencyKey, ct);
        if (alreadyRecorded)
        {
            return;
        }

        // When fees pass to the parent, the gateway cost was added on top of the bill, so the school
        // receives the full net amount; otherwise the Paystack fee is deducted.
        var creditMinor = passFeesToParent
            ? netBillAmountMinor
            : netBillAmountMinor - _paystack.CalculateSurchargeMinor(netBillAmountMinor);

        var wallet = await _db.SchoolWallets.FirstOrDefaultAsync(w => w.SchoolId == schoolId, ct);

        // A school's first credit creates its wallet row, which is added in the same save as the
        // entry.
        if (wallet is null)
        {
            wallet = new SchoolWallet { SchoolId = schoolId };
            _db.SchoolWallets.Add(wallet);
        }

        // Example: with fees not passed on, a 10000 bill and a surcharge of 195 give a credit of
        // 9805, which is added here and stored as the entry amount.
        wallet.BalanceMinor += creditMinor;
        wallet.LastEntryAt = DateTimeOffset.UtcNow;

        _db.SchoolWalletEntries.Add(new SchoolWalletEntry
        {
            SchoolId = schoolId,
            Direction = WalletEntryDirection.Credit,
            Reason = reason,
            AmountMinor = creditMinor,
            BalanceAfterMinor = wallet.BalanceMinor,
            ReferenceId = referenceId,
            IdempotencyKey = idempotencyKey,
            Description = description
        });

        // The balance change and the entry are written in one save, so the entry's
        // BalanceAfterMinor matches the stored balance.
        await _db.SaveChangesAsync(ct);
    }

    private static bool TryGetGuid(System.Text.Json.JsonElement metadata, string propertyName, out Guid value)
    {
        value = default;
        // GetString accepts a JSON string or null; a null value fails Guid parsing, so the method
        // returns false.
        return metadata.TryGetProperty(propertyName, out var el) && Guid.TryParse(el.GetString(), out value);
    }

    private static bool TryGetLong(System.Text.Json.JsonElement metadata, string propertyName, out long value)
    {
        value = default;
        // The amount must arrive as a JSON string such as "2500", which parses to 2500.
        return metadata.TryGetProperty(propertyName, out var el) && long.TryParse(el.GetString(), out value);
    }
}

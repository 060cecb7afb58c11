/*
 * Takes a parent's online fee payment for one student's bill and later reports whether it has
 * settled. InitiatePaymentAsync resolves the student's school through ParentAccessGuard and checks
 * the school, bill and amount. It then generates a reference, saves a pending payment under it and
 * asks the Paystack service for a checkout URL. CheckHubtelPaymentStatusAsync takes that same
 * reference and looks for a FeePayment row. If none exists but an unconsumed pending row for this
 * student does, it has the recorded provider confirm the payment first. The reference links the
 * pending row, the provider transaction, the return URL and the final FeePayment.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Payments;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using Microsoft.Extensions.Configuration;
using EvvoRix.Payments;

namespace RalleTo.Application.ParentApp;

public class ParentPaymentService : IParentPaymentService
{
    /// <summary>
    /// Expressed in major currency units and compared with the raw request amount before it is
    /// converted to minor units.
    /// </summary>
    private const decimal MinimumAmount = 1m;

    private readonly IApplicationDbContext _db;
    private readonly IPaymentService _paystack;
    private readonly IHubtelStatusChecker _hubtelStatusChecker;
    private readonly ITransactionFinalizer _finalizer;
    private readonly IConfiguration _config;
    private readonly IAppInformationService _appInfo;

    public ParentPaymentService(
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

    public async Task<Result<InitiatePaymentDto>> InitiatePaymentAsync(
        Guid parentId, Guid studentId, Guid billId, decimal amount,
        CancellationToken cancellationToken = default)
    {
        // A null school id covers every case where the guard refuses the pair. The returned id
        // then scopes the school, bill and payment queries that follow.
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, parentId, studentId, cancellationToken);
        if (schoolId == null)
            return Result<InitiatePaymentDto>.Failure("Student not found.");

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school == null || !school.CollectFees)
            return Result<InitiatePaymentDto>.Failure("This school is not accepting online payments yet.");

        var bill = await _db.StudentBills
            .FirstOrDefaultAsync(b => b.Id == billId && b.SchoolId == schoolId && b.StudentId == studentId,
                cancellationToken);
        if (bill == null)
            return Result<InitiatePaymentDto>.Failure("Bill not found.");
        if (bill.Status == BillStatus.Cancelled)
            return Result<InitiatePaymentDto>.Failure("This bill has been cancelled.");
        if (amount < MinimumAmount)
            return Result<InitiatePaymentDto>.Failure($"Minimum payment amount is GHS {MinimumAmount:0.00}.");

        // Never trust a client-submitted amount; it may not exceed what's actually still owed.
        var amountMinor = Money.ToMinor(amount);
        // AmountDue is held in minor units, so a request equal to the remaining balance passes and
        // anything above it is refused.
        if (amountMinor > bill.AmountDue)
        {
            return Result<InitiatePaymentDto>.Failure(
                $"Payment exceeds the outstanding balance of {Money.ToMajor(bill.AmountDue):0.00}.");
        }

        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.Id == parentId, cancellationToken);
        if (parent == null)
            return Result<InitiatePaymentDto>.Failure("Parent not found.");

        // The reference is created before anything is written, so the pending row and the provider
        // transaction are filed under the same value.
        var reference = await GenerateUniqueReferenceAsync(cancellationToken);

        return await InitiatePaystackPaymentAsync(school, bill, studentId, parentId, parent, amountMinor, reference,
            cancellationToken);
    }

    public async Task<Result<PaymentStatusDto>> CheckHubtelPaymentStatusAsync(
        Guid parentId, Guid studentId, string reference, CancellationToken cancellationToken = default)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, parentId, studentId, cancellationToken);
        if (schoolId == null)
            return Result<PaymentStatusDto>.Failure("Student not found.");

        // The webhook (if it arrived and finalized) already wrote a FeePayment row —
        // check that first so we never race the webhook.
        var alreadyPaid = await _db.FeePayments.AnyAsync(
            p => p.SchoolId == schoolId && p.ReferenceNo == reference, cancellationToken);
        if (alreadyPaid)
            return Result<PaymentStatusDto>.Success(new PaymentStatusDto { Status = "Paid" });

        // Defensive: if we have no record for this reference at all, or it's already been
        // consumed, just report pending — never try to finalize something we can't
        // attribute or something already settled.
        var pendingRow = await _db.PendingFeePayments
            .Where(p => p.SchoolId == schoolId && p.ReferenceNo == reference)
            .Join(_db.StudentBills,
                p => p.StudentBillId,
                b => b.Id,
                (p, b) => new { Pending = p, b.StudentId })
            .FirstOrDefaultAsync(cancellationToken);

        // Joining through StudentBills ties the reference to a bill of this student. A reference
        // belonging to another student in the same school gets the same "Pending" answer as an
        // unknown one.
        if (pendingRow == null || pendingRow.StudentId != studentId || pendingRow.Pending.ConsumedAt != null)
            return Result<PaymentStatusDto>.Success(new PaymentStatusDto { Status = "Pending" });

        // Pending row exists and is still unresolved — confirm directly with the payment
        // provider rather than waiting on the webhook alone.
        if (pendingRow.Pending.Provider == PaymentProvider.Hubtel)
        {
            // For Hubtel the checker does both the provider check and the finalization, so nothing
            // further runs here.
            await _hubtelStatusChecker.CheckAndFinalizeAsync(schoolId.Value, reference, cancellationToken);
        }
        else
        {
            // Every provider other than Hubtel takes this branch and is verified through the
            // Paystack service.
            var result = await _paystack.VerifyTransactionAsync(reference, cancellationToken);
            if (result.Success)
            {
                // Finalization runs only when verification succeeds. Otherwise no row is written
                // and the re-query below reports "Pending".
                await _finalizer.FinalizeAsync(reference, "fee", schoolId.Value, cancellationToken: cancellationToken);
            }
        }

        // The answer comes from the database rather than the provider reply, so "Paid" means a
        // FeePayment row now exists.
        var paid = await _db.FeePayments.AnyAsync(
            p => p.SchoolId == schoolId && p.ReferenceNo == reference, cancellationToken);

        return Result<PaymentStatusDto>.Success(new PaymentStatusDto
        {
            Status = paid ? "Paid" : "Pending"
        });
    }

    private async Task<Result<InitiatePaymentDto>> InitiatePaystackPaymentAsync(
        School school, StudentBill bill, Guid studentId, Guid parentId, Parent parent,
        long amountMinor, string reference, CancellationToken cancellationToken)
    {
        // Parents without an email get one built from their phone number, because the initialize
        // request always carries an email.
        var email = string.IsNullOrWhiteSpace(parent.Email) ? $"{parent.PhoneNumber}@parents.schoolpay.example" : parent.Email;

        var surchargeMinor = _paystack.CalculateSurchargeMinor(amountMinor);
        // The surcharge is added to the charged amount only when the school passes fees to the
        // parent. The pending row and billAmountMinor still record the bill amount without it.
        var chargeMinor = school.PaystackPassFeesToParent ? amountMinor + surchargeMinor : amountMinor;

        _db.PendingFeePayments.Add(new PendingFeePayment
        {
            SchoolId = school.Id,
            StudentBillId = bill.Id,
            AmountMinor = amountMinor,
            ReferenceNo = reference,
            Provider = PaymentProvider.Paystack
        });
        // The pending row is saved before the provider is called, so it remains even if
        // initialization fails. A later status check on that reference then reports "Pending".
        await _db.SaveChangesAsync(cancellationToken);

        var metadata = new Dictionary<string, string>
        {
            ["paymentType"] = "fee",
            ["schoolId"] = school.Id.ToString(),
            ["studentBillId"] = bill.Id.ToString(),
            ["studentId"] = studentId.ToString(),
            ["parentId"] = parentId.ToString(),
            ["billAmountMinor"] = amountMinor.ToString()
        };

        var result = await _paystack.InitializeTransactionAsync(new PaymentInitializeRequest
        {
            Email = email,
            Reference = reference,
            AmountMinor = chargeMinor,
            CallbackUrl = await BuildParentReturnUrlAsync(school, reference, cancellationToken),
            Metadata = metadata
        }, cancellationToken);

        // A failed call or an empty payment URL returns the provider's message as the failure
        // text.
        if (!result.Success || string.IsNullOrWhiteSpace(result.PaymentUrl))
            return Result<InitiatePaymentDto>.Failure(result.Message);

        return Result<InitiatePaymentDto>.Success(new InitiatePaymentDto
        {
            PaymentUrl = result.PaymentUrl,
            Reference = result.Reference ?? reference
        });
    }

    /// <summary>
    /// Draws 12-character codes until one matches no existing FeePayment reference. Only
    /// FeePayments rows are consulted, so each attempt costs one query.
    /// </summary>
    private async Task<string> GenerateUniqueReferenceAsync(CancellationToken cancellationToken)
    {
        string reference;
        do
        {
            reference = SecureCodeGenerator.GenerateAlphanumericCode(12);
        } while (await _db.FeePayments.AnyAsync(p => p.ReferenceNo == reference, cancellationToken));
        return reference;
    }

    private async Task<string> BuildParentReturnUrlAsync(School school, string reference,
        CancellationToken cancellationToken = default)
    {
        // Point at wherever this school actually hosts its parent portal, which may be
        // that school's own custom or sister-school host.
        var parentPortalOrigin = await SchoolUrlBuilder.BuildParentPortalOriginAsync(school, _config, _appInfo, cancellationToken);
        // The reference travels back in the paymentRef query parameter, so the portal can pass it
        // to the status check.
        return $"{parentPortalOrigin}/parent/dashboard?paymentRef={reference}";
    }
}

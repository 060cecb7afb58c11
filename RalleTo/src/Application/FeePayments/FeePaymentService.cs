/*
 * Records fee payments against a school's student bills, lists and fetches them, and renders PDF
 * receipts, with every query filtered by the school id. RecordAsync reads the bill, checks the
 * payment against a balance summed from the payments table, and saves the payment, the updated
 * bill and an audit row in one SaveChangesAsync, retrying when a concurrency conflict occurs. Only
 * after that save does it notify the student, alert and push to finance staff, and refresh the
 * school's fee views. Read methods project payments through Map or an inline Select that fills the
 * same DTO fields.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Announcements;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Application.PushNotifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Push;
using EvvoRix.Reports;

namespace RalleTo.Application.FeePayments;

public class FeePaymentService : IFeePaymentService
{
    private readonly IApplicationDbContext _db;
    private readonly IFileProxyService _files;
    private readonly IAnnouncementService _announcements;
    private readonly INotificationBroadcaster _broadcaster;
    private readonly IPaymentAlertService _paymentAlerts;
    private readonly IPushDeviceService _pushDevices;
    private readonly IPushSender _pushSender;
    /// <summary>
    /// Used both as the upload lifetime and to compute the ExpiresAt reported back, so the two
    /// agree.
    /// </summary>
    private static readonly TimeSpan ReceiptLinkLifetime = TimeSpan.FromMinutes(20);
    /// <summary>
    /// Caps RecordAsync's loop at three attempts.
    /// </summary>
    private const int MaxConcurrencyRetries = 3;

    public FeePaymentService(
        IApplicationDbContext db,
        IFileProxyService files,
        IAnnouncementService announcements,
        INotificationBroadcaster broadcaster,
        IPaymentAlertService paymentAlerts,
        IPushDeviceService pushDevices,
        IPushSender pushSender)
    {
        _db = db;
        _files = files;
        _announcements = announcements;
        _broadcaster = broadcaster;
        _paymentAlerts = paymentAlerts;
        _pushDevices = pushDevices;
        _pushSender = pushSender;
    }

    // Recording a payment adds a FeePayment and recomputes the bill's AmountPaid, both
    // read-modify-write. Retry the whole read-modify-save on a concurrency conflict so
    // concurrent recordings become a clean sequence; the re-read means the next attempt
    // sees the recomputed balance and won't over-collect.
    public async Task<Result<FeePaymentDto>> RecordAsync(Guid schoolId, RecordPaymentRequest request, string actor, CancellationToken cancellationToken = default)
    {
        // Converted once outside the loop because the request does not change between attempts.
        var amountMinor = Money.ToMinor(request.AmountPaid);
        for (var attempt = 1; attempt <= MaxConcurrencyRetries; attempt++)
        {
            var bill = await _db.StudentBills.FirstOrDefaultAsync(
                b => b.Id == request.StudentBillId && b.SchoolId == schoolId, cancellationToken);
            // A bill from another school fails here just like a missing one, because the filter
            // also matches SchoolId.
            if (bill == null) return Result<FeePaymentDto>.Failure("Bill not found.");
            if (bill.Status == BillStatus.Cancelled)
                return Result<FeePaymentDto>.Failure("Cannot record a payment against a cancelled bill.");

            // Compute the balance from the payments table (not the cached AmountPaid) so a
            // drifting cache can never over-collect.
            var existingPayments = await _db.FeePayments
                .Where(p => p.StudentBillId == bill.Id)
                .SumAsync(p => p.AmountPaid, cancellationToken);
            // Both values are clamped at zero. With OriginalAmount 5000, ExclusionAmount 1000 and
            // existing payments of 2500, netDue is 4000 and balance is 1500, so a payment of 2000
            // is rejected and 1500 is accepted. If exclusions or past payments exceed what is
            // owed, balance is 0 and every positive amount fails.
            var netDue = Math.Max(0, bill.OriginalAmount - bill.ExclusionAmount);
            var balance = Math.Max(0, netDue - existingPayments);
            if (amountMinor > balance)
                return Result<FeePaymentDto>.Failure($"Payment exceeds the outstanding balance of {Money.ToMajor(balance):0.00}.");

            var payment = new FeePayment
            {
                SchoolId = schoolId,
                StudentBillId = bill.Id,
                StudentId = bill.StudentId,
                AmountPaid = amountMinor,
                PaymentDate = request.PaymentDate ?? DateOnly.FromDateTime(DateTime.UtcNow),
                ReferenceNo = string.IsNullOrWhiteSpace(request.ReferenceNo) ? null : request.ReferenceNo.Trim(),
                Method = request.Method,
                Note = string.IsNullOrWhiteSpace(request.Note) ? null : request.Note.Trim(),
                Provider = request.Provider
            };
            _db.FeePayments.Add(payment);

            // Overwrites the cached AmountPaid with the freshly summed total plus this payment,
            // which realigns it even if it had drifted. RecalculateBalance runs after AmountPaid
            // is set.
            bill.AmountPaid = existingPayments + amountMinor;
            bill.UpdatedAt = DateTimeOffset.UtcNow;
            bill.RecalculateBalance();

            _db.FeeAuditLogs.Add(new FeeAuditLog
            {
                SchoolId = schoolId,
                Action = FeeAuditAction.PaymentRecorded,
                StudentBillId = bill.Id,
                Actor = actor,
                Amount = amountMinor,
                Note = $"Payment via {request.Method} against bill {bill.BillNumber}."
            });

            // The filter catches a conflict only on attempts one and two. On the third attempt it
            // is false, so DbUpdateConcurrencyException propagates to the caller.
            try
            {
                await _db.SaveChangesAsync(cancellationToken);
            }
            catch (DbUpdateConcurrencyException) when (attempt < MaxConcurrencyRetries)
            {
                // Clearing detaches the added payment, the audit row and the modified bill.
                // Without it, the next attempt would save them a second time and could reuse the
                // stale tracked bill instead of reading the current one.
                _db.ChangeTracker.Clear();
                // loop: re-read the now-current bill and retry the write.
                continue;
            }

            // Notify the student (and only the student) with an email copy, alert and push
            // the finance staff, and refresh the school's fee views.
            await _announcements.CreateSystemAnnouncementAsync(
                schoolId, "Payment Received",
                $"GHS {Money.ToMajor(amountMinor):0.00} received for {bill.FeeCategoryName} ({bill.BillNumber}).",
                new List<Guid> { bill.StudentId }, sendSms: true, cancellationToken);
            // These calls run only after a successful save, so a retried attempt never notifies
            // twice.
            await _paymentAlerts.SendPaymentReceivedAlertAsync(schoolId, payment.Id, cancellationToken);
            await PushFeePaymentReceivedAsync(
                schoolId, bill.StudentId, bill.Id, payment.Id, amountMinor, cancellationToken);
            await _broadcaster.NotifySchoolAsync(schoolId, cancellationToken);
            // The payment's Student was never queried here, so Map may return empty name and
            // admission number fields.
            return Result<FeePaymentDto>.Success(Map(payment, bill.BillNumber));
        }

        return Result<FeePaymentDto>.Failure("This bill was updated by another action. Please retry.");
    }

    // Push the fees.view audience (staff who see fees) about an incoming payment and
    // deactivate any tokens the sender reports as dead.
    private async Task PushFeePaymentReceivedAsync(
        Guid schoolId, Guid studentId, Guid studentBillId, Guid feePaymentId, long amountMinor,
        CancellationToken cancellationToken)
    {
        // Only devices registered for the "fees.view" audience are targeted, so the student is not
        // pushed here.
        var staffTokens = await _pushDevices.GetActiveTokensForSchoolAsync(schoolId, "fees.view", cancellationToken);
        // With no tokens, the sender is skipped entirely.
        if (staffTokens.Count == 0) return;
        var dead = await _pushSender.SendAsync(staffTokens,
            "fee_payment_received",
            new Dictionary<string, string>
            {
                ["studentId"] = studentId.ToString(),
                ["studentBillId"] = studentBillId.ToString(),
                ["feePaymentId"] = feePaymentId.ToString(),
                ["amount"] = Money.ToMajor(amountMinor).ToString("0.00")
            }, cancellationToken);
        // Whatever the sender reports as dead is deactivated, so later pushes skip those devices.
        await _pushDevices.DeactivateTokensAsync(dead, cancellationToken);
    }

    /// <summary>
    /// Checking the bill first means an unknown bill, or one from another school, returns a failure
    /// instead of an empty list. The bill number is read once and passed to Map for every row.
    /// </summary>
    public async Task<Result<IReadOnlyList<FeePaymentDto>>> GetForBillAsync(Guid schoolId, Guid billId, CancellationToken cancellationToken = default)
    {
        var bill = await _db.StudentBills.AsNoTracking()
            .FirstOrDefaultAsync(b => b.Id == billId && b.SchoolId == schoolId, cancellationToken);
        if (bill == null) return Result<IReadOnlyList<FeePaymentDto>>.Failure("Bill not found.");

        // Student is included so Map can fill the name, admission number and image. Rows are
        // ordered newest payment date first, with CreatedAt breaking ties within a day.
        var payments = await _db.FeePayments.AsNoTracking()
            .Include(p => p.Student)
            .Where(p => p.SchoolId == schoolId && p.StudentBillId == billId)
            .OrderByDescending(p => p.PaymentDate)
            .ThenByDescending(p => p.CreatedAt)
            .ToListAsync(cancellationToken);

        return Result<IReadOnlyList<FeePaymentDto>>.Success(payments.Select(p => Map(p, bill.BillNumber)).ToList());
    }

    public async Task<Result<FeePaymentDto>> GetByIdAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        // StudentBill must be included because the success path reads
        // payment.StudentBill.BillNumber.
        var payment = await _db.FeePayments.AsNoTracking()
            .Include(p => p.Student)
            .Include(p => p.StudentBill)
            .FirstOrDefaultAsync(p => p.Id == id && p.SchoolId == schoolId, cancellationToken);

        if (payment == null) return Result<FeePaymentDto>.Failure("Payment not found.");
        return Result<FeePaymentDto>.Success(Map(payment, payment.StudentBill.BillNumber));
    }

    public async Task<PagedResult<FeePaymentDto>> GetAllAsync(Guid schoolId, FeePaymentQuery query, CancellationToken cancellationToken = default)
    {
        // Out-of-range paging is clamped rather than rejected. Page 0 with size 500 becomes page 1
        // with size 100.
        var page = Math.Max(1, query.Page);
        var pageSize = Math.Clamp(query.PageSize, 1, 100);

        var payments = _db.FeePayments.AsNoTracking()
            .Where(p => p.SchoolId == schoolId);

        // The optional bill filter and the search filter stack onto the same school-scoped query.
        if (query.StudentBillId is { } billId)
            payments = payments.Where(p => p.StudentBillId == billId);

        // Search one chosen field at a time rather than an OR across everything.
        if (query.SearchField is { } field && !string.IsNullOrWhiteSpace(query.Search))
        {
            // The pattern goes to PostgreSQL ILIKE, which is case-insensitive, with a backslash
            // declared as the escape character. A field value outside the listed cases leaves the
            // query unfiltered. For ReferenceNo, rows with a null reference are excluded
            // explicitly.
            var pattern = SearchPattern.Contains(query.Search);
            payments = field switch
            {
                PaymentSearchField.FirstName =>
                    payments.Where(p => EF.Functions.ILike(p.Student.FirstName, pattern, "\\")),
                PaymentSearchField.LastName =>
                    payments.Where(p => EF.Functions.ILike(p.Student.LastName, pattern, "\\")),
                PaymentSearchField.AdmissionNumber =>
                    payments.Where(p => EF.Functions.ILike(p.Student.AdmissionNumber, pattern, "\\")),
                PaymentSearchField.BillNumber =>
                    payments.Where(p => EF.Functions.ILike(p.StudentBill.BillNumber, pattern, "\\")),
                PaymentSearchField.ReferenceNo =>
                    payments.Where(p => p.ReferenceNo != null && EF.Functions.ILike(p.ReferenceNo, pattern, "\\")),
                _ => payments
            };
        }

        // Counted before Skip and Take, so TotalCount covers every filtered row, not just the
        // current page.
        var totalCount = await payments.CountAsync(cancellationToken);

        // Page 3 with size 20 skips 40 rows and takes the next 20. The projection reads student
        // and bill columns through navigations inside the query, so no Include is needed here.
        var items = await payments
            .OrderByDescending(p => p.PaymentDate)
            .ThenByDescending(p => p.CreatedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(p => new FeePaymentDto
            {
                Id = p.Id,
                StudentBillId = p.StudentBillId,
                BillNumber = p.StudentBill.BillNumber,
                StudentId = p.StudentId,
                StudentName = (p.Student.FirstName + " " + p.Student.LastName).Trim(),
                AdmissionNumber = p.Student.AdmissionNumber,
                ImageUrl = p.Student.ImageUrl,
                AmountPaid = Money.ToMajor(p.AmountPaid),
                PaymentDate = p.PaymentDate,
                ReferenceNo = p.ReferenceNo,
                Method = p.Method.ToString(),
                Note = p.Note,
                CreatedAt = p.CreatedAt
            })
            .ToListAsync(cancellationToken);

        return new PagedResult<FeePaymentDto> { Items = items, Page = page, PageSize = pageSize, TotalCount = totalCount };
    }

    // Builds a fee receipt as a PDF, uploads it and returns a fresh short-lived link.
    // Nothing is persisted per receipt.
    public async Task<Result<FileDownloadDto>> GenerateReceiptAsync(Guid schoolId, Guid id, CancellationToken cancellationToken = default)
    {
        // The ThenInclude chains load the term and the enrollment's academic year, whose names are
        // printed on the receipt.
        var payment = await _db.FeePayments.AsNoTracking()
            .Include(p => p.Student)
            .Include(p => p.StudentBill)
                .ThenInclude(b => b.Enrollment)
                    .ThenInclude(e => e.AcademicYear)
            .Include(p => p.StudentBill)
                .ThenInclude(b => b.Term)
            .FirstOrDefaultAsync(p => p.Id == id && p.SchoolId == schoolId, cancellationToken);

        if (payment == null) return Result<FileDownloadDto>.Failure("Payment not found.");

        // School details, colours and logo come from the school row, and a missing school fails
        // before any file work.
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school == null) return Result<FileDownloadDto>.Failure("School not found.");

        // The balance after this payment counts the bill's payments up to and including this one,
        // so a receipt printed after later payments still shows the balance it left.
        var paidThrough = await _db.FeePayments
            .Where(p => p.StudentBillId == payment.StudentBillId && p.CreatedAt <= payment.CreatedAt)
            .SumAsync(p => p.AmountPaid, cancellationToken);

        // The logo is fetched through the file proxy using the school's stored LogoUrl, and the
        // bytes are handed to the PDF builder.
        var logo = await _files.DownloadAsync(school.LogoUrl, cancellationToken);

        // BillBalance repeats the clamped net-due arithmetic from RecordAsync but subtracts
        // paidThrough, so the result never goes below zero.
        var pdf = ReceiptPdfBuilder.Build(new ReceiptModel
        {
            SchoolName = school.Name,
            SchoolMotto = school.Motto,
            SchoolAddress = school.Address,
            SchoolPhone = school.Phone,
            SchoolEmail = school.Email,
            SchoolLogo = logo,

            StudentName = (payment.Student.FirstName + " " + payment.Student.LastName).Trim(),
            AdmissionNumber = payment.Student.AdmissionNumber,
            ClassName = payment.StudentBill.ClassName,

            BillNumber = payment.StudentBill.BillNumber,
            FeeCategoryName = payment.StudentBill.FeeCategoryName,
            TermName = payment.StudentBill.Term.Name,
            AcademicYearName = payment.StudentBill.Enrollment.AcademicYear.Name,

            ReferenceNo = payment.ReferenceNo ?? "-",
            PaymentDate = payment.PaymentDate,
            Method = payment.Method.ToString(),
            Note = payment.Note,
            AmountPaid = Money.ToMajor(payment.AmountPaid),
            BillBalance = Money.ToMajor(Math.Max(0, payment.StudentBill.OriginalAmount - payment.StudentBill.ExclusionAmount - paidThrough)),

            PrimaryColor = school.PrimaryColor,
            SecondaryColor = school.SecondaryColor,
            RequestedByLabel = $"Downloaded by school admin - {DateTimeOffset.UtcNow:dd MMM yyyy}"
        });

        // The upload receives the same lifetime, and its returned value is handed back as
        // DownloadUrl. No receipt row is written.
        var key = await _files.UploadAsync(schoolId, new MemoryStream(pdf), "receipts", "receipt.pdf",
            "application/pdf", ReceiptLinkLifetime, cancellationToken);

        return Result<FileDownloadDto>.Success(new FileDownloadDto
        {
            DownloadUrl = key,
            ExpiresAt = DateTimeOffset.UtcNow.Add(ReceiptLinkLifetime)
        });
    }

    /// <summary>
    /// Student may be null when it was not loaded. In that case StudentName and AdmissionNumber
    /// become empty strings and ImageUrl becomes null, instead of throwing.
    /// </summary>
    private static FeePaymentDto Map(FeePayment p, string billNumber) => new()
    {
        Id = p.Id,
        StudentBillId = p.StudentBillId,
        BillNumber = billNumber,
        StudentId = p.StudentId,
        StudentName = p.Student == null ? string.Empty : (p.Student.FirstName + " " + p.Student.LastName).Trim(),
        AdmissionNumber = p.Student?.AdmissionNumber ?? string.Empty,
        ImageUrl = p.Student?.ImageUrl,
        AmountPaid = Money.ToMajor(p.AmountPaid),
        PaymentDate = p.PaymentDate,
        ReferenceNo = p.ReferenceNo,
        Method = p.Method.ToString(),
        Note = p.Note,
        CreatedAt = p.CreatedAt
    };
}

/// <summary>
/// Rules apply to the incoming request before recording. A positive AmountPaid here, together with
/// the balance check in RecordAsync, bounds each payment between zero and the outstanding balance.
/// </summary>
public class RecordPaymentRequestValidator : AbstractValidator<RecordPaymentRequest>
{
    public RecordPaymentRequestValidator()
    {
        // NotEmpty rejects Guid.Empty, so a default bill id never reaches the lookup.
        RuleFor(x => x.StudentBillId).NotEmpty();
        RuleFor(x => x.AmountPaid).GreaterThan(0);
        // The length limits cap the raw strings, which RecordAsync trims and stores as null when
        // blank.
        RuleFor(x => x.ReferenceNo).MaximumLength(100);
        RuleFor(x => x.Note).MaximumLength(500);
        // IsInEnum rejects numeric values that match no declared payment method.
        RuleFor(x => x.Method).IsInEnum();
    }
}

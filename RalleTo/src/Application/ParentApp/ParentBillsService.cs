/*
 * Serves a parent's view of one student's fees: a paged billing summary, a PDF statement of all
 * bills and payments, and a PDF receipt for a single payment. Each method first asks
 * ParentAccessGuard whether the parent may see the student. It uses the school id it returns to
 * scope the later queries, and a null id ends the call with "Student not found." The two PDF
 * methods load the school's details and logo through the file proxy, fill a model, build the PDF
 * bytes and upload them under that school. They then return the link with its expiry time.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Application.Students;
using EvvoRix.Payments;
using EvvoRix.Reports;

namespace RalleTo.Application.ParentApp;

public class ParentBillsService : IParentBillsService
{
    private readonly IApplicationDbContext _db;
    private readonly IFileProxyService _files;
    /// <summary>
    /// Read once from IOptions at construction; only PlatformFeePercent is used, and it is passed
    /// through unchanged to the billing result.
    /// </summary>
    private readonly PaystackSettings _paystackSettings;

    /// <summary>
    /// Used both as the upload lifetime and to compute the returned ExpiresAt, so the two agree.
    /// </summary>
    private static readonly TimeSpan DownloadLinkLifetime = TimeSpan.FromMinutes(20);

    public ParentBillsService(IApplicationDbContext db, IFileProxyService files, Microsoft.Extensions.Options.IOptions<PaystackSettings> paystackSettings)
    {
        _db = db;
        _files = files;
        _paystackSettings = paystackSettings.Value;
    }

    // CanPayOnline mirrors the school's CollectFees setting.
    public async Task<Result<ParentBillingDto>> GetBillingAsync(Guid parentId, Guid studentId, int page = 1, int pageSize = 10, CancellationToken cancellationToken = default)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, parentId, studentId, cancellationToken);
        if (schoolId is null)
            return Result<ParentBillingDto>.Failure("Student not found.");

        // The whole bill list is loaded and paged in memory below, so TotalCount covers every
        // bill, not just the returned page.
        var billing = await StudentBillsQuery.GetAsync(_db, schoolId.Value, studentId, cancellationToken: cancellationToken);
        // A missing school is not an error here: CanPayOnline and PassCollectionFeesTaxToParent
        // then fall back to false.
        var school = await _db.Schools.AsNoTracking().FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);

        var data = new ParentBillingDto
        {
            TotalBilled = billing.TotalBilled,
            TotalPaid = billing.TotalPaid,
            TotalOutstanding = billing.TotalOutstanding,
            Bills = new PagedResult<EvvoRix.Reports.StudentBillsBillRow>
            {
                Items = billing.Bills.Skip((page - 1) * pageSize).Take(pageSize).ToList(),
                Page = page,
                PageSize = pageSize,
                TotalCount = billing.Bills.Count,
            },
            Payments = billing.Payments,
            CanPayOnline = school?.CollectFees ?? false,
            PassCollectionFeesTaxToParent = school?.PaystackPassFeesToParent ?? false,
            PlatformFeePercent = _paystackSettings.PlatformFeePercent,
        };
        return Result<ParentBillingDto>.Success(data);
    }

    public async Task<Result<FileDownloadDto>> GenerateAsync(Guid parentId, Guid studentId, CancellationToken cancellationToken = default)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, parentId, studentId, cancellationToken);
        if (schoolId is null)
            return Result<FileDownloadDto>.Failure("Student not found.");

        // This query is not filtered by school; the guard call above has already tied the student
        // to schoolId. CurrentClass is included because its ClassName goes into the model.
        var student = await _db.Students
            .Include(s => s.CurrentClass)
            .FirstOrDefaultAsync(s => s.Id == studentId, cancellationToken);

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (student is null || school is null)
            return Result<FileDownloadDto>.Failure("Student not found.");

        // The parent may be absent; the RequestedByLabel then reads "Parent" instead of a name.
        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.Id == parentId, cancellationToken);

        // Uses the same summary query as GetBillingAsync, but all bills go into the PDF with no
        // paging.
        var billing = await StudentBillsQuery.GetAsync(_db, schoolId.Value, studentId, cancellationToken: cancellationToken);

        // The student photo and school logo are fetched as file content through the proxy and
        // embedded in the PDF.
        var studentPhoto = await _files.DownloadAsync(student.ImageUrl, cancellationToken);
        var schoolLogo = await _files.DownloadAsync(school.LogoUrl, cancellationToken);

        var model = new StudentBillsModel
        {
            SchoolName = school.Name,
            SchoolMotto = school.Motto,
            SchoolAddress = school.Address,
            SchoolPhone = school.Phone,
            SchoolEmail = school.Email,
            SchoolLogo = schoolLogo,
            StudentName = $"{student.FirstName} {student.LastName}",
            AdmissionNumber = student.AdmissionNumber,
            Gender = student.Gender,
            ClassName = student.CurrentClass.ClassName,
            StudentPhoto = studentPhoto,
            TotalBilled = billing.TotalBilled,
            TotalPaid = billing.TotalPaid,
            TotalOutstanding = billing.TotalOutstanding,
            Bills = billing.Bills,
            Payments = billing.Payments,
            PrimaryColor = school.PrimaryColor,
            SecondaryColor = school.SecondaryColor,
            RequestedByLabel = $"Downloaded by {parent?.Name ?? "Parent"} (Parent) - {DateTimeOffset.UtcNow:dd MMM yyyy}",
        };

        // The builder returns the PDF as a byte array, which is wrapped in a MemoryStream for the
        // upload.
        var pdf = StudentBillsPdfBuilder.Build(model);

        // Stored under the resolved school with a fixed file name and PDF content type; the
        // returned url is what the parent downloads.
        var url = await _files.UploadAsync(
            schoolId.Value,
            new MemoryStream(pdf),
            "student-bills",
            "student-bills.pdf",
            "application/pdf",
            DownloadLinkLifetime,
            cancellationToken);

        // ExpiresAt is the current time plus the same 20-minute lifetime given to the upload.
        return Result<FileDownloadDto>.Success(new FileDownloadDto
        {
            DownloadUrl = url,
            ExpiresAt = DateTimeOffset.UtcNow.Add(DownloadLinkLifetime),
        });
    }

    public async Task<Result<FileDownloadDto>> GenerateReceiptAsync(Guid parentId, Guid studentId, Guid paymentId, CancellationToken cancellationToken = default)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, parentId, studentId, cancellationToken);
        if (schoolId is null)
            return Result<FileDownloadDto>.Failure("Student not found.");

        // Matching on school and student as well as payment id means a payment belonging to
        // another student gives "Payment not found." The includes load the student, the bill, its
        // term and its enrollment's academic year, all read by the receipt model.
        var payment = await _db.FeePayments
            .Include(p => p.Student)
            .Include(p => p.StudentBill).ThenInclude(b => b.Enrollment).ThenInclude(e => e.AcademicYear)
            .Include(p => p.StudentBill).ThenInclude(b => b.Term)
            .FirstOrDefaultAsync(p => p.Id == paymentId && p.SchoolId == schoolId && p.StudentId == studentId, cancellationToken);

        if (payment is null)
            return Result<FileDownloadDto>.Failure("Payment not found.");

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.Id == parentId, cancellationToken);

        // Checked only after the parent lookup; a missing parent is allowed and only changes the
        // label.
        if (school is null)
            return Result<FileDownloadDto>.Failure("School not found.");

        var schoolLogo = await _files.DownloadAsync(school.LogoUrl, cancellationToken);

        // The balance after this payment counts the bill's payments up to and including this one,
        // as the school's receipt does.
        var paidThrough = await _db.FeePayments
            .Where(p => p.StudentBillId == payment.StudentBillId && p.CreatedAt <= payment.CreatedAt)
            .SumAsync(p => p.AmountPaid, cancellationToken);

        // BillBalance example: original 50,000, exclusion 5,000 and paidThrough 30,000 give
        // 15,000. If the payments exceed what is owed, Math.Max holds the balance at 0. The result
        // is then passed through ToMajor, as AmountPaid is.
        var model = new ReceiptModel
        {
            SchoolName = school.Name,
            SchoolMotto = school.Motto,
            SchoolAddress = school.Address,
            SchoolPhone = school.Phone,
            SchoolEmail = school.Email,
            SchoolLogo = schoolLogo,
            StudentName = $"{payment.Student.FirstName} {payment.Student.LastName}".Trim(),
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
            AmountPaid = payment.AmountPaid.ToMajor(),
            BillBalance = Math.Max(0, payment.StudentBill.OriginalAmount - payment.StudentBill.ExclusionAmount - paidThrough).ToMajor(),
            PrimaryColor = school.PrimaryColor,
            SecondaryColor = school.SecondaryColor,
            RequestedByLabel = $"Downloaded by {parent?.Name ?? "Parent"} (Parent) - {DateTimeOffset.UtcNow:dd MMM yyyy}",
        };

        var pdf = ReceiptPdfBuilder.Build(model);

        // Same upload path as the statement, but in the "receipts" area with a "receipt.pdf" name
        // and the same lifetime.
        var url = await _files.UploadAsync(schoolId.Value, new MemoryStream(pdf), "receipts", "receipt.pdf", "application/pdf", DownloadLinkLifetime, cancellationToken);

        return Result<FileDownloadDto>.Success(new FileDownloadDto
        {
            DownloadUrl = url,
            ExpiresAt = DateTimeOffset.UtcNow.Add(DownloadLinkLifetime),
        });
    }
}

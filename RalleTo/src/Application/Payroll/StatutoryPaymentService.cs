/*
 * Builds SSNIT or PAYE payment slips as PDFs from a school's selected non-draft payroll runs,
 * uploads each slip and returns a short-lived download link. It also saves a school's own record
 * of a statutory payment against those runs and lists such records page by page. The two public
 * slip methods share one generator and differ only in slip title and the per-line amount they
 * print. Amounts are stored in minor units and turned back into major units, with covered runs
 * shown as month labels, by one mapper used by both submit and list.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Reports;

namespace RalleTo.Application.Payroll;

/// <summary>
/// Staff-facing statutory payment endpoints. Slips are built from already-materialized
/// <see cref="PayrollRun"/> data, with the school's logo and colours loaded from its
/// <see cref="School"/> row and handed to <see cref="StatutorySlipPdfBuilder"/>.
/// </summary>
public class StatutoryPaymentService : IStatutoryPaymentService
{
    /// <summary>
    /// Used both for the upload link and for the ExpiresAt returned to the caller, so the two
    /// agree.
    /// </summary>
    private static readonly TimeSpan SlipLinkLifetime = TimeSpan.FromMinutes(20);

    private readonly IApplicationDbContext _db;
    private readonly IFileProxyService _files;

    public StatutoryPaymentService(IApplicationDbContext db, IFileProxyService files)
    {
        _db = db;
        _files = files;
    }

    /// <summary>
    /// The SSNIT amount adds employee Tier 1 and Tier 2 in minor units first, then converts once,
    /// e.g. 5500 + 500 = 6000 minor before ToMajor.
    /// </summary>
    public Task<Result<FileDownloadDto>> GenerateSsnitSlipAsync(
        Guid schoolId, List<Guid> runIds, CancellationToken cancellationToken = default) =>
        GenerateSlipAsync(
            schoolId, runIds, "SSNIT Payment Slip",
            line => Money.ToMajor(line.SsnitEmployeeTier1Minor + line.Tier2EmployeeMinor),
            cancellationToken);

    public Task<Result<FileDownloadDto>> GeneratePayeSlipAsync(
        Guid schoolId, List<Guid> runIds, CancellationToken cancellationToken = default) =>
        GenerateSlipAsync(schoolId, runIds, "Tax (PAYE) Payment Slip", line => Money.ToMajor(line.PayeMinor), cancellationToken);

    /// <summary>
    /// The title picks both the heading printed on the slip and, by its prefix, the file name of
    /// the upload.
    /// </summary>
    private async Task<Result<FileDownloadDto>> GenerateSlipAsync(
        Guid schoolId,
        List<Guid> runIds,
        string slipTitle,
        Func<PayslipLine, decimal> amountSelector,
        CancellationToken cancellationToken)
    {
        if (runIds.Count == 0)
        {
            return Result<FileDownloadDto>.Failure("Select at least one payroll run.");
        }

        // IDs from other schools or unknown IDs are dropped silently. Here that is only an error
        // when nothing matches, unlike SubmitRecordAsync, which rejects any mismatch. Sorting by
        // year then month puts the slip sections in date order.
        var runs = await _db.PayrollRuns
            .AsNoTracking()
            .Include(r => r.Lines)
            .Where(r => r.SchoolId == schoolId && runIds.Contains(r.Id))
            .OrderBy(r => r.Year)
            .ThenBy(r => r.Month)
            .ToListAsync(cancellationToken);

        if (runs.Count == 0)
        {
            return Result<FileDownloadDto>.Failure("No matching payroll runs found.");
        }

        // A single Draft run among the matches fails the whole request rather than being skipped.
        if (runs.Any(r => r.Status == PayrollRunStatus.Draft))
        {
            return Result<FileDownloadDto>.Failure("Only Approved or Completed runs can be included in a payment slip.");
        }

        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null)
        {
            return Result<FileDownloadDto>.Failure("School not found.");
        }

        var logoBytes = await _files.DownloadAsync(school.LogoUrl, cancellationToken);

        // One section per run, with staff sorted by their name snapshot. Each section total sums
        // its printed line amounts, and the grand total sums those section totals.
        var sections = runs.Select(run =>
        {
            var lines = run.Lines
                .OrderBy(l => l.StaffNameSnapshot)
                .Select(l => new StatutorySlipLineItem(
                    l.StaffNameSnapshot, l.EmployeeNumberSnapshot, amountSelector(l)))
                .ToList();

            // A run with Year 2026 and Month 3 becomes "March 2026" under an English culture,
            // since MMMM follows the current culture.
            var period = new DateOnly(run.Year, run.Month, 1).ToString("MMMM yyyy");
            return new StatutorySlipRunSection(period, lines, lines.Sum(l => l.AmountMajor));
        }).ToList();

        var pdfBytes = StatutorySlipPdfBuilder.Build(new StatutorySlipModel
        {
            SchoolName = school.Name,
            SchoolMotto = school.Motto,
            SchoolAddress = school.Address,
            SchoolPhone = school.Phone,
            SchoolEmail = school.Email,
            SchoolLogo = logoBytes,
            SlipTitle = slipTitle,
            Sections = sections,
            GrandTotalMajor = sections.Sum(s => s.TotalMajor),
            PrimaryColor = school.PrimaryColor,
            SecondaryColor = school.SecondaryColor,
            RequestedByLabel = $"Downloaded by school admin - {DateTimeOffset.UtcNow:dd MMM yyyy}"
        });

        // Any title that does not start with "SSNIT", case-sensitive, gets the PAYE file name.
        var fileName = slipTitle.StartsWith("SSNIT", StringComparison.Ordinal)
            ? "ssnit-slip.pdf"
            : "paye-slip.pdf";

        await using var stream = new MemoryStream(pdfBytes);
        var downloadUrl = await _files.UploadAsync(
            schoolId, stream, "statutory-slips", fileName, "application/pdf", SlipLinkLifetime, cancellationToken);

        // Expiry is measured from after the upload, so it can fall slightly after the link's real
        // expiry.
        return Result<FileDownloadDto>.Success(
            new FileDownloadDto { DownloadUrl = downloadUrl, ExpiresAt = DateTimeOffset.UtcNow.Add(SlipLinkLifetime) });
    }

    public async Task<Result<StatutoryPaymentRecordDto>> SubmitRecordAsync(
        Guid schoolId, SubmitStatutoryPaymentRequest request, string actor, CancellationToken cancellationToken = default)
    {
        // These checks repeat validator rules, so a request that reaches here unvalidated still
        // cannot save an empty or non-positive payment.
        if (request.RunIds.Count == 0)
        {
            return Result<StatutoryPaymentRecordDto>.Failure("Select at least one payroll run.");
        }

        if (request.AmountPaidMajor <= 0m)
        {
            return Result<StatutoryPaymentRecordDto>.Failure("Amount paid must be greater than zero.");
        }

        // Only Approved/Completed runs — the same eligibility the slip downloads use, enforced server-side
        // rather than trusting the selector UI's filter on its own.
        var runs = await _db.PayrollRuns
            .AsNoTracking()
            .Where(r => r.SchoolId == schoolId && request.RunIds.Contains(r.Id) && r.Status != PayrollRunStatus.Draft)
            .ToListAsync(cancellationToken);

        // Distinct lets repeated IDs pass: [A, A, B] needs 2 runs. If B is Draft, only 1 comes
        // back, 1 != 2, and the request fails, so a record never covers a partial selection.
        if (runs.Count != request.RunIds.Distinct().Count())
        {
            return Result<StatutoryPaymentRecordDto>.Failure("One or more selected runs weren't found, or aren't Approved/Completed yet.");
        }

        var record = new StatutoryPaymentRecord
        {
            SchoolId = schoolId,
            PaymentType = request.PaymentType,
            AmountPaidMinor = Money.ToMinor(request.AmountPaidMajor),
            PaidDate = request.PaidDate,
            ReceiptReference = request.ReceiptReference.Trim(),
            Notes = string.IsNullOrWhiteSpace(request.Notes) ? null : request.Notes.Trim(),
            SubmittedByActor = actor,
            CoveredRuns = runs.Select(r => new StatutoryPaymentRecordRun { PayrollRunId = r.Id }).ToList()
        };

        // The record and its covered-run link rows are saved in one SaveChanges call.
        _db.StatutoryPaymentRecords.Add(record);
        await _db.SaveChangesAsync(cancellationToken);

        // Periods come from the runs already loaded above, with no second query.
        return Result<StatutoryPaymentRecordDto>.Success(Map(record, runs));
    }

    public async Task<PagedResult<StatutoryPaymentRecordDto>> GetRecordsAsync(
        Guid schoolId, StatutoryPaymentType? type, int page, int pageSize, CancellationToken cancellationToken = default)
    {
        // Out-of-range paging input is corrected instead of rejected: page 0 becomes 1, and a page
        // size of 500 becomes 100.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        var query = _db.StatutoryPaymentRecords
            .AsNoTracking()
            .Include(r => r.CoveredRuns).ThenInclude(cr => cr.PayrollRun)
            .Where(r => r.SchoolId == schoolId);

        if (type.HasValue)
        {
            query = query.Where(r => r.PaymentType == type.Value);
        }

        // Counted on the filtered query before Skip/Take, so TotalCount covers every matching
        // record, not just this page.
        var totalCount = await query.CountAsync(cancellationToken);
        var items = await query
            .OrderByDescending(r => r.PaidDate)
            .ThenByDescending(r => r.CreatedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        return new PagedResult<StatutoryPaymentRecordDto>
        {
            Items = items.Select(r => Map(r, r.CoveredRuns.Select(cr => cr.PayrollRun).ToList())).ToList(),
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }

    /// <summary>
    /// Periods are sorted by date here whatever order the runs arrive in. PaymentType is returned
    /// as the enum member's name.
    /// </summary>
    private static StatutoryPaymentRecordDto Map(StatutoryPaymentRecord record, List<PayrollRun> runs) =>
        new()
        {
            Id = record.Id,
            PaymentType = record.PaymentType.ToString(),
            AmountPaidMajor = Money.ToMajor(record.AmountPaidMinor),
            PaidDate = record.PaidDate,
            ReceiptReference = record.ReceiptReference,
            Notes = record.Notes,
            SubmittedByActor = record.SubmittedByActor,
            CoveredPeriods = runs
                .OrderBy(r => r.Year).ThenBy(r => r.Month)
                .Select(r => new DateOnly(r.Year, r.Month, 1).ToString("MMMM yyyy"))
                .ToList(),
            CreatedAt = record.CreatedAt
        };
}

public class SubmitStatutoryPaymentRequestValidator : AbstractValidator<SubmitStatutoryPaymentRequest>
{
    public SubmitStatutoryPaymentRequestValidator()
    {
        // IsInEnum rejects numeric values that match no defined payment type.
        RuleFor(x => x.PaymentType).IsInEnum();
        RuleFor(x => x.RunIds).NotEmpty();
        RuleFor(x => x.AmountPaidMajor).GreaterThan(0m);
        RuleFor(x => x.PaidDate).NotEmpty();
        // Length is checked on the untrimmed input, while SubmitRecordAsync stores the trimmed
        // value.
        RuleFor(x => x.ReceiptReference).NotEmpty().MaximumLength(200);
        RuleFor(x => x.Notes).MaximumLength(500);
    }
}

/*
 * Serves platform-level invoice endpoints: a listing across all schools with status, text and
 * due-date filters, creation of a manual invoice for one school, and a listing for a single
 * school. Both list actions build a read-only EF Core query, count the filtered set, then return
 * one page ordered newest-created first, projected into the records at the bottom. Creation
 * validates the request, loads the school, picks a payment provider and hands the work to the
 * invoice service. ListAll and CreateManual use routes starting with "/", so ASP.NET Core does not
 * prefix them with the class route; the class "schools.view" permission still applies to them.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using RennoRex.Authorization;
using RalleTo.Application.Common;
using RalleTo.Application.Invoices;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/schools/{schoolId:guid}/invoices")]
[HasPlatformPermission("schools.view")]
public class PlatformInvoicesController : ControllerBase
{
    private readonly IApplicationDbContext _db;
    private readonly IInvoiceService _invoices;
    private readonly IAppInformationService _appInfo;
    private readonly IConfiguration _configuration;

    public PlatformInvoicesController(IApplicationDbContext db, IInvoiceService invoices,
        IAppInformationService appInfo, IConfiguration configuration)
    {
        _db = db;
        _invoices = invoices;
        _appInfo = appInfo;
        _configuration = configuration;
    }

    /// <summary>
    /// Lists invoices across all schools (platform-admin revenue view), e.g.
    /// /platform/invoices?status=unpaid|paid|overdue &amp; search (reference, school/organization name/email/phone)
    /// &amp; date range on the invoice due date &amp; page/pageSize.
    /// </summary>
    [HttpGet("/platform/invoices")]
    public async Task<IActionResult> ListAll(
        [FromQuery] string? status = null,
        [FromQuery] string? search = null,
        [FromQuery] DateTimeOffset? from = null,
        [FromQuery] DateTimeOffset? to = null,
        [FromQuery] int page = 1, [FromQuery] int pageSize = 20,
        CancellationToken cancellationToken = default)
    {
        // Page is forced to at least 1 and pageSize into 1..100, so Skip is never negative; for
        // example page=0, pageSize=500 becomes page 1 of 100 items.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        // The School navigation is read by both the search filter and the projection below.
        var query = _db.Invoices.AsNoTracking().Include(i => i.School).AsQueryable();

        // A status other than paid, unpaid or overdue adds no filter, so every invoice stays in
        // the query.
        if (!string.IsNullOrWhiteSpace(status))
        {
            if (string.Equals(status, "paid", StringComparison.OrdinalIgnoreCase))
                query = query.Where(i => i.PaidAt != null);
            else if (string.Equals(status, "unpaid", StringComparison.OrdinalIgnoreCase))
                query = query.Where(i => i.PaidAt == null);
            else if (string.Equals(status, "overdue", StringComparison.OrdinalIgnoreCase))
            {
                // Overdue means unpaid with a due date strictly earlier than this single captured
                // instant.
                var now = DateTimeOffset.UtcNow;
                query = query.Where(i => i.PaidAt == null && i.DueAt < now);
            }
        }

        if (!string.IsNullOrWhiteSpace(search))
        {
            // Every ILike below is given backslash as its escape character and matches
            // case-insensitively against this pattern.
            var pattern = SearchPattern.Contains(search)!;
            // An invoice matches on its reference, on its assess organization's name, email or
            // phone, or on its school's name, email or phone, or on the email or phone of any user
            // of that school. The null checks skip optional columns.
            query = query.Where(i =>
                EF.Functions.ILike(i.Reference, pattern!, "\\") ||
                (i.AssessOrganizationId != null &&
                    _db.AssessOrganizations.Any(o => o.Id == i.AssessOrganizationId &&
                        (EF.Functions.ILike(o.Name, pattern!, "\\") ||
                         (o.ContactEmail != null && EF.Functions.ILike(o.ContactEmail, pattern!, "\\")) ||
                         (o.ContactPhone != null && EF.Functions.ILike(o.ContactPhone, pattern!, "\\"))))) ||
                (i.School != null && (
                    EF.Functions.ILike(i.School.Name, pattern!, "\\") ||
                    (i.School.Email != null && EF.Functions.ILike(i.School.Email, pattern!, "\\")) ||
                    (i.School.Phone != null && EF.Functions.ILike(i.School.Phone, pattern!, "\\")) ||
                    _db.SchoolUsers.Any(u => u.SchoolId == i.School.Id &&
                        (EF.Functions.ILike(u.Email, pattern!, "\\") ||
                         (u.PhoneNumber != null && EF.Functions.ILike(u.PhoneNumber, pattern!, "\\"))))
                )));
        }

        // Both bounds are inclusive on DueAt; a from later than to simply yields no rows.
        if (from.HasValue) query = query.Where(i => i.DueAt >= from!.Value);
        if (to.HasValue) query = query.Where(i => i.DueAt <= to!.Value);

        // The total is counted before paging, so it covers the whole filtered set.
        var total = await query.CountAsync(cancellationToken);
        // This query is not run yet; page 3 with pageSize 20 skips 40 rows and takes 20.
        var ids = query.OrderByDescending(i => i.CreatedAt)
            .Skip((page - 1) * pageSize).Take(pageSize);

        // Contact fields come from the school when there is one, otherwise from a subquery on
        // AssessOrganizations by the invoice's organization id; with neither, they end up null.
        var items = await ids.Select(i => new PlatformInvoiceListItemDto(
            i.Id, i.Reference, i.Amount, i.PaymentUrl, i.PdfUrl, i.DueAt, i.PaidAt, i.Provider,
            i.SchoolId,
            i.School != null ? i.School.Name : _db.AssessOrganizations.Where(o => o.Id == i.AssessOrganizationId).Select(o => o.Name).FirstOrDefault(),
            i.School != null ? i.School.Email : _db.AssessOrganizations.Where(o => o.Id == i.AssessOrganizationId).Select(o => o.ContactEmail).FirstOrDefault(),
            i.School != null ? i.School.Phone : _db.AssessOrganizations.Where(o => o.Id == i.AssessOrganizationId).Select(o => o.ContactPhone).FirstOrDefault(),
            i.AssessOrganizationId)).ToListAsync(cancellationToken);

        // With total 45 and pageSize 20, totalPages is ceil(2.25) = 3; hasMore is true on page 2
        // (40 < 45) and false on page 3 (60 < 45).
        return Ok(new { items, page, pageSize, total, totalPages = (int)Math.Ceiling((double)total / Math.Max(1, pageSize)), hasMore = page * pageSize < total });
    }

    /// <summary>Creates an ad-hoc invoice (e.g. a setup/licensing fee) for a school.</summary>
    [HttpPost("/platform/invoices")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> CreateManual(
        [FromBody] CreateManualInvoiceRequest request,
        CancellationToken cancellationToken)
    {
        // Both checks run before any database access, so invalid input costs no lookup.
        if (request.AmountMajor <= 0)
            return BadRequest(new { Message = "Amount must be greater than zero." });
        if (string.IsNullOrWhiteSpace(request.Description))
            return BadRequest(new { Message = "Description is required." });

        // The invoice service needs the loaded school entity, so an unknown id ends here with 404.
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == request.SchoolId, cancellationToken);
        if (school is null) return NotFound(new { Message = "School not found." });

        // The provider comes from the stored app setting first, then from configuration, then from
        // the fixed default.
        var provider = await _appInfo.GetStringAsync("PlatformPaymentProvider", cancellationToken) ?? _configuration["App:PlatformPaymentProvider"] ?? "Paystack";

        // The amount is passed through unchanged; only the description is trimmed.
        var invoice = await _invoices.CreateManualInvoiceAsync(school, provider, request.AmountMajor, request.Description.Trim(), request.DueAt, cancellationToken);

        return Ok(new InvoiceDto(invoice.Id, invoice.Reference, invoice.Amount,
            invoice.PaymentUrl, invoice.PdfUrl, invoice.DueAt, invoice.PaidAt, invoice.Provider));
    }

    /// <summary>Revenue: invoices issued to this school.</summary>
    [HttpGet]
    public async Task<IActionResult> List(Guid schoolId,
        [FromQuery] string? status = null,
        [FromQuery] string? q = null,
        [FromQuery] DateTimeOffset? from = null, [FromQuery] DateTimeOffset? to = null,
        [FromQuery] int page = 1, [FromQuery] int pageSize = 20,
        CancellationToken cancellationToken = default)
    {
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        // The school id comes from the class route and is applied before every other filter.
        var query = _db.Invoices.AsNoTracking().Where(i => i.SchoolId == schoolId);

        // Only paid and unpaid are recognised here; any other value, including overdue, leaves the
        // query unfiltered.
        if (!string.IsNullOrWhiteSpace(status))
        {
            if (string.Equals(status, "paid", StringComparison.OrdinalIgnoreCase))
                query = query.Where(i => i.PaidAt != null);
            else if (string.Equals(status, "unpaid", StringComparison.OrdinalIgnoreCase))
                query = query.Where(i => i.PaidAt == null);
        }

        // The q text is matched only against the invoice reference, as a substring.
        if (!string.IsNullOrWhiteSpace(q))
            query = query.Where(i => i.Reference.Contains(q!));

        if (from.HasValue) query = query.Where(i => i.DueAt >= from!.Value);
        if (to.HasValue) query = query.Where(i => i.DueAt <= to!.Value);

        var total = await query.CountAsync(cancellationToken);
        var items = await query.OrderByDescending(i => i.CreatedAt)
            .Skip((page - 1) * pageSize).Take(pageSize)
            .Select(i => new InvoiceDto(i.Id, i.Reference, i.Amount, i.PaymentUrl, i.PdfUrl, i.DueAt, i.PaidAt, i.Provider))
            .ToListAsync(cancellationToken);

        // Unlike ListAll, this response has no totalPages or hasMore, so callers derive paging
        // from total, page and pageSize.
        return Ok(new { total, page, pageSize, items });
    }

    public record CreateManualInvoiceRequest(Guid SchoolId, decimal AmountMajor, string Description, DateTimeOffset DueAt);

    /// <summary>
    /// Returned both by CreateManual and by the per-school list.
    /// </summary>
    public record InvoiceDto(Guid Id, string Reference, long Amount, string? PaymentUrl, string? PdfUrl,
        DateTimeOffset DueAt, DateTimeOffset? PaidAt, string Provider);

    /// <summary>
    /// SchoolId and AssessOrganizationId are both nullable because the list query allows an invoice
    /// tied to an assess organization rather than a school.
    /// </summary>
    public record PlatformInvoiceListItemDto(Guid Id, string Reference, long Amount, string? PaymentUrl, string? PdfUrl,
        DateTimeOffset DueAt, DateTimeOffset? PaidAt, string Provider, Guid? SchoolId, string? SchoolName,
        string? SchoolEmail, string? SchoolPhone, Guid? AssessOrganizationId);
}

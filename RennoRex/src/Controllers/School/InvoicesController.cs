/*
 * Returns one page of a school's invoices, newest first, filtered by optional payment status,
 * reference text and due-date range. The filters are composed onto a single untracked query, the
 * total is counted over the filtered set, then the page is fetched as InvoiceDto projections.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using RennoRex.Authorization;
using RennoRex.Controllers.School;
using RennoRex.Filters;
using RalleTo.Application.Common;

namespace RennoRex.Controllers.School;

[ApiController]
[Route("school/{schoolId:guid}/invoices")]
[HasPermission("subscription.manage")]
public class InvoicesController(IApplicationDbContext db) : SchoolScopedControllerBase
{
    [HttpGet]
    [SkipSubscriptionCheck]
    public async Task<IActionResult> List(
        Guid schoolId,
        [FromQuery] string? status = null,
        [FromQuery] string? q = null,
        [FromQuery] DateTimeOffset? from = null,
        [FromQuery] DateTimeOffset? to = null,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 5,
        CancellationToken cancellationToken = default)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        var query = db.Invoices
            .AsNoTracking()
            .Where(i => i.SchoolId == schoolId);

        // Only "paid" and "unpaid", in any letter case, filter; any other non-blank status adds no
        // condition.
        if (!string.IsNullOrWhiteSpace(status))
        {
            if (string.Equals(status, "paid", StringComparison.OrdinalIgnoreCase))
                query = query.Where(i => i.PaidAt != null);
            else if (string.Equals(status, "unpaid", StringComparison.OrdinalIgnoreCase))
                query = query.Where(i => i.PaidAt == null);
        }

        if (!string.IsNullOrWhiteSpace(q))
            query = query.Where(i => i.Reference.Contains(q));

        // Both bounds are inclusive and apply to the due date, while the sort below uses the
        // creation date.
        if (from.HasValue)
            query = query.Where(i => i.DueAt >= from.Value);

        if (to.HasValue)
            query = query.Where(i => i.DueAt <= to.Value);

        // Out-of-range paging is corrected instead of rejected: page 0 becomes 1, pageSize 500
        // becomes 100 and pageSize 0 becomes 1.
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);

        // Counted before Skip and Take so total covers every matching invoice, not just the
        // returned page.
        var total = await query.CountAsync(cancellationToken);

        // Example: page 3 with pageSize 5 skips 10 rows and takes rows 11 to 15 of the
        // newest-first order.
        var items = await query
            .OrderByDescending(i => i.CreatedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(i => new InvoiceDto(
                i.Id,
                i.Reference,
                i.Amount,
                i.PaymentUrl,
                i.PdfUrl,
                i.RequestCode,
                i.DueAt,
                i.PaidAt,
                i.Provider))
            .ToListAsync(cancellationToken);

        // The corrected page and pageSize are echoed back, so the client sees the values actually
        // used.
        return Ok(new { total, page, pageSize, items });
    }

    public record InvoiceDto(
        Guid Id,
        string Reference,
        long Amount,
        string? PaymentUrl,
        string? PdfUrl,
        string? RequestCode,
        DateTimeOffset DueAt,
        DateTimeOffset? PaidAt,
        string Provider);
}

/*
 * Reads an organisation's payment records for two uses: a filtered, paged list with paid and
 * refunded totals, and a receipt PDF for one settled payment. A third method passes a fixed set of
 * payment-related event names to the audit service and returns its page as an activity feed.
 * ListAsync builds one filtered query and reuses it for the count, both total pulls and the page
 * of rows, so all of them share the same filters. ReceiptPdfAsync loads one payment scoped to the
 * organisation and labels it by its sitting, event, booking or invoice. It then hands a receipt
 * model to the PDF builder. Money is kept in minor units and divided by 100 for every shown
 * amount.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Reports;

namespace RalleTo.Application.Assess;

/// <summary>
/// The organisation's ledger of sitting payments — filter by status, sitting, event, date range or a
/// name/email/reference/phone search, with totals alongside — and the branded receipt PDF for one of them.
/// </summary>
public class AssessPaymentReportService : IAssessPaymentReportService
{
    /// <summary>
    /// Only read here; no entity is added or saved in this class.
    /// </summary>
    private readonly IApplicationDbContext _db;
    private readonly IAssessAuditService _audit;

    public AssessPaymentReportService(IApplicationDbContext db, IAssessAuditService audit)
    {
        _db = db;
        _audit = audit;
    }

    /// <summary>
    /// Payments, refunds, saved payout details and withdrawal requests, read as a timeline off the
    /// audit log.
    /// </summary>
    private static readonly string[] ActivityEvents =
    [
        "payment.paid",
        "payment.held",
        "payment.refunded",
        "refund.returned",
        "payout.saved",
        "withdrawal.requested",
        "withdrawal.reviewed",
    ];

    /// <summary>
    /// Page and pageSize are passed on as given, so any bounds on them come from the audit service.
    /// </summary>
    public Task<AssessAuditPageDto> ActivityAsync(
        Guid organizationId, int page, int pageSize, CancellationToken cancellationToken = default)
        => _audit.ListAsync(new AssessAuditQuery
        {
            OrganizationId = organizationId,
            Events = ActivityEvents,
            Page = page,
            PageSize = pageSize,
        }, cancellationToken);

    public async Task<AssessOrgPaymentsPageDto> ListAsync(
        Guid organizationId, AssessPaymentReportQuery query, CancellationToken cancellationToken = default)
    {
        // A page below 1 becomes 1, and the size is held to 10–1000: a request for 5 rows gets 10,
        // one for 5000 gets 1000.
        var page = Math.Max(1, query.Page);
        var pageSize = Math.Clamp(query.PageSize, 10, 1000);

        var payments = _db.AssessPayments.AsNoTracking()
            .Where(p => p.OrganizationId == organizationId);
        // A status that parses, in any letter case, narrows the list to that status. A missing or
        // unrecognised one shows every status except Failed, so failed attempts appear only when
        // asked for by name.
        if (Enum.TryParse<AssessPaymentStatus>(query.Status, true, out var status))
            payments = payments.Where(p => p.Status == status);
        else
            payments = payments.Where(p => p.Status != AssessPaymentStatus.Failed);
        if (query.SittingId is { } sittingId) payments = payments.Where(p => p.SittingId == sittingId);
        if (query.EventId is { } eventId) payments = payments.Where(p => p.EventId == eventId);
        // From is inclusive and To exclusive, so a From and To one day apart cover exactly that
        // day of CreatedAt.
        if (query.From is { } from) payments = payments.Where(p => p.CreatedAt >= from);
        if (query.To is { } to) payments = payments.Where(p => p.CreatedAt < to);
        // A search of only whitespace trims to empty and adds no filter.
        var search = query.Search?.Trim();
        if (!string.IsNullOrEmpty(search))
        {
            // The name/email/reference half is a plain case-insensitive contains; the phone half
            // matches the search's phone patterns.
            var lowered = search.ToLowerInvariant();
            var patterns = AssessPhone.SearchPatterns(search);
            IQueryable<Guid> matching = payments
                .Where(p => p.Name.ToLower().Contains(lowered)
                    || p.Email.ToLower().Contains(lowered)
                    || p.Reference.ToLower().Contains(lowered))
                .Select(p => p.Id);
            // With no phone patterns from the search, only the name/email/reference match applies.
            if (patterns.Count > 0)
            {
                matching = matching.Union(payments
                    .Where(AssessAuditService.ContainsAny<AssessPayment>(p => p.Phone, patterns))
                    .Select(p => p.Id));
            }
            // Filtering on the union of matching ids makes the two halves an OR. It also keeps
            // payments a single query that the count, totals and page below all build on.
            payments = payments.Where(p => matching.Contains(p.Id));
        }

        // Counted before paging, so Total is the whole filtered count the caller pages over.
        var total = await payments.CountAsync(cancellationToken);

        // The totals use the same filters as the list — paid in one pull, refunds in another.
        var tiles = await payments.Where(p => p.Status == AssessPaymentStatus.Paid)
            .GroupBy(_ => 1)
            .Select(g => new { Count = g.Count(), Credit = g.Sum(p => p.CreditMinor), Fee = g.Sum(p => p.FeeMinor) })
            .FirstOrDefaultAsync(cancellationToken);
        // Grouping every row under the constant 1 yields one aggregate row or none. With no
        // matching rows FirstOrDefault gives null, which the result maps to zeros. Collected sums
        // the paid rows' credit, while refunds sum their total.
        var refunded = await payments.Where(p => p.Status == AssessPaymentStatus.Refunded)
            .GroupBy(_ => 1)
            .Select(g => new { Count = g.Count(), Total = g.Sum(p => p.TotalMinor) })
            .FirstOrDefaultAsync(cancellationToken);

        // Newest first: page 3 at 50 per page skips 100 rows and takes rows 101–150. SittingId
        // becomes Guid.Empty for payments with no sitting. Kind checks invoice, then booking, then
        // event, so a payment carrying several ids is labelled by the first present.
        var rows = await payments
            .OrderByDescending(p => p.CreatedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(p => new AssessOrgPaymentRowDto
            {
                Id = p.Id,
                SittingId = p.SittingId ?? Guid.Empty,
                EventId = p.EventId,
                Kind = p.InvoiceId != null ? "Invoice"
                    : p.BookingId != null ? "Booking"
                    : p.EventId != null ? "Event"
                    : "Sitting",
                // Sitting payments take the sitting's title; the rest fall back to their event's title,
                // then their booking's code, then their invoice's number.
                SittingTitle = p.Sitting != null ? p.Sitting.Title
                    : _db.AssessEvents.Where(e => e.Id == p.EventId).Select(e => e.Title).FirstOrDefault()
                        ?? _db.AssessBookings.Where(b => b.Id == p.BookingId).Select(b => "Booking " + b.Code).FirstOrDefault()
                        ?? _db.AssessInvoices.Where(i => i.Id == p.InvoiceId).Select(i => "Invoice " + i.Number).FirstOrDefault()
                        ?? string.Empty,
                Name = p.Name,
                Email = p.Email,
                Phone = p.Phone,
                AmountMajor = p.AmountMinor / 100m,
                FeeMajor = p.FeeMinor / 100m,
                TotalMajor = p.TotalMinor / 100m,
                CreditMajor = p.CreditMinor / 100m,
                Status = p.Status.ToString(),
                Reference = p.Reference,
                CreatedAt = p.CreatedAt,
                PaidAt = p.PaidAt,
                RefundedAt = p.RefundedAt,
                PaidAfterClosing = p.PaidAfterClosing,
                AmountMismatch = p.AmountMismatch,
            })
            .ToListAsync(cancellationToken);

        // Summed minor units become major by dividing by 100: a credit sum of 12345 shows as
        // 123.45.
        return new AssessOrgPaymentsPageDto
        {
            Items = rows,
            Total = total,
            Page = page,
            PageSize = pageSize,
            Totals = new AssessPaymentTotalsDto
            {
                PaidCount = tiles?.Count ?? 0,
                CollectedMajor = (decimal)(tiles?.Credit ?? 0L) / 100m,
                FeesMajor = (decimal)(tiles?.Fee ?? 0L) / 100m,
                RefundedCount = refunded?.Count ?? 0,
                RefundedMajor = (decimal)(refunded?.Total ?? 0L) / 100m,
            },
        };
    }

    /// <summary>
    /// Returns null when the payment is not in this organisation or is neither Paid nor Refunded.
    /// Otherwise it returns the PDF bytes and a file name built from the payment reference.
    /// </summary>
    public async Task<(byte[] Content, string FileName)?> ReceiptPdfAsync(
        Guid organizationId, Guid paymentId, CancellationToken cancellationToken = default)
    {
        // Matching on both ids means a payment id from another organisation finds nothing. The
        // sitting and the registration's ticket type are loaded for the label below.
        var p = await _db.AssessPayments.AsNoTracking()
            .Include(x => x.Sitting)
            .Include(x => x.EventRegistration).ThenInclude(r => r!.TicketType)
            .FirstOrDefaultAsync(x => x.Id == paymentId && x.OrganizationId == organizationId,
                cancellationToken);
        // A receipt is a settled charge — pending and abandoned payments have nothing paid to show.
        if (p is null || (p.Status != AssessPaymentStatus.Paid && p.Status != AssessPaymentStatus.Refunded))
            return null;

        // FirstAsync throws if the organisation row is missing instead of returning null.
        var organization = await _db.AssessOrganizations.AsNoTracking()
            .FirstAsync(o => o.Id == organizationId, cancellationToken);
        // The label tries the sitting's title, then the event's title; the booking and invoice
        // steps below run only while it is still empty.
        var forWhat = p.Sitting?.Title
            ?? await _db.AssessEvents.AsNoTracking().Where(e => e.Id == p.EventId)
                .Select(e => e.Title).FirstOrDefaultAsync(cancellationToken) ?? string.Empty;
        if (forWhat.Length == 0 && p.BookingId is { } bookingId)
        {
            // A booking payment reads as its booking.
            var code = await _db.AssessBookings.AsNoTracking().Where(b => b.Id == bookingId)
                .Select(b => "Booking " + b.Code).FirstOrDefaultAsync(cancellationToken);
            forWhat = code ?? string.Empty;
        }
        if (forWhat.Length == 0 && p.InvoiceId is { } invoiceId)
        {
            var number = await _db.AssessInvoices.AsNoTracking().Where(i => i.Id == invoiceId)
                .Select(i => i.Number).FirstOrDefaultAsync(cancellationToken);
            // An invoice number of 0 or less, including the default when no invoice row is found,
            // leaves the label empty.
            forWhat = number > 0 ? "Invoice " + AssessInvoiceService.Reference(number) : string.Empty;
        }
        // Event payments whose registration has a ticket type gain a suffix: title Gala with
        // ticket VIP reads "Gala (VIP ticket)". Without a ticket type nothing is added.
        if (p.EventId is not null)
            forWhat += p.EventRegistration?.TicketType is { } ticket
                ? $" ({ticket.Name} ticket)"
                : "";

        // PaidAt falls back to CreatedAt when no paid time is stored. Kind follows the list's
        // invoice, booking, event order, but names event payments "Event ticket".
        var dto = new AssessReceiptModel
        {
            OrganisationName = organization.Name,
            PrimaryColor = organization.BrandColor,
            PayerName = p.Name,
            PayerEmail = p.Email,
            PayerPhone = p.Phone,
            ForWhat = forWhat,
            Kind = p.InvoiceId is not null ? "Invoice"
                : p.BookingId is not null ? "Booking"
                : p.EventId is not null ? "Event ticket"
                : "Sitting",
            Reference = p.Reference,
            PaidAt = p.PaidAt ?? p.CreatedAt,
            Currency = p.Currency,
            Amount = p.AmountMinor / 100m,
            // Organisation-paid fees were never charged to the buyer, so the receipt shows no fee.
            Fees = p.OrganisationPaidFee ? 0m : p.FeeMinor / 100m,
            Total = p.TotalMinor / 100m,
            Refunded = p.Status == AssessPaymentStatus.Refunded,
            RefundedAt = p.RefundedAt,
        };
        var content = AssessReceiptPdfBuilder.Build(dto);

        // A reference ABC123 gives the file name receipt-ABC123.pdf.
        return (content, $"receipt-{p.Reference}.pdf");
    }
}

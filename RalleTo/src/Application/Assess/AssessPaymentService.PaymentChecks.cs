/*
 * Lists payments that need attention: those flagged with an amount mismatch that are not yet paid,
 * and paid ones flagged as paid after closing. It keeps the newest 300 and resolves a display
 * title in one database query. A second query then fetches organization names, which are joined in
 * memory into the returned DTOs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public partial class AssessPaymentService : IAssessPaymentService
{
    public async Task<IReadOnlyList<AssessPaymentCheckDto>> PaymentChecksAsync(CancellationToken cancellationToken = default)
    {
        // The title falls back in order: sitting title, event title, "Booking " plus code, then
        // "Invoice " plus number, and is null if none match. Take(300) runs after the newest-first
        // ordering.
        var raw = await _db.AssessPayments.AsNoTracking()
            .Where(p => (p.AmountMismatch && p.Status != AssessPaymentStatus.Paid)
                     || (p.PaidAfterClosing && p.Status == AssessPaymentStatus.Paid))
            .OrderByDescending(p => p.CreatedAt)
            .Take(300)
            .Select(p => new
            {
                p.Id,
                p.OrganizationId,
                SittingTitle = p.Sitting != null
                    ? p.Sitting.Title
                    : (_db.AssessEvents.Where(e => e.Id == (Guid?)p.EventId).Select(e => e.Title).FirstOrDefault()
                       ?? _db.AssessBookings.Where(b => b.Id == (Guid?)p.BookingId).Select(b => "Booking " + b.Code).FirstOrDefault()
                       ?? _db.AssessInvoices.Where(i => i.Id == (Guid?)p.InvoiceId).Select(i => "Invoice " + i.Number).FirstOrDefault()),
                p.Name, p.Email, p.Phone, p.TotalMinor, p.Currency, p.Status, p.Reference, p.CreatedAt, p.AmountMismatch
            })
            .ToListAsync(cancellationToken);

        var ids = raw.Select(r => r.OrganizationId).Distinct().ToList();
        // The distinct organization ids drive one batched lookup. An organization that isn't found
        // gets an empty name, so its payment is still returned.
        var names = await _db.AssessOrganizations.AsNoTracking()
            .Where(o => ids.Contains(o.Id))
            .ToDictionaryAsync(o => o.Id, o => o.Name, cancellationToken);

        return raw.Select(r => new AssessPaymentCheckDto
        {
            Id = r.Id, OrganizationId = r.OrganizationId,
            OrganizationName = names.TryGetValue(r.OrganizationId, out var n) ? n : string.Empty,
            SittingTitle = r.SittingTitle, Name = r.Name, Email = r.Email, Phone = r.Phone,
            TotalMinor = r.TotalMinor, Currency = r.Currency, Status = r.Status, Reference = r.Reference,
            CreatedAt = r.CreatedAt, AmountMismatch = r.AmountMismatch
        }).ToList();
    }
}

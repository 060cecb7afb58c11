/*
 * Lists refunded assess payments, optionally narrowed to those still owed or already returned. It
 * takes the newest 300 refunded payments and projects each one with a title taken from its
 * sitting, or else from an event, booking or invoice lookup. It then loads organization names in
 * one second query and maps each row to a DTO, converting the amount to major units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalleTo.Application.Common;
using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;


namespace RalleTo.Application.Assess;

public partial class AssessPaymentService : IAssessPaymentService
{
    /// <summary>
    /// The status is matched case-insensitively against "Owed" or "Returned"; any other value, null
    /// included, adds no extra filter.
    /// </summary>
    public async Task<IReadOnlyList<AssessRefundDto>> RefundsAsync(string? status, CancellationToken cancellationToken = default)
    {
        var query = _db.AssessPayments.AsNoTracking()
            .Where(p => p.Status == AssessPaymentStatus.Refunded);

        if (string.Equals(status, "Owed", StringComparison.OrdinalIgnoreCase))
        {
            // Owed means the payment is refunded but has no return reference recorded yet.
            query = query.Where(p => p.RefundReturnReference == null);
        }
        else if (string.Equals(status, "Returned", StringComparison.OrdinalIgnoreCase))
        {
            query = query.Where(p => p.RefundReturnReference != null);
        }

        // The sort uses the raw RefundedAt, so rows where it is null fall where the provider puts
        // nulls, even though the projected RefundedAt falls back to UpdatedAt and then CreatedAt.
        // The title is the first non-null of the sitting title, event title, "Booking " plus code,
        // or "Invoice " plus number.
        var rows = await query
            .OrderByDescending(p => p.RefundedAt)
            .Take(300)
            .Select(p => new
            {
                p.Id,
                p.OrganizationId,
                SittingTitle = p.Sitting != null
                    ? p.Sitting.Title
                    : (_db.AssessEvents.Where(e => e.Id == p.EventId).Select(e => e.Title).FirstOrDefault()
                       ?? _db.AssessBookings.Where(b => b.Id == (Guid?)p.BookingId).Select(b => "Booking " + b.Code).FirstOrDefault()
                       ?? _db.AssessInvoices.Where(i => i.Id == (Guid?)p.InvoiceId).Select(i => "Invoice " + i.Number).FirstOrDefault()),
                p.Name,
                p.Email,
                p.Phone,
                p.TotalMinor,
                p.Currency,
                p.Reference,
                p.RefundedByName,
                RefundedAt = p.RefundedAt ?? p.UpdatedAt ?? p.CreatedAt,
                p.RefundReturnedAt,
                p.RefundReturnReference
            })
            .ToListAsync(cancellationToken);

        // Names are fetched once for the distinct organization ids across the at most 300 rows,
        // not once per row.
        var ids = rows.Select(r => r.OrganizationId).Distinct().ToList();
        var names = await _db.AssessOrganizations.AsNoTracking()
            .Where(o => ids.Contains(o.Id))
            .ToDictionaryAsync(o => o.Id, o => o.Name, cancellationToken);

        // A payment whose organization is not found still appears, with an empty organization name.
        return rows.Select(r => new AssessRefundDto
        {
            PaymentId = r.Id,
            OrganizationId = r.OrganizationId,
            OrganisationName = names.TryGetValue(r.OrganizationId, out var organizationName) ? organizationName : string.Empty,
            SittingTitle = r.SittingTitle ?? string.Empty,
            Name = r.Name,
            Email = r.Email,
            Phone = r.Phone,
            TotalMajor = AssessMoney.ToMajor(r.TotalMinor),
            Currency = r.Currency,
            Reference = r.Reference,
            RefundedByName = r.RefundedByName,
            RefundedAt = r.RefundedAt,
            ReturnedAt = r.RefundReturnedAt,
            ReturnReference = r.RefundReturnReference,
        }).ToList();
    }
}

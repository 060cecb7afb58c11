/*
 * Builds a payment summary for one assessment sitting, scoped to an organization. It loads the
 * sitting, then reads its most recent non-expired payments with each candidate's seat code, and
 * converts every minor-unit amount to major units through AssessMoney. The paid count and
 * collected total are derived in memory from that same list of rows.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

public partial class AssessPaymentService : IAssessPaymentService
{
    /// <summary>
    /// Returns a failure result rather than throwing when the sitting cannot be found for this
    /// organization.
    /// </summary>
    public async Task<Result<AssessSittingPaymentsDto>> SittingPaymentsAsync(
        Guid organizationId, Guid sittingId, CancellationToken cancellationToken = default)
    {
        // Matching on both the sitting id and the organization id means a sitting belonging to
        // another organization is reported as not found.
        var s = await _db.AssessSittings.AsNoTracking()
            .FirstOrDefaultAsync(s => s.Id == sittingId && s.OrganizationId == organizationId, cancellationToken);
        if (s is null) return Result<AssessSittingPaymentsDto>.Failure("Sitting not found.");

        // The newest 1000 unexpired payments, newest first. The seat code is looked up per row
        // and comes back null when the payment has no matching candidate.
        var regs = await _db.AssessPayments.AsNoTracking()
            .Where(p => p.SittingId == sittingId && p.Status != AssessPaymentStatus.Expired)
            .OrderByDescending(p => p.CreatedAt).Take(1000)
            .Select(p => new {
                p.Id, p.Name, p.Email, p.Phone, p.AmountMinor, p.FeeMinor, p.TotalMinor, p.CreditMinor,
                p.OrganisationPaidFee, p.Status, p.Reference, p.CreatedAt, p.PaidAt,
                Code = _db.AssessCandidates.Where(c => c.Id == p.CandidateId).Select(c => c.SeatCode).FirstOrDefault(),
                p.PaidAfterClosing, p.AmountMismatch, p.RefundedAt,
            }).ToListAsync(cancellationToken);

        // Paid rows come from the capped list, so PaidCount and CollectedMajor cover at most those
        // 1000 rows. The total sums CreditMinor, not TotalMinor: paid credits of 1500 and 2000
        // give 3500 before ToMajor.
        var paid = regs.Where(r => r.Status == AssessPaymentStatus.Paid).ToList();
        // A sitting with no PriceMinor reports a price of zero, and Mode is the payment mode
        // enum's name.
        return Result<AssessSittingPaymentsDto>.Success(new AssessSittingPaymentsDto
        {
            Mode = s.PaymentMode.ToString(),
            PriceMajor = AssessMoney.ToMajor(s.PriceMinor ?? 0),
            PaidCount = paid.Count,
            CollectedMajor = AssessMoney.ToMajor(paid.Sum(r => r.CreditMinor)),
            Payments = regs.Select(r => new AssessPaymentRowDto
            {
                Id = r.Id, Name = r.Name, Email = r.Email, Phone = r.Phone,
                AmountMajor = AssessMoney.ToMajor(r.AmountMinor), FeeMajor = AssessMoney.ToMajor(r.FeeMinor),
                TotalMajor = AssessMoney.ToMajor(r.TotalMinor), CreditMajor = AssessMoney.ToMajor(r.CreditMinor),
                OrganisationPaidFee = r.OrganisationPaidFee, Status = r.Status.ToString(), Reference = r.Reference,
                CreatedAt = r.CreatedAt, PaidAt = r.PaidAt, Code = r.Code,
                PaidAfterClosing = r.PaidAfterClosing, AmountMismatch = r.AmountMismatch, RefundedAt = r.RefundedAt,
            }).ToList()
        });
    }
}

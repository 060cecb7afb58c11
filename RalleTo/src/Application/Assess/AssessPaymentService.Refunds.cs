/*
 * Builds customer receipts for paid sittings, bookings, event tickets and invoices, and moves
 * withdrawals and refunds through their states. ToReceiptAsync reads the payment's mode and hands
 * off to a mode-specific builder, and every builder fills the same receipt shape from the
 * payment's amounts. A withdrawal is first sent by SendWithdrawalAsync, which commits it as
 * processing under a fresh transfer reference. FinalizeTransferAsync later settles it by that
 * reference, as paid or as failed with a balancing wallet entry. RefundAsync undoes everything a
 * paid payment granted and writes every change in a single save.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix;
using EvvoRix.Payments;

namespace RalleTo.Application.Assess;

/// <summary>
/// Paystack handling for Assess: receipts for paid sittings, bookings and event
/// tickets, refunds, and the withdrawals that send an organiser's wallet balance
/// out through Paystack transfers.
/// </summary>
public partial class AssessPaymentService : IAssessPaymentService
{
    private async Task<AssessReceiptDto> ToReceiptAsync(AssessPayment payment, CancellationToken cancellationToken)
    {
        // Event, booking and invoice payments get their own builders; any other mode falls through
        // to the sitting receipt below.
        if (payment.Mode == AssessPaymentMode.EventTicket)
            return await ToEventReceiptAsync(payment, cancellationToken);
        if (payment.Mode == AssessPaymentMode.BookingPayment)
            return await ToBookingReceiptAsync(payment, cancellationToken);
        if (payment.Mode == AssessPaymentMode.InvoicePayment)
            return await ToInvoiceReceiptAsync(payment, cancellationToken);

        // The sitting and its Organization are dereferenced without a null check, so callers must
        // pass a payment with both loaded.
        var sitting = payment.Sitting;
        string? code = null;
        // The seat code is looked up only for a paid payment tied to a candidate, so a pending or
        // refunded receipt shows no code.
        if (payment.Status == AssessPaymentStatus.Paid && payment.CandidateId is { } candidateId)
            code = await _db.AssessCandidates
                .AsNoTracking()
                .Where(c => c.Id == candidateId)
                .Select(c => c.SeatCode)
                .FirstOrDefaultAsync(cancellationToken);

        // The stored status is combined with the opening and closing times at the current moment,
        // and the start button is offered only when the result is exactly "Open".
        var effective = AssessSittingService.EffectiveStatus(
            sitting.Status, sitting.OpensAt, sitting.ClosesAt, DateTimeOffset.UtcNow);

        // Amounts are stored in minor units and converted for display. When the organisation paid
        // the fee, the receipt shows a fee of 0 while the total is still the stored total.
        return new AssessReceiptDto
        {
            Status = payment.Status.ToString(),
            Kind = "Sitting",
            Mode = payment.Mode.ToString(),
            SittingTitle = sitting.Title,
            OrganisationName = sitting.Organization.Name,
            OrganisationSlug = sitting.Organization.Slug,
            SittingSlug = sitting.Slug,
            Name = payment.Name,
            Reference = payment.Reference,
            AmountMajor = AssessMoney.ToMajor(payment.AmountMinor),
            FeeMajor = payment.OrganisationPaidFee ? 0 : AssessMoney.ToMajor(payment.FeeMinor),
            TotalMajor = AssessMoney.ToMajor(payment.TotalMinor),
            Currency = payment.Currency,
            PaidAt = payment.PaidAt,
            Code = code,
            OpensAt = sitting.OpensAt,
            CanStart = effective == "Open",
        };
    }

    /// <summary>Resolves a paid booking payment's receipt, with the ticket link.</summary>
    private async Task<AssessReceiptDto> ToBookingReceiptAsync(AssessPayment payment, CancellationToken cancellationToken)
    {
        // A payment without a booking id, or one whose booking is gone, still produces a receipt,
        // with empty title and organisation fields.
        AssessBooking? booking = null;
        if (payment.BookingId is { } bookingId)
            booking = await _db.AssessBookings.AsNoTracking()
                .Include(b => b.Lines)
                .Include(b => b.Organization)
                .FirstOrDefaultAsync(b => b.Id == bookingId, cancellationToken);

        // The link is built only for a Confirmed or Completed booking and only when the booking
        // service is present; a pending or cancelled booking gets no link.
        string? ticketUrl = booking is { Status: AssessBookingStatus.Confirmed or AssessBookingStatus.Completed }
                            && _bookings != null
            ? _bookings.BuildBookingUrl(booking.Id)
            : null;

        // This receipt does not set a sitting slug; the opening time shown is the booking's start.
        return new AssessReceiptDto
        {
            Status = payment.Status.ToString(),
            Kind = "Booking",
            Mode = payment.Mode.ToString(),
            SittingTitle = booking == null ? string.Empty : string.Join(", ", booking.Lines.OrderBy(l => l.SortOrder).Select(l => l.Name)),
            OrganisationName = booking?.Organization.Name ?? string.Empty,
            OrganisationSlug = booking?.Organization.Slug ?? string.Empty,
            Name = payment.Name,
            Reference = payment.Reference,
            AmountMajor = AssessMoney.ToMajor(payment.AmountMinor),
            FeeMajor = payment.OrganisationPaidFee ? 0 : AssessMoney.ToMajor(payment.FeeMinor),
            TotalMajor = AssessMoney.ToMajor(payment.TotalMinor),
            Currency = payment.Currency,
            PaidAt = payment.PaidAt,
            Code = booking?.Code,
            TicketUrl = ticketUrl,
            OpensAt = booking?.StartsAt,
        };
    }

    /// <summary>Resolves a paid event ticket's receipt, with the ticket link.</summary>
    private async Task<AssessReceiptDto> ToEventReceiptAsync(AssessPayment payment, CancellationToken cancellationToken)
    {
        // The ticket type, event and organisation are loaded together because the receipt reads
        // all three from the registration.
        AssessEventRegistration? registration = null;
        if (payment.EventRegistrationId is { } regId)
            registration = await _db.AssessEventRegistrations
                .AsNoTracking()
                .Include(r => r.TicketType)
                .Include(r => r.Event).ThenInclude(e => e.Organization)
                .FirstOrDefaultAsync(r => r.Id == regId, cancellationToken);

        var ev = registration?.Event;
        var organization = ev?.Organization;
        // The event ticket link is built only once the registration is going, and only
        // when the event service is present.
        string? ticketUrl = registration != null
                            && registration.Status == AssessRegistrationStatus.Going
                            && _events != null
            ? _events.BuildTicketUrl(registration.Id)
            : null;

        // When the registration is missing, the text fields fall back to empty strings and Places
        // falls back to 1.
        return new AssessReceiptDto
        {
            Status = payment.Status.ToString(),
            Kind = "Event",
            Mode = payment.Mode.ToString(),
            SittingTitle = ev?.Title ?? string.Empty,
            OrganisationName = organization?.Name ?? string.Empty,
            OrganisationSlug = organization?.Slug ?? string.Empty,
            SittingSlug = ev?.Slug ?? string.Empty,
            Name = payment.Name,
            Reference = payment.Reference,
            AmountMajor = AssessMoney.ToMajor(payment.AmountMinor),
            FeeMajor = payment.OrganisationPaidFee ? 0 : AssessMoney.ToMajor(payment.FeeMinor),
            TotalMajor = AssessMoney.ToMajor(payment.TotalMinor),
            Currency = payment.Currency,
            PaidAt = payment.PaidAt,
            TicketUrl = ticketUrl,
            TicketType = registration?.TicketType.Name,
            Places = registration?.Places ?? 1,
        };
    }

    /// <summary>
    /// Moves a Requested withdrawal to Processing and starts its transfer. If the transfer is
    /// refused, the withdrawal is put back to Requested with the reason in its note.
    /// </summary>
    public async Task<Result<AssessWithdrawalDto>> SendWithdrawalAsync(
        Guid id, string reviewer, CancellationToken cancellationToken = default)
    {
        // The row is tracked, not read with AsNoTracking, because the method changes it and saves
        // it twice.
        var withdrawal = await _db.AssessWithdrawals.FirstOrDefaultAsync(w => w.Id == id, cancellationToken);
        if (withdrawal is null)
            return Result<AssessWithdrawalDto>.Failure("Withdrawal not found.");
        // Only Requested qualifies, so a withdrawal already processing, paid or failed cannot be
        // sent a second time here.
        if (withdrawal.Status != AssessWithdrawalStatus.Requested)
            return Result<AssessWithdrawalDto>.Failure("Only a waiting withdrawal can be sent.");
        // Without a bank or network code no recipient can be created, so the request is left
        // untouched for a manual payout.
        if (string.IsNullOrEmpty(withdrawal.BankCode))
            return Result<AssessWithdrawalDto>.Failure(
                "This request has no network or bank code, so it cannot be sent from here. Pay it by hand and mark it paid.");

        // A recipient is created per request, from the account details on the request.
        var recipient = await _transfers.CreateRecipientAsync(new PaystackRecipientRequest(
            withdrawal.Kind == AssessPayoutAccountKind.Bank ? "ghipss" : "mobile_money",
            withdrawal.AccountName,
            withdrawal.AccountNumber,
            withdrawal.BankCode), cancellationToken);

        // This failure returns before any field is changed, so the withdrawal stays Requested and
        // can be sent again.
        if (!recipient.Success || recipient.RecipientCode is null)
            return Result<AssessWithdrawalDto>.Failure(
                recipient.Message ?? "Paystack could not set up this recipient. Please try again.");

        var now = DateTimeOffset.UtcNow;
        withdrawal.Status = AssessWithdrawalStatus.Processing;
        withdrawal.RecipientCode = recipient.RecipientCode;
        // Twelve random bytes become 24 lowercase hex characters after the prefix.
        // FinalizeTransferAsync later finds the withdrawal by this reference.
        withdrawal.TransferReference = TransferPrefix + Convert.ToHexString(
            System.Security.Cryptography.RandomNumberGenerator.GetBytes(12)).ToLowerInvariant();
        withdrawal.ReviewedBy = reviewer;
        withdrawal.ReviewedAt = now;
        withdrawal.UpdatedAt = now;
        // Commit before handing over, so a request that did go through is never left
        // looking unsent when the acknowledgement is lost on the way back.
        await _db.SaveChangesAsync(cancellationToken);

        // The transfer goes out as a bulk request holding a single line, so only the first result
        // is checked.
        var results = await _transfers.InitiateBulkTransferAsync(
        [
            new PaystackBulkTransferLine(recipient.RecipientCode, withdrawal.AmountMinor, withdrawal.TransferReference, "Renvovex Assess withdrawal"),
        ], cancellationToken);

        // A refusal is reported back, not hidden. The request drops back to waiting
        // and the organiser sees why.
        if (results.Count == 0 || !results[0].Accepted)
        {
            // The recipient code and reference from this attempt stay on the row; a later send
            // overwrites them with new ones.
            withdrawal.Status = AssessWithdrawalStatus.Requested;
            // The reason is Paystack's message when there is one, or a fixed text when there is no
            // result or no message.
            withdrawal.Note = Trim(results.Count > 0 ? results[0].Message ?? "Paystack could not accept the transfer." : "Paystack could not accept the transfer.");
            withdrawal.UpdatedAt = DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(cancellationToken);
            return Result<AssessWithdrawalDto>.Failure(withdrawal.Note);
        }

        // The withdrawal is read back through WithdrawalAsync so the caller gets the saved state
        // as a DTO.
        return Result<AssessWithdrawalDto>.Success(await WithdrawalAsync(id, cancellationToken));
    }

    /// <summary>
    /// Settles a transfer reported back under its reference, as either paid or failed.
    /// </summary>
    public async Task FinalizeTransferAsync(
        string reference, bool success, string? failureReason, CancellationToken cancellationToken = default)
    {
        // The lookup is by transfer reference alone, so a reference that matches no withdrawal is
        // simply ignored.
        var withdrawal = await _db.AssessWithdrawals
            .FirstOrDefaultAsync(w => w.TransferReference == reference, cancellationToken);

        // Only one still processing is finalised, so a webhook that has already
        // been handled, perhaps once before, is acknowledged and does nothing.
        if (withdrawal is null || withdrawal.Status != AssessWithdrawalStatus.Processing)
            return;

        var now = DateTimeOffset.UtcNow;
        // Both outcomes stamp the update time; the reviewer fields set when the transfer was sent
        // are kept.
        withdrawal.UpdatedAt = now;

        if (success)
        {
            withdrawal.Status = AssessWithdrawalStatus.Paid;
            withdrawal.Note = Trim($"Sent with Paystack ({reference})");
        }
        else
        {
            // A failed transfer hands the money back, as its own wallet entry, so
            // the balance records the transfer and the reversal both.
            withdrawal.Status = AssessWithdrawalStatus.Failed;
            // A blank or whitespace-only reason falls back to the fixed message.
            withdrawal.Note = Trim(string.IsNullOrWhiteSpace(failureReason)
                ? "Paystack could not send this transfer."
                : failureReason);

            // The reversal is a positive amount equal to the withdrawal and is available at once.
            // Its key is fixed per withdrawal, so only one reversal can exist for it.
            _db.AssessWalletEntries.Add(new AssessWalletEntry
            {
                OrganizationId = withdrawal.OrganizationId,
                Kind = AssessWalletEntryKind.WithdrawalReversal,
                AmountMinor = withdrawal.AmountMinor,
                AvailableAt = now,
                WithdrawalId = withdrawal.Id,
                IdempotencyKey = $"withdrawal-reversal:{withdrawal.Id}",
                Description = "Withdrawal could not be sent",
            });
        }

        try
        {
            await _db.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateException)
        {
            // A second webhook read the row before this one could save, and the
            // index on its key made this write lose. The other one finished
            // the job, so there is nothing left for this one to do.
        }
    }

    /// <summary>
    /// Accepts a payment that was held for a disagreement with its own fee, so it
    /// can take its place and the person can start.
    /// </summary>
    public async Task<Result> AcceptHeldPaymentAsync(
        Guid paymentId, string reviewer, CancellationToken cancellationToken = default)
    {
        // Only a payment flagged as mismatched and not yet Paid can be accepted; every other case
        // gets the same failure.
        var payment = await _db.AssessPayments.FirstOrDefaultAsync(p => p.Id == paymentId, cancellationToken);
        if (payment is null || !payment.AmountMismatch || payment.Status == AssessPaymentStatus.Paid)
            return Result.Failure("This payment is not being held for review.");

        // The acceptance is logged as a warning with the reference and the reviewer, since it
        // overrides the amount check.
        _logger?.LogWarning("Assess payment {Reference} was accepted by {Reviewer} after an amount mismatch.",
            payment.Reference, reviewer);
        // The cleared flag is committed first. Then the reference and the stored total are passed
        // to ConfirmAsync, and its result is returned as is.
        payment.AmountMismatch = false;
        await _db.SaveChangesAsync(cancellationToken);

        return await ConfirmAsync(payment.Reference, payment.TotalMinor, cancellationToken);
    }

    /// <summary>
    /// Refunds a Paid payment within the given organisation. It withdraws every place, token,
    /// registration, booking or invoice the payment paid for, and debits the organiser's wallet.
    /// </summary>
    public async Task<Result<AssessPaymentRowDto>> RefundAsync(
        Guid organizationId, Guid paymentId, string by, CancellationToken cancellationToken = default)
    {
        // Matching on the organisation as well as the id means one organisation cannot refund
        // another's payment; a mismatch reads as not found.
        var payment = await _db.AssessPayments
            .FirstOrDefaultAsync(p => p.Id == paymentId && p.OrganizationId == organizationId, cancellationToken);
        if (payment is null) return Result<AssessPaymentRowDto>.Failure("Payment not found.");
        if (payment.Status != AssessPaymentStatus.Paid)
            return Result<AssessPaymentRowDto>.Failure("Only a payment that has been paid can be refunded.");

        var now = DateTimeOffset.UtcNow;
        payment.Status = AssessPaymentStatus.Refunded;
        payment.RefundedAt = now;
        // Names longer than 200 characters are cut to their first 200.
        payment.RefundedByName = by.Length <= 200 ? by : by[..200];
        payment.UpdatedAt = now;

        // The place goes back on sale.
        if (payment.CandidateId is { } candidateId)
        {
            // Revoking the candidate releases the seat. Every attempt not already voided also
            // loses its token hash, so no session opened through it can continue.
            var candidate = await _db.AssessCandidates.FirstOrDefaultAsync(c => c.Id == candidateId, cancellationToken);
            if (candidate != null)
                candidate.IsRevoked = true;

            var attempts = await _db.AssessAttempts
                .Where(a => a.CandidateId == candidateId && !a.IsVoided)
                .ToListAsync(cancellationToken);
            foreach (var attempt in attempts)
            {
                attempt.IsVoided = true;
                attempt.TokenHash = string.Empty;
            }
        }

        // ...and the token, so it cannot be used even if it is still in hand.
        if (payment.AttemptId is { } attemptId)
        {
            // The payment's own attempt is voided even when it has no candidate, or when the query
            // above did not cover it.
            var attempt = await _db.AssessAttempts.FirstOrDefaultAsync(a => a.Id == attemptId, cancellationToken);
            if (attempt != null)
            {
                attempt.IsVoided = true;
                attempt.TokenHash = string.Empty;
            }
        }

        if (payment.EventRegistrationId is { } eventRegId)
        {
            var registration = await _db.AssessEventRegistrations
                .Include(r => r.Event)
                .FirstOrDefaultAsync(r => r.Id == eventRegId, cancellationToken);
            // A registration that is already cancelled is left as it is. Otherwise the event's
            // Revision is raised so its changed registrations are marked.
            if (registration is not null && registration.Status != AssessRegistrationStatus.Cancelled)
            {
                registration.Status = AssessRegistrationStatus.Cancelled;
                registration.CancelledAt = now;
                if (registration.Event is not null) registration.Event.Revision++;
            }
        }
        if (payment.BookingId is { } refundedBookingId)
        {
            var booking = await _db.AssessBookings.FirstOrDefaultAsync(b => b.Id == refundedBookingId, cancellationToken);
            if (booking != null)
            {
                // The paid amount never goes below zero. For example, 5000 paid less 3000 refunded
                // leaves 2000, while 5000 less 6000 leaves 0.
                booking.PaidMinor = Math.Max(0, booking.PaidMinor - payment.AmountMinor);
                // Only a PendingPayment or Confirmed booking is cancelled; its hold is cleared and
                // its discounts are released. A Completed booking keeps its status and only has
                // its paid amount reduced.
                if (booking.Status is AssessBookingStatus.PendingPayment or AssessBookingStatus.Confirmed)
                {
                    booking.Status = AssessBookingStatus.CancelledByOrganiser;
                    booking.CancelledAt = now;
                    booking.CancelReason = "Refunded";
                    booking.HoldExpiresAt = null;
                    await AssessBookingDiscountService.ReleaseAsync(_db, booking.Id, cancellationToken);
                }
            }
        }
        // An invoice payment reopens its invoice through ReopenInvoiceAsync.
        if (payment.InvoiceId is { } invoiceId)
            await ReopenInvoiceAsync(invoiceId, payment, cancellationToken);

        // The money comes back out of the organiser's paid balance.
        _db.AssessWalletEntries.Add(new AssessWalletEntry
        {
            OrganizationId = organizationId,
            Kind = AssessWalletEntryKind.Refund,
            AmountMinor = -payment.CreditMinor,
            AvailableAt = now,
            PaymentId = payment.Id,
            IdempotencyKey = $"refund:{payment.Id}",
            Description = Trim($"Refunded: {payment.Name}"),
        });

        // The audit entry uses the shortened name and records the reference, the total and the
        // credit.
        AssessAudit.Record(_db, "payment.refunded",
            $"{payment.Name}'s payment of {AssessCurrency.Format(payment.TotalMinor, payment.Currency)} was refunded.",
            organizationId: organizationId, actorName: payment.RefundedByName,
            meta: new { reference = payment.Reference, total = payment.TotalMinor, credit = payment.CreditMinor });

        try
        {
            // Every change above is written in this one save, so a rejected save leaves the
            // payment, the bookings, the attempts and the wallet all as they were.
            await _db.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateException)
        {
            // A second request refunded it first; there is nothing left to refund.
            return Result<AssessPaymentRowDto>.Failure("This payment has already been refunded.");
        }

        // Unlike the receipt, this row shows the fee as charged, and OrganisationPaidFee is
        // returned next to it to tell who bore it.
        return Result<AssessPaymentRowDto>.Success(new AssessPaymentRowDto
        {
            Id = payment.Id,
            Name = payment.Name,
            Email = payment.Email,
            Phone = payment.Phone,
            AmountMajor = AssessMoney.ToMajor(payment.AmountMinor),
            FeeMajor = AssessMoney.ToMajor(payment.FeeMinor),
            TotalMajor = AssessMoney.ToMajor(payment.TotalMinor),
            CreditMajor = AssessMoney.ToMajor(payment.CreditMinor),
            OrganisationPaidFee = payment.OrganisationPaidFee,
            Status = payment.Status.ToString(),
            Reference = payment.Reference,
            CreatedAt = payment.CreatedAt,
            PaidAt = payment.PaidAt,
            PaidAfterClosing = payment.PaidAfterClosing,
            RefundedAt = payment.RefundedAt,
        });
    }

    /// <summary>
    /// Records when, and by whom, the organisation accepted the payment terms.
    /// The first acceptance stands.
    /// </summary>
    public async Task<Result> AcceptTermsAsync(Guid organizationId, string by, CancellationToken cancellationToken = default)
    {
        // Fails when the organisation does not exist; repeat calls after the first acceptance
        // succeed without changing anything.
        var organization = await _db.AssessOrganizations.FirstOrDefaultAsync(o => o.Id == organizationId, cancellationToken);
        if (organization is null) return Result.Failure("Organisation not found.");

        if (organization.PaymentTermsAcceptedAt is null)
        {
            organization.PaymentTermsAcceptedAt = DateTimeOffset.UtcNow;
            // The accepter's name is cut to 200 characters, as for refunds.
            organization.PaymentTermsAcceptedBy = by.Length <= 200 ? by : by[..200];
            organization.UpdatedAt = DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(cancellationToken);
        }

        return Result.Success();
    }
}

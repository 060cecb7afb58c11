using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Payments;

namespace RalleTo.Application.Assess;

/// <summary>
/// Creating a payment and confirming it once it is paid.
///
/// Confirming is the part that has to be right. A payment is confirmed from two places — the
/// customer coming back from the gateway and the verify hook — and they can both fire, more than
/// once. So confirming a payment that has already been marked paid does nothing, and the hook is
/// answered whether or not there was anything to do.
/// </summary>
public partial class AssessPaymentService : IAssessPaymentService
{
    /// <summary>
    /// Whether the sitting has room for one more candidate, by the rules of the mode that is
    /// going to charge them. Pending deposits count — they are holding a seat to pay for it.
    /// </summary>
    private async Task<string?> RoomAsync(AssessSitting sitting, CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow;

        var seats = await _db.AssessCandidates.CountAsync(c => c.SittingId == sitting.Id, cancellationToken);
        // Only deposits that have not expired hold a seat. Once ExpiresAt has passed, the place is
        // free again even if the status still reads Pending.
        var holding = await _db.AssessPayments.CountAsync(p =>
            p.SittingId == sitting.Id && p.Status == AssessPaymentStatus.Pending && p.ExpiresAt > now, cancellationToken);

        // Example: with 18 candidates and 2 live deposits, taken is 20, so a cap of 20 reports
        // full. The check is >=, because this is asking whether one more will fit.
        var taken = seats + holding;

        if (sitting.MaxResponses is { } cap && taken >= cap)
        {
            return "This sitting is full.";
        }

        // The plan's own per-sitting cap is a wall too — not waiting to the end of the month.
        var plan = await AssessEntitlements.ForAsync(_db, sitting.OrganizationId, cancellationToken);
        if (plan.MaxCandidatesPerSitting is { } perSittingCap && taken >= perSittingCap)
        {
            return "This sitting is full.";
        }

        // A plan that stops at a number of candidates a month stops charging rather than
        // charging an overage. Done at the payment's level, not per sitting, so two sittings
        // running at once cannot go past it together.
        if (plan is { IncludedSeatsPerMonth: > 0, OverageAllowed: false, Trial: false })
        {
            var used = await AssessCandidateService.SeatsUsedThisMonthAsync(_db, sitting.OrganizationId, cancellationToken);
            // Only BeforeForm deposits reserve a monthly seat, because they are the ones that
            // create a candidate when confirmed. Deposits in other modes do not count against the
            // allowance.
            var reserved = await _db.AssessPayments.CountAsync(p =>
                p.OrganizationId == sitting.OrganizationId &&
                p.Mode == AssessPaymentMode.BeforeForm &&
                p.Status == AssessPaymentStatus.Pending &&
                p.ExpiresAt > now, cancellationToken);

            // Example: an allowance of 50 with 48 used and 2 reserved stops new entries. The whole
            // organisation is counted here, not this sitting alone.
            if (used + reserved >= plan.IncludedSeatsPerMonth)
            {
                return "This organisation is not taking entries right now.";
            }
        }

        return null;
    }

    /// <remarks>
    /// paidAmountMinor is what the gateway says it took, in the currency it took it in.
    ///
    /// A payment whose amount or currency is not the one asked for is held for review, not
    /// confirmed.
    /// </remarks>
    public async Task<RalleTo.Application.Common.Result> ConfirmAsync(string reference, long paidAmountMinor, CancellationToken cancellationToken = default, string? paidCurrency = null)
    {
        var payment = await _db.AssessPayments
            .Include(p => p.Sitting)
            .FirstOrDefaultAsync(p => p.Reference == reference, cancellationToken);

        if (payment is null)
        {
            return RalleTo.Application.Common.Result.Failure("No payment has this reference.");
        }

        // Paid and Refunded both return success without touching anything, so a repeated hook or a
        // customer return is answered and changes nothing.
        switch (payment.Status)
        {
            case AssessPaymentStatus.Paid:
            case AssessPaymentStatus.Refunded:
                return RalleTo.Application.Common.Result.Success();
        }

        // Event tickets confirm their registration, not a sitting answer — they have no
        // attempt and no form. The amount-or-not-at-all rule still applies.
        if (payment.Mode == AssessPaymentMode.EventTicket)
        {
            return await ConfirmEventTicketAsync(payment, paidAmountMinor, paidCurrency, reference, cancellationToken);
        }

        // A booking slot, and a platform invoice. The same rule for all of them: a different amount is
        // held, not confirmed.
        if (payment.Mode == AssessPaymentMode.BookingPayment)
        {
            return await ConfirmBookingAsync(payment, paidAmountMinor, paidCurrency, reference, cancellationToken);
        }

        if (payment.Mode == AssessPaymentMode.InvoicePayment)
        {
            return await ConfirmInvoiceAsync(payment, paidAmountMinor, paidCurrency, reference, cancellationToken);
        }

        // Not the amount or not the currency asked for: hold it, for review.
        if (paidAmountMinor != payment.TotalMinor || CurrencyDiffers(payment, paidCurrency))
        {
            // The status stays Pending, so a later confirmation with the right amount can still go
            // through. The mismatch flag is not cleared on that path.
            payment.AmountMismatch = true;

            AssessAudit.Record(_db, "payment.held", "A payment did not match the amount asked for and is held for review.",
                organizationId: payment.OrganizationId, actorEmail: payment.Email, actorName: payment.Name, "Failed",
                meta: new { Reference = reference, Asked = payment.TotalMinor, Received = paidAmountMinor, AskedCurrency = payment.Currency, ReceivedCurrency = paidCurrency });

            await _db.SaveChangesAsync(cancellationToken);

            return RalleTo.Application.Common.Result.Failure("The amount paid does not match the amount asked for. It is being held for review.");
        }

        var now = DateTimeOffset.UtcNow;
        var sitting = payment.Sitting;

        // The payment has already failed the amount check at this point, but nothing has been
        // saved. Returning here leaves it Pending.
        if (sitting is null)
        {
            return RalleTo.Application.Common.Result.Failure("This payment has no sitting to confirm.");
        }

        payment.Status = AssessPaymentStatus.Paid;
        payment.PaidAt = now;
        payment.UpdatedAt = now;

        // A payment can land after the sitting has closed — the gateway confirmed late, or a
        // deposit sat unpaid. It is still confirmed, and marked as paid after closing.
        payment.PaidAfterClosing = sitting.DeletedAt is not null
            || AssessSittingService.EffectiveStatus(sitting.Status, sitting.OpensAt, sitting.ClosesAt, now) == "Closed";

        Guid? attemptToSubmit = null;
        string? seatCode = null;

        if (payment.Mode == AssessPaymentMode.BeforeForm)
        {
            // The code goes out now, and the form opens for them with it. Checked against the
            // codes already out before one is handed on.
            var codes = (await _db.AssessCandidates.AsNoTracking()
                .Where(c => c.SittingId == sitting.Id)
                .Select(c => c.SeatCode)
                .ToListAsync(cancellationToken)).ToHashSet();

            string code;
            do
            {
                code = AssessCodes.Generate(sitting.CodeLength, sitting.CodeStyle);
            }
            while (!codes.Add(code));

            var candidate = new AssessCandidate
            {
                SittingId = sitting.Id,
                Name = payment.Name,
                Email = payment.Email,
                Phone = payment.Phone,
                SeatCode = code,
                PaymentId = payment.Id
            };
            _db.AssessCandidates.Add(candidate);
            // This reads candidate.Id before the save, so it depends on the entity giving Id a
            // value when it is created rather than when the row is inserted.
            payment.CandidateId = candidate.Id;
            seatCode = code;
        }
        else
        {
            attemptToSubmit = payment.AttemptId;
        }

        // The audit row is part of the confirmation, not of the end of the day — an unauditable
        // confirmation is one we cannot prove happened.
        AssessAudit.Record(_db, "payment.paid", $"{payment.Name} paid {AssessCurrency.Format(payment.TotalMinor, payment.Currency)} for {sitting.Title}.",
            organizationId: payment.OrganizationId, actorEmail: payment.Email, actorName: payment.Name,
            meta: new { Reference = reference, SittingId = sitting.Id, payment.TotalMinor, payment.CreditMinor, payment.FeeMinor });

        // The credit goes to the wallet, available after a two-day hold.
        _db.AssessWalletEntries.Add(new AssessWalletEntry
        {
            OrganizationId = payment.OrganizationId,
            Kind = AssessWalletEntryKind.Sale,
            AmountMinor = payment.CreditMinor,
            AvailableAt = now.AddDays(AssessMoney.HoldDays),
            PaymentId = payment.Id,
            IdempotencyKey = $"sale:{payment.Id}",
            Description = Trim(sitting.Title + ": " + payment.Name)
        });

        try
        {
            await _db.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateException)
        {
            // The other path got here first, or a second gateway answer arrived. Confirming is
            // idempotent, and the answer already stands.
            return await SaveFailedAsync(payment.Id, cancellationToken);
        }

        // Submitting the attempt and sending email both happen after the save. A failure in either
        // leaves the payment confirmed.
        if (attemptToSubmit is { } attemptId)
        {
            await _sit.SubmitPaidAsync(attemptId, cancellationToken);
        }

        // The seat code goes out only once the payment is known to have cleared — it is what
        // opens the form, and people paste these from the email.
        if (seatCode is not null)
        {
            await SendSeatCodeEmailAsync(payment, sitting, seatCode, cancellationToken);
        }

        return RalleTo.Application.Common.Result.Success();
    }

    private async Task<RalleTo.Application.Common.Result> ConfirmEventTicketAsync(AssessPayment payment, long paidAmountMinor, string? paidCurrency, string reference, CancellationToken cancellationToken)
    {
        if (paidAmountMinor != payment.TotalMinor || CurrencyDiffers(payment, paidCurrency))
        {
            payment.AmountMismatch = true;

            AssessAudit.Record(_db, "payment.held", "A payment did not match the amount asked for and is held for review.",
                organizationId: payment.OrganizationId, actorEmail: payment.Email, actorName: payment.Name, "Failed",
                meta: new { Reference = reference, Asked = payment.TotalMinor, Received = paidAmountMinor, AskedCurrency = payment.Currency, ReceivedCurrency = paidCurrency });

            await _db.SaveChangesAsync(cancellationToken);

            return RalleTo.Application.Common.Result.Failure("The amount paid does not match the amount asked for. It is being held for review.");
        }

        var reg = payment.EventRegistrationId is { } regId
            ? await _db.AssessEventRegistrations.Include(r => r.Event).FirstOrDefaultAsync(r => r.Id == regId, cancellationToken)
            : null;

        if (reg is null)
        {
            return RalleTo.Application.Common.Result.Failure("This payment has no registration to confirm.");
        }

        var now = DateTimeOffset.UtcNow;
        payment.Status = AssessPaymentStatus.Paid;
        payment.PaidAt = now;
        payment.UpdatedAt = now;

        var ev = reg.Event;
        // With no end time, the start time is used. A cancelled or deleted event still confirms
        // the payment.
        payment.PaidAfterClosing = ev.DeletedAt is not null
            || ev.Status == AssessEventStatus.Cancelled
            || (ev.EndsAt ?? ev.StartsAt) < now;

        // A registration waiting on its payment becomes going — they have said
        // they will be there and paid the way they chose to pay.
        if (reg.Status is AssessRegistrationStatus.PendingPayment or AssessRegistrationStatus.Waitlisted)
        {
            reg.Status = AssessRegistrationStatus.Going;
        }

        AssessAudit.Record(_db, "payment.paid", $"{payment.Name} paid {AssessCurrency.Format(payment.TotalMinor, payment.Currency)} for {ev.Title}.",
            organizationId: payment.OrganizationId, actorEmail: payment.Email, actorName: payment.Name,
            meta: new { Reference = reference, EventId = ev.Id, payment.TotalMinor, payment.CreditMinor, payment.FeeMinor });

        _db.AssessWalletEntries.Add(new AssessWalletEntry
        {
            OrganizationId = payment.OrganizationId,
            Kind = AssessWalletEntryKind.Sale,
            AmountMinor = payment.CreditMinor,
            AvailableAt = now.AddDays(AssessMoney.HoldDays),
            PaymentId = payment.Id,
            IdempotencyKey = $"sale:{payment.Id}",
            Description = Trim(ev.Title + ": " + payment.Name)
        });

        try
        {
            await _db.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateException)
        {
            return await SaveFailedAsync(payment.Id, cancellationToken);
        }

        // The ticket goes out now the payment has cleared.
        if (_events is not null)
        {
            await _events.SendPaidTicketEmailAsync(reg.Id, cancellationToken);
        }

        return RalleTo.Application.Common.Result.Success();
    }

    /// <summary>
    /// A booking's payment, confirmed when the gateway says it cleared. The money goes to the
    /// wallet like any other sale, and the booking is confirmed.
    /// </summary>
    private async Task<RalleTo.Application.Common.Result> ConfirmBookingAsync(AssessPayment payment, long paidAmountMinor, string? paidCurrency, string reference, CancellationToken cancellationToken)
    {
        if (paidAmountMinor != payment.TotalMinor || CurrencyDiffers(payment, paidCurrency))
        {
            payment.AmountMismatch = true;

            AssessAudit.Record(_db, "payment.held", "A payment did not match the amount asked for and is held for review.",
                organizationId: payment.OrganizationId, actorEmail: payment.Email, actorName: payment.Name, "Failed",
                meta: new { Reference = reference, Asked = payment.TotalMinor, Received = paidAmountMinor, AskedCurrency = payment.Currency, ReceivedCurrency = paidCurrency });

            await _db.SaveChangesAsync(cancellationToken);

            return RalleTo.Application.Common.Result.Failure("The amount paid does not match the amount asked for. It is being held for review.");
        }

        var booking = payment.BookingId is { } bookingId
            ? await _db.AssessBookings.FirstOrDefaultAsync(b => b.Id == bookingId, cancellationToken)
            : null;

        if (booking is null)
        {
            return RalleTo.Application.Common.Result.Failure("This payment has no booking to confirm.");
        }

        var now = DateTimeOffset.UtcNow;
        payment.Status = AssessPaymentStatus.Paid;
        payment.PaidAt = now;
        payment.UpdatedAt = now;
        // PaidMinor adds AmountMinor, while the amount check compares TotalMinor and the wallet is
        // credited CreditMinor. These are three separate fields, so change them together or not at
        // all.
        booking.PaidMinor += payment.AmountMinor;

        if (booking.Status == AssessBookingStatus.PendingPayment)
        {
            booking.Status = AssessBookingStatus.Confirmed;
            booking.HoldExpiresAt = null;
        }
        else if (booking.Status == AssessBookingStatus.Expired)
        {
            // The hold had lapsed. Only honour it if the time is still free and has not gone;
            // otherwise the payment is marked as paid after closing.
            var stillBlocked =
                await _db.AssessBookings.AnyAsync(b => b.OrganizationId == booking.OrganizationId && b.Id != booking.Id
                    && b.BlockedUntil > booking.StartsAt && b.StartsAt < booking.BlockedUntil
                    && (b.Status == AssessBookingStatus.Confirmed || b.Status == AssessBookingStatus.Completed || b.Status == AssessBookingStatus.NoShow || (b.Status == AssessBookingStatus.PendingPayment && b.HoldExpiresAt > now)), cancellationToken)
                || await _db.AssessBookingBlocks.AnyAsync(b => b.OrganizationId == booking.OrganizationId && b.EndsAt > booking.StartsAt && b.StartsAt < booking.BlockedUntil, cancellationToken);

            // A booking that has already started is not confirmed, even if nothing else holds the
            // time. The payment is still marked paid, but the booking stays Expired and no
            // confirmation is sent.
            if (stillBlocked || booking.StartsAt < now)
            {
                payment.PaidAfterClosing = true;
            }
            else
            {
                booking.Status = AssessBookingStatus.Confirmed;

                // The hold lapsed and the discount with it; the time is free again, so it goes back on.
                foreach (var redemption in await _db.AssessBookingDiscountRedemptions
                    .Where(r => r.BookingId == booking.Id && r.ReversedAt != null).ToListAsync(cancellationToken))
                {
                    redemption.ReversedAt = null;
                }
            }
        }

        booking.UpdatedAt = now;

        AssessAudit.Record(_db, "payment.paid", $"{payment.Name} paid {AssessCurrency.Format(payment.TotalMinor, payment.Currency)} for booking {booking.Code}.",
            organizationId: payment.OrganizationId, actorEmail: payment.Email, actorName: payment.Name,
            meta: new { Reference = reference, BookingId = booking.Id, payment.TotalMinor, payment.CreditMinor, payment.FeeMinor });

        _db.AssessWalletEntries.Add(new AssessWalletEntry
        {
            OrganizationId = payment.OrganizationId,
            Kind = AssessWalletEntryKind.Sale,
            AmountMinor = payment.CreditMinor,
            AvailableAt = now.AddDays(AssessMoney.HoldDays),
            PaymentId = payment.Id,
            IdempotencyKey = $"sale:{payment.Id}",
            Description = Trim("Booking " + booking.Code + ": " + payment.Name)
        });

        try
        {
            await _db.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateException)
        {
            return await SaveFailedAsync(payment.Id, cancellationToken);
        }

        // The confirmation goes out now the payment has cleared.
        if (_bookings is not null && booking.Status == AssessBookingStatus.Confirmed)
        {
            await _bookings.SendPaidConfirmationAsync(booking.Id, cancellationToken);
        }

        return RalleTo.Application.Common.Result.Success();
    }

    private static bool CurrencyDiffers(AssessPayment payment, string? paidCurrency)
        => !string.IsNullOrWhiteSpace(paidCurrency) && !string.Equals(paidCurrency.Trim(), payment.Currency, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The cut is at 300 UTF-16 code units, so it can split a surrogate pair.
    /// </summary>
    private static string Trim(string text) => text.Length > 300 ? text[..300] : text;

    /// <summary>
    /// After a confirmation's save failed: its unsaved changes are dropped, and it counts as done only when another
    /// confirmation has already stored the payment as paid.
    /// </summary>
    private async Task<RalleTo.Application.Common.Result> SaveFailedAsync(Guid paymentId, CancellationToken cancellationToken)
    {
        _db.ChangeTracker.Clear();
        var stored = await _db.AssessPayments.AsNoTracking()
            .Where(p => p.Id == paymentId)
            .Select(p => p.Status)
            .FirstOrDefaultAsync(cancellationToken);
        return stored is AssessPaymentStatus.Paid or AssessPaymentStatus.Refunded
            ? RalleTo.Application.Common.Result.Success()
            : RalleTo.Application.Common.Result.Failure("This payment could not be confirmed right now.");
    }

    public async Task<SitOutcome<AssessReceiptDto>> ReceiptAsync(string receiptToken, CancellationToken cancellationToken = default)
    {
        // Tokens are stored as digests — hash the one from the page before comparing, or the
        // comparison is against a value that can never match.
        var hash = RalleTo.Application.Common.SecureCodeGenerator.Hash(receiptToken ?? string.Empty);

        var payment = await _db.AssessPayments
            .Include(p => p.Sitting).ThenInclude(s => s!.Organization)
            .FirstOrDefaultAsync(p => p.ReceiptTokenHash == hash, cancellationToken);

        if (payment is null)
        {
            return SitOutcome<AssessReceiptDto>.Fail(404, "We could not find this payment.");
        }

        // The gateway is asked when the receipt is looked at after an answer was due — the page
        // is opened on the way back, and we do not want it to show "Waiting" when the answer is
        // already there. Not asked on a payment that started seconds ago.
        if (payment.Status is AssessPaymentStatus.Pending or AssessPaymentStatus.Expired
            && DateTimeOffset.UtcNow - payment.CreatedAt > TimeSpan.FromSeconds(8))
        {
            // This can run ConfirmAsync on every receipt view while the payment is still pending.
            // That is only acceptable because confirming an already paid payment returns early and
            // a lost race is swallowed.
            var fresh = await (await _gateway.GetAsync(cancellationToken)).VerifyTransactionAsync(payment.Reference, cancellationToken);
            if (fresh.Success && fresh.AmountMinor is { } amount)
            {
                // The result is ignored, so a held mismatch still shows the receipt. The receipt
                // is built from the payment instance already loaded; any change ConfirmAsync makes
                // to it shows only if the context returns that same tracked instance.
                await ConfirmAsync(payment.Reference, amount, cancellationToken, fresh.Currency);
            }
            else if (payment.Status == AssessPaymentStatus.Pending
                && payment.ExpiresAt < DateTimeOffset.UtcNow
                && !string.Equals(fresh.Status, "ongoing", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(fresh.Status, "pending", StringComparison.OrdinalIgnoreCase))
            {
                // The payment expires only when the gateway has no success and does not say it is
                // still in progress. A transaction that is "ongoing" or "pending" keeps its
                // Pending status even after ExpiresAt.
                payment.Status = AssessPaymentStatus.Expired;
                await _db.SaveChangesAsync(cancellationToken);
            }
        }

        return SitOutcome<AssessReceiptDto>.Success(await ToReceiptAsync(payment, cancellationToken));
    }

    /// <summary>
    /// Finding a payment from its reference and the phone number it was made with. A phone
    /// number given with the 233 country code is read in its local form.
    /// </summary>
    public async Task<SitOutcome<AssessReceiptDto>> FindReceiptAsync(AssessFindReceiptRequest request, CancellationToken cancellationToken = default)
    {
        var reference = (request.Reference ?? string.Empty).Trim();
        var phone = new string((request.Phone ?? string.Empty).Where(char.IsDigit).ToArray());
        // Only a twelve-digit number beginning 233 is rewritten, so "233241234567" becomes
        // "0241234567". A shorter number that happens to start with 233 is left as typed, because
        // it may already be a local number.
        if (phone.StartsWith("233") && phone.Length == 12)
        {
            phone = "0" + phone[3..];
        }

        // An empty reference never queries the database. The phone must match the stored form
        // exactly, so numbers are compared as digits only, with 233 rewritten to a leading 0.
        var payment = reference.Length == 0
            ? null
            : await _db.AssessPayments
                .Include(p => p.Sitting).ThenInclude(s => s!.Organization)
                .FirstOrDefaultAsync(p => p.Reference == reference && p.Phone == phone, cancellationToken);

        return payment is null
            ? SitOutcome<AssessReceiptDto>.Fail(404, "We could not find a payment with those details.")
            : SitOutcome<AssessReceiptDto>.Success(await ToReceiptAsync(payment, cancellationToken));
    }
}

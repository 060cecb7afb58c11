using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Payments;

namespace RalleTo.Application.Assess;

/// <summary>Takes money on behalf of an organisation, and keeps its wallet straight.</summary>
public partial class AssessPaymentService : IAssessPaymentService
{
    public async Task<int> CheckPendingAsync(CancellationToken cancellationToken = default)
    {
        var now = DateTimeOffset.UtcNow;
        // Only the references, and under a cap.
        //
        // The take and the order are the whole point: a payment that is never confirmed can sit here for days, and an uncapped
        // query would re-verify every one of them with the gateway on every run. Anything past three days is no longer checked.
        var references = await _db.AssessPayments.AsNoTracking()
            .Where(p => (p.Status == AssessPaymentStatus.Pending || p.Status == AssessPaymentStatus.Expired)
                     && !p.AmountMismatch
                     && p.CreatedAt < now.AddMinutes(-5)
                     && p.CreatedAt > now.AddDays(-3))
            .OrderBy(p => p.CreatedAt)
            .Select(p => p.Reference)
            .Take(50)
            .ToListAsync(cancellationToken);

        // Returning here means the gateway is never fetched when there is nothing to check.
        if (references.Count == 0)
        {
            return 0;
        }

        var gateway = await _gateway.GetAsync(cancellationToken);
        var confirmed = 0;
        foreach (var reference in references)
        {
            var result = await gateway.VerifyTransactionAsync(reference, cancellationToken);
            // A confirmation is only attempted when the gateway reports success and gives an
            // amount. That amount is the one the gateway reports, not the stored one, so
            // ConfirmAsync can still catch a mismatch.
            var isConfirmed = result.Success && result.AmountMinor is { } amount
                ? (await ConfirmAsync(reference, amount, cancellationToken, result.Currency)).Succeeded
                : false;
            if (isConfirmed)
            {
                confirmed++;
            }
        }

        return confirmed;
    }

    public async Task ExpireAsync(CancellationToken cancellationToken = default)
    {
        var now = DateTimeOffset.UtcNow;

        // A pending payment is marked expired only half an hour after its link has run out, so a slow return from the
        // provider's page can still land. An unfinished attempt waiting for payment is kept for its own, separate hold.
        var stale = await _db.AssessPayments
            .Where(p => p.Status == AssessPaymentStatus.Pending && p.ExpiresAt < now.AddMinutes(-30))
            .ToListAsync(cancellationToken);
        // Expired payments stay within CheckPendingAsync's reach for three days from creation, so
        // one that was paid late can still be confirmed.
        foreach (var p in stale)
        {
            p.Status = AssessPaymentStatus.Expired;
        }

        var cutoff = now.Subtract(AssessMoney.HoldUnpaid);
        var dead = await _db.AssessAttempts
            .Where(a => a.AwaitingPayment && a.SubmittedAt == null && a.AwaitingPaymentSince < cutoff)
            .ToListAsync(cancellationToken);
        var deadIds = dead.Select(a => a.Id).ToList();
        // Attempts with a Paid payment are looked up in one query rather than once per attempt.
        // Payments that are still pending do not protect an attempt from removal.
        var paidFor = await _db.AssessPayments.Where(p => p.AttemptId != null && deadIds.Contains(p.AttemptId!.Value) && p.Status == AssessPaymentStatus.Paid)
            .Select(p => p.AttemptId!.Value).ToListAsync(cancellationToken);
        // Never take an attempt out from under money that has been paid for it — that one is left.
        _db.AssessAttempts.RemoveRange(dead.Where(a => !paidFor.Contains(a.Id)));

        // A registration still waiting for payment half an hour after a link would have run out is cancelled, so its seat is
        // free for someone else.
        var pendingCutoff = now.Subtract(AssessMoney.LinkLife).Subtract(TimeSpan.FromMinutes(30));
        // The cutoff is the link's life plus thirty minutes, measured from when the registration
        // was created. A registration older than that cannot still be waiting on a link that is
        // live.
        var stuck = await _db.AssessEventRegistrations
            .Where(r => r.Status == AssessRegistrationStatus.PendingPayment && r.CreatedAt < pendingCutoff)
            .ToListAsync(cancellationToken);
        foreach (var r in stuck)
        {
            r.Status = AssessRegistrationStatus.Cancelled;
            // CancelledAt is the time this run started, not the moment the link ran out.
            r.CancelledAt = now;
        }

        // Nothing is saved when no payment, attempt or registration changed, so a quiet run costs
        // only the three reads.
        if (stale.Count > 0 || dead.Count > 0 || stuck.Count > 0)
        {
            await _db.SaveChangesAsync(cancellationToken);
        }
    }

    public Task<SitOutcome<AssessPayStartedDto>> StartInvoiceAsync(Guid invoiceId, CancellationToken cancellationToken = default)
        => StartInvoiceAsync(invoiceId, null, cancellationToken);

    /// <summary>
    /// The pure rule for how much may be paid now, against what a payment is checked to be — kept pure
    /// so it can be tested on its own, and so a gateway is never called with a figure we had already decided was wrong.
    /// </summary>
    /// <remarks>
    /// <para>
    /// "No figure" means the balance in full.
    /// </para>
    /// <para>
    /// A smaller figure is refused when the invoice does not allow part payment or cannot be split, when it is below the
    /// least that may be paid now, or when it is above the most that still leaves a payable rest.
    /// </para>
    /// </remarks>
    private static (long Amount, string? Error, int Status) ChooseInvoiceAmount(AssessInvoice invoice, long? requested)
    {
        var remaining = invoice.TotalMinor - invoice.PaidMinor;
        // Zero or less covers both a settled invoice and one that has been overpaid.
        if (remaining <= 0)
        {
            return (0, "This invoice has nothing left to pay.", 409);
        }

        // Paying exactly the balance is always allowed, even when part payment is off or the
        // balance cannot be split. The partial-payment rules only apply to a smaller or larger
        // figure.
        if (requested is null || requested == remaining)
        {
            return (remaining, null, 200);
        }

        var rules = AssessCurrency.ForCode(invoice.Currency);
        // PartialRange decides from the remaining balance and the currency's rules whether the
        // balance can be split, and between which bounds. A requested figure outside those bounds
        // is refused before any gateway call.
        var (canSplit, minimum, maximum) = AssessInvoiceService.PartialRange(remaining, rules);
        if (!invoice.AllowPartialPayments || !canSplit)
        {
            return (0, "This invoice has to be paid in full.", 409);
        }

        if (requested < minimum)
        {
            return (0, $"The least you can pay now is {AssessCurrency.Format(minimum, invoice.Currency)}.", 400);
        }

        if (requested > maximum)
        {
            return (0, $"Pay the full {AssessCurrency.Format(remaining, invoice.Currency)}, or no more than {AssessCurrency.Format(maximum, invoice.Currency)} so the rest can still be paid.", 400);
        }

        return (requested.Value, null, 200);
    }

    public async Task<SitOutcome<InvoiceQuoteDto>> QuoteInvoiceAsync(Guid invoiceId, long? amountMinor, CancellationToken cancellationToken = default)
    {
        var invoice = await _db.AssessInvoices.AsNoTracking().FirstOrDefaultAsync(i => i.Id == invoiceId, cancellationToken);
        if (invoice is null || invoice.Status is not (AssessInvoiceStatus.Sent or AssessInvoiceStatus.PartiallyPaid))
        {
            return SitOutcome<InvoiceQuoteDto>.Fail(404, "We could not find an invoice waiting to be paid.");
        }

        var (amount, error, status) = ChooseInvoiceAmount(invoice, amountMinor);
        if (error is not null)
        {
            return SitOutcome<InvoiceQuoteDto>.Fail(status, error);
        }

        // The same maths StartInvoiceAsync runs, so the page is shown exactly what is about to be charged.
        var (total, fee, _) = AssessMoney.Split(amount, false);
        // RemainingMinor is what would be left once this payment lands. For example, a total of
        // 10000 with 4000 paid and an amount of 2500 leaves 3500. The fee is not part of this
        // figure.
        return SitOutcome<InvoiceQuoteDto>.Success(new InvoiceQuoteDto
        {
            AmountMinor = amount,
            FeeMinor = fee,
            TotalMinor = total,
            RemainingMinor = invoice.TotalMinor - invoice.PaidMinor - amount,
        });
    }

    public async Task<SitOutcome<AssessPayStartedDto>> StartInvoiceAsync(Guid invoiceId, long? requested, CancellationToken cancellationToken = default)
    {
        // Without an invoice service there is no callback URL to build, so the request is refused
        // before anything is read or written.
        if (_invoices is null)
        {
            return SitOutcome<AssessPayStartedDto>.Fail(503, "Invoices are not available right now.");
        }

        var invoice = await _db.AssessInvoices.Include(i => i.Organization).ThenInclude(o => o.AssessPlan).FirstOrDefaultAsync(i => i.Id == invoiceId, cancellationToken);
        if (invoice is null || invoice.Status is not (AssessInvoiceStatus.Sent or AssessInvoiceStatus.PartiallyPaid))
        {
            return SitOutcome<AssessPayStartedDto>.Fail(404, "We could not find an invoice waiting to be paid.");
        }

        var org = invoice.Organization;
        // Online payment needs both the payments entitlement and accepted payment terms. Either
        // one missing refuses the payment before any amount is worked out.
        if (!(await AssessEntitlements.ForOrgAsync(_db, org, cancellationToken)).Payments || org.PaymentTermsAcceptedAt is null)
        {
            return SitOutcome<AssessPayStartedDto>.Fail(409, "This organisation is not taking online payments right now. Please pay them directly.");
        }

        var (amount, error, status) = ChooseInvoiceAmount(invoice, requested);
        if (error is not null)
        {
            return SitOutcome<AssessPayStartedDto>.Fail(status, error);
        }

        var now = DateTimeOffset.UtcNow;
        // At most three unexpired pending payments are allowed per invoice at once. Pending
        // payments whose link has run out no longer count, even before ExpireAsync has marked
        // them.
        if (await _db.AssessPayments.CountAsync(
            p => p.InvoiceId == invoice.Id && p.Status == AssessPaymentStatus.Pending && p.ExpiresAt > now, cancellationToken) >= MaxPendingPerInvoice)
        {
            return SitOutcome<AssessPayStartedDto>.Fail(429, "Several payments for this invoice are already in progress. Please wait a few minutes and try again.");
        }

        var (total, fee, credit) = AssessMoney.Split(amount, false);
        // The token is 24 random bytes written as 48 lowercase hex characters. Only its hash is
        // stored. The plain token travels in the callback URL and in the returned DTO, so after
        // this point it can be checked but not recovered.
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        var payment = new AssessPayment
        {
            OrganizationId = invoice.OrganizationId,
            InvoiceId = invoice.Id,
            Mode = AssessPaymentMode.InvoicePayment,
            Name = invoice.Name,
            Email = invoice.Email,
            Phone = invoice.Phone ?? string.Empty,
            AmountMinor = amount,
            FeeMinor = fee,
            TotalMinor = total,
            CreditMinor = credit,
            OrganisationPaidFee = false,
            Currency = invoice.Currency,
            Reference = "ASP" + Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant(),
            ReceiptTokenHash = SecureCodeGenerator.Hash(token),
            ExpiresAt = now.Add(AssessMoney.LinkLife),
        };

        // The payment is saved before the provider is called. The row, with its reference,
        // therefore exists before the provider can send anyone back, and a later confirmation or
        // recheck can always find it.
        _db.AssessPayments.Add(payment);
        await _db.SaveChangesAsync(cancellationToken);

        var gateway = await _gateway.GetAsync(cancellationToken);
        var result = await gateway.InitializeTransactionAsync(new PaymentInitializeRequest
        {
            Email = payment.Email,
            Reference = payment.Reference,
            AmountMinor = payment.TotalMinor,
            Metadata = new Dictionary<string, string>
            {
                ["paymentType"] = InvoicePaymentType,
                ["organizationId"] = payment.OrganizationId.ToString(),
                ["paymentId"] = payment.Id.ToString(),
            },
            CallbackUrl = _invoices.BuildInvoiceUrl(invoice.Id) + "/paid/" + token,
            Currency = payment.Currency,
        }, cancellationToken);

        // A failed start is marked Failed, not left as Pending. Failed payments are not counted
        // towards the limit of three in progress, and CheckPendingAsync never rechecks them.
        if (!result.Success || string.IsNullOrWhiteSpace(result.PaymentUrl))
        {
            payment.Status = AssessPaymentStatus.Failed;
            await _db.SaveChangesAsync(cancellationToken);
            return SitOutcome<AssessPayStartedDto>.Fail(502, "We could not reach the payment provider. Please try again in a moment.");
        }

        payment.PaymentUrl = result.PaymentUrl;
        await _db.SaveChangesAsync(cancellationToken);
        return SitOutcome<AssessPayStartedDto>.Success(new AssessPayStartedDto { PaymentUrl = result.PaymentUrl, ReceiptToken = token });
    }

    private async Task<Result> ConfirmInvoiceAsync(AssessPayment payment, long paidAmountMinor, string? paidCurrency, string reference, CancellationToken cancellationToken)
    {
        // The check is against TotalMinor, the charge plus fee that was sent to the provider, not
        // against AmountMinor. A mismatched currency counts as a mismatch too. Setting
        // AmountMismatch takes the payment out of CheckPendingAsync, so a held payment is not
        // re-verified on every run. Its status stays as it was.
        if (paidAmountMinor != payment.TotalMinor || CurrencyDiffers(payment, paidCurrency))
        {
            payment.AmountMismatch = true;
            AssessAudit.Record(_db, "payment.held", "A payment did not match the amount asked for and is held for review.",
                organizationId: payment.OrganizationId, actorEmail: payment.Email, actorName: payment.Name,
                outcome: "Failed", subjectCountry: "GH", meta: new { reference, expected = payment.TotalMinor, paid = paidAmountMinor, expectedCur = payment.Currency, paidCur = paidCurrency });
            await _db.SaveChangesAsync(cancellationToken);
            return Result.Failure("The amount paid does not match the amount asked for. It is being held for review.");
        }

        var invoice = payment.InvoiceId is { } id
            ? await _db.AssessInvoices.FirstOrDefaultAsync(i => i.Id == id, cancellationToken)
            : null;
        // A payment with no invoice, or whose invoice has gone, is left as it was. It is not
        // marked paid, and the wallet is not credited.
        if (invoice is null)
        {
            return Result.Failure("This payment has no invoice to confirm.");
        }

        var now = DateTimeOffset.UtcNow;
        payment.Status = AssessPaymentStatus.Paid;
        payment.PaidAt = now;
        payment.UpdatedAt = now;

        var remaining = invoice.TotalMinor - invoice.PaidMinor;
        if (invoice.Status == AssessInvoiceStatus.Void || payment.AmountMinor > remaining)
        {
            // Paid, and the organisation was still credited — held for an admin, who can refund, rather than left unnoticed.
            payment.PaidAfterClosing = true;
        }

        // A void invoice keeps its figures, but the wallet entry below is still added. The payment
        // is marked PaidAfterClosing above, so an admin can see it.
        if (invoice.Status != AssessInvoiceStatus.Void)
        {
            invoice.PaidMinor += payment.AmountMinor;
            // An invoice overpaid by a confirmation that arrives late is still marked Paid. For
            // example, a total of 10000 with 9000 already paid, plus a payment of 3000, gives
            // PaidMinor 12000 and status Paid.
            if (invoice.PaidMinor >= invoice.TotalMinor)
            {
                invoice.Status = AssessInvoiceStatus.Paid;
                invoice.PaidAt = now;
            }
            else
            {
                invoice.Status = AssessInvoiceStatus.PartiallyPaid;
            }

            invoice.UpdatedAt = now;
        }

        AssessAudit.Record(_db, "payment.paid", $"{payment.Name} paid {AssessCurrency.Format(payment.TotalMinor, payment.Currency)} for invoice {AssessInvoiceService.Reference(invoice.Number)}.",
            organizationId: payment.OrganizationId, actorEmail: payment.Email, actorName: payment.Name,
            outcome: "Success", subjectCountry: "GH", meta: new { reference, invoiceId = invoice.Id, paid = payment.TotalMinor, credit = payment.CreditMinor, fee = payment.FeeMinor });

        // The organisation is credited with CreditMinor, not the amount paid, and the credit only
        // becomes available two days after confirmation. The idempotency key is what makes a
        // second confirmation fail on save instead of adding a second credit.
        _db.AssessWalletEntries.Add(new AssessWalletEntry
        {
            OrganizationId = payment.OrganizationId,
            Kind = AssessWalletEntryKind.Sale,
            AmountMinor = payment.CreditMinor,
            AvailableAt = now.AddDays(AssessMoney.HoldDays),
            PaymentId = payment.Id,
            IdempotencyKey = $"sale:{payment.Id}",
            Description = Trim("Invoice " + AssessInvoiceService.Reference(invoice.Number) + ": " + payment.Name),
        });

        try
        {
            await _db.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateException)
        {
            // Another attempt to confirm this one may have got there first, or the save failed for another reason. The sale
            // entry has the same idempotency key, so there is exactly one credit.
            return await SaveFailedAsync(payment.Id, cancellationToken);
        }

        return Result.Success();
    }

    /// <summary>Takes a paid charge off an invoice's running total, and reopens the invoice if it had been settled.</summary>
    private async Task ReopenInvoiceAsync(Guid invoiceId, AssessPayment payment, CancellationToken cancellationToken)
    {
        var invoice = await _db.AssessInvoices.FirstOrDefaultAsync(i => i.Id == invoiceId, cancellationToken);
        // A void invoice is left untouched, in the same way that confirmation leaves it untouched.
        if (invoice is null || invoice.Status == AssessInvoiceStatus.Void)
        {
            return;
        }

        // This is clamped at zero so that taking off more than was recorded never leaves a
        // negative total. For example, PaidMinor 2000 minus a charge of 3000 gives 0 and status
        // Open. PaidAt is cleared first and set again only if the invoice is still fully paid
        // after the subtraction.
        invoice.PaidMinor = Math.Max(0, invoice.PaidMinor - payment.AmountMinor);
        invoice.PaidAt = null;
        invoice.Status = invoice.PaidMinor >= invoice.TotalMinor
            ? AssessInvoiceStatus.Paid
            : invoice.PaidMinor > 0 ? AssessInvoiceStatus.PartiallyPaid : AssessInvoiceStatus.Sent;
        if (invoice.Status == AssessInvoiceStatus.Paid)
        {
            invoice.PaidAt = DateTimeOffset.UtcNow;
        }

        invoice.UpdatedAt = DateTimeOffset.UtcNow;
    }


    /// <summary>The receipt for an invoice payment, in the shape the success page already draws — nothing attends one, so the timing block drops out.</summary>
    private async Task<AssessReceiptDto> ToInvoiceReceiptAsync(AssessPayment payment, CancellationToken cancellationToken)
    {
        // The invoice is read without tracking, so building a receipt never adds changes to a
        // later save. If the invoice is missing, the receipt shows empty text in place of the
        // number and organisation.
        var invoice = payment.InvoiceId is { } id
            ? await _db.AssessInvoices.AsNoTracking().Include(i => i.Organization).FirstOrDefaultAsync(i => i.Id == id, cancellationToken)
            : null;
        var number = invoice is null ? string.Empty : AssessInvoiceService.Reference(invoice.Number);
        return new AssessReceiptDto
        {
            Status = payment.Status.ToString(),
            Kind = "Invoice",
            Mode = payment.Mode.ToString(),
            SittingTitle = number,
            OrganisationName = invoice?.Organization.Name ?? string.Empty,
            OrganisationSlug = invoice?.Organization.Slug ?? string.Empty,
            Name = payment.Name,
            Reference = payment.Reference,
            AmountMajor = AssessMoney.ToMajor(payment.AmountMinor),
            FeeMajor = payment.OrganisationPaidFee ? 0m : AssessMoney.ToMajor(payment.FeeMinor),
            TotalMajor = AssessMoney.ToMajor(payment.TotalMinor),
            Currency = payment.Currency,
            PaidAt = payment.PaidAt,
            Code = number,
        };
    }

    /// <summary>
    /// Says, to everyone who can look at this organisation's finances, that its payout account has changed.
    /// </summary>
    /// <remarks>
    /// The one move that turns a stolen login into stolen money is changing where the money goes.
    /// </remarks>
    private async Task AlertPayoutChangedAsync(Guid organizationId, string bankName, string number, CancellationToken cancellationToken)
        => await AlertManagersAsync(organizationId,
            "Your payout account was changed",
            $"The place your money is paid to was changed to {bankName} ending {number[^Math.Min(4, number.Length)..]}. For your protection, money cannot be withdrawn to the new account for {(int)HoldAfterPayoutChange.TotalHours} hours.",
            cancellationToken);
}

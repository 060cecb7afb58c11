/*
 * Records the money side of an organisation's wallet: refunds returned by hand, payout accounts,
 * withdrawal requests and their review. Wallet balances come from summing AssessWalletEntries
 * rather than from a stored figure, so a request writes a negative Withdrawal entry and a
 * rejection writes a matching positive WithdrawalReversal entry. Payout accounts are confirmed
 * with the Paystack gateway in Ghana and taken as entered elsewhere, and changing an existing
 * destination starts a waiting period that RequestWithdrawalAsync enforces. Each mutating method
 * stages its entity changes and an AssessAudit record, then commits them with one SaveChangesAsync
 * before sending any alerts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;
using EvvoRix.Payments;

namespace RalleTo.Application.Assess;

public partial class AssessPaymentService
{
    /// <summary>
    /// Records that the money behind a refund was put back into the account by hand, with the
    /// reference of the transfer. Paystack is not told, because some of these refunds were not
    /// originated by it; refusing when the original was not there is exactly what stranded them.
    /// </summary>
    public async Task<Result<AssessRefundDto>> MarkRefundReturnedAsync(
        Guid paymentId, string reference, string? reviewer, CancellationToken cancellationToken = default)
    {
        // A null or blank reference becomes an empty string here, so both cases fail with the same
        // message instead of throwing.
        var transfer = (reference ?? string.Empty).Trim();
        if (transfer.Length == 0)
            return Result<AssessRefundDto>.Failure("Enter the reference of the transfer that returned the money.");

        // Only payments already in the Refunded status qualify, so an unknown id and a payment
        // that was never refunded both end in "Refund not found."
        var payment = await _db.AssessPayments.FirstOrDefaultAsync(
            p => p.Id == paymentId && p.Status == AssessPaymentStatus.Refunded, cancellationToken);
        if (payment is null)
            return Result<AssessRefundDto>.Failure("Refund not found.");

        // A set RefundReturnReference marks the refund as already returned, which makes a second
        // call for the same payment fail instead of overwriting the first transfer reference and
        // timestamp.
        if (payment.RefundReturnReference is not null)
            return Result<AssessRefundDto>.Failure("This refund has already been returned to the payer.");

        payment.RefundReturnedAt = DateTimeOffset.UtcNow;
        // The stored reference is capped at 100 characters; a 120-character reference keeps only
        // its first 100, and the audit record then carries the shortened value.
        payment.RefundReturnReference = transfer.Length <= 100
            ? transfer
            : transfer[..100];
        payment.UpdatedAt = DateTimeOffset.UtcNow;

        AssessAudit.Record(_db, "refund.returned", $"{AssessCurrency.Format(payment.TotalMinor, payment.Currency)} was returned to {payment.Name}.", payment.OrganizationId, reviewer, null, "Success", "GH", null,
                            new { payment.Reference, Transfer = payment.RefundReturnReference });

        await _db.SaveChangesAsync(cancellationToken);
        // The result is rebuilt from RefundsAsync after saving, so the caller sees the refund in
        // the same shape as the refund list, with the new return fields filled in.
        return Result<AssessRefundDto>.Success((await RefundsAsync(null, cancellationToken)).First(r => r.PaymentId == paymentId));
    }

    private async Task<(long Earned, long Held)> TotalsAsync(Guid organizationId, DateTimeOffset now, CancellationToken cancellationToken)
    {
        // Every entry kind counts toward earned, so withdrawals (negative) and reversals
        // (positive) are already netted in; an organisation with no entries sums to null, which
        // becomes 0.
        var earned = await _db.AssessWalletEntries
            .Where(e => e.OrganizationId == organizationId)
            .SumAsync(e => (long?)e.AmountMinor, cancellationToken) ?? 0;
        // Only sales whose AvailableAt is still in the future are held. Example: a cleared sale of
        // 500, a sale of 300 that clears tomorrow and a withdrawal of -200 give earned 600 and
        // held 300, so 300 is available.
        var held = await _db.AssessWalletEntries
            .Where(e => e.OrganizationId == organizationId && e.Kind == AssessWalletEntryKind.Sale && e.AvailableAt > now)
            .SumAsync(e => (long?)e.AmountMinor, cancellationToken) ?? 0;
        return (earned, held);
    }

    /// <summary>
    /// The networks and banks a payout account may be set up against, in Paystack's own names.
    /// </summary>
    public async Task<IReadOnlyList<AssessBankDto>> BanksAsync(string? kind, CancellationToken cancellationToken = default)
    {
        var gateway = await _gateway.GetAsync(cancellationToken);
        // Only "Bank" in any letter case selects the "ghipss" list; null, empty or any other kind
        // falls back to "mobile_money".
        var type = string.Equals(kind, "Bank", StringComparison.OrdinalIgnoreCase) ? "ghipss" : "mobile_money";
        var banks = await gateway.ListBanksAsync(type, cancellationToken);
        // Banks are sorted by name so the list reads in a stable order whatever order the gateway
        // returns.
        return banks.Select(b => new AssessBankDto { Name = b.Name, Code = b.Code }).OrderBy(b => b.Name).ToList();
    }

    /// <summary>
    /// Sets where an organisation's withdrawals go, after confirming the number with Paystack and
    /// reading back the name on it so the user can recognise their own account before saving it.
    /// </summary>
    public async Task<Result<AssessPayoutAccountDto>> SavePayoutAccountAsync(Guid organizationId, SaveAssessPayoutAccountRequest request, CancellationToken cancellationToken = default)
    {
        // The country comes from the organisation row; if no row matches, country is null and the
        // IsGhana check decides which path that takes.
        var country = await _db.AssessOrganizations.AsNoTracking()
            .Where(o => o.Id == organizationId).Select(o => o.Country).FirstOrDefaultAsync(cancellationToken);

        // Outside Ghana there is no Paystack account resolution, so the account is taken as
        // entered and kept for follow up by an administrator.
        if (!AssessPhone.IsGhana(country))
            return await SaveManualPayoutAccountAsync(organizationId, country, request, cancellationToken);

        // Any kind other than "Bank" in any letter case is saved as mobile money, matching the
        // list chosen in BanksAsync.
        var kind = string.Equals(request.Kind, "Bank", StringComparison.OrdinalIgnoreCase)
            ? AssessPayoutAccountKind.Bank
            : AssessPayoutAccountKind.MobileMoney;

        // Only digits are kept, so "024-123 4567" becomes "0241234567" (10 digits) and passes the
        // 8 to 20 length check.
        var number = new string((request.AccountNumber ?? string.Empty).Where(char.IsDigit).ToArray());
        if (string.IsNullOrWhiteSpace(request.BankCode) || number.Length is < 8 or > 20)
            return Result<AssessPayoutAccountDto>.Failure("Choose the network or bank and enter the account number.");

        var gateway = await _gateway.GetAsync(cancellationToken);
        // The account name shown and stored comes only from the gateway's answer, never from the
        // request, so a failed or nameless resolution stops the save before anything is written.
        var resolved = await gateway.ResolveAccountAsync(request.BankCode, number, cancellationToken);
        if (!resolved.Success || string.IsNullOrWhiteSpace(resolved.AccountName))
            return Result<AssessPayoutAccountDto>.Failure("We could not confirm that account. Check the number and the network or bank.");

        var banks = await gateway.ListBanksAsync(kind == AssessPayoutAccountKind.Bank ? "ghipss" : "mobile_money", cancellationToken);
        // If the chosen code is missing from the gateway's list, the code itself is stored as the
        // bank name so the field is never empty.
        var bankName = banks.FirstOrDefault(b => b.Code == request.BankCode)?.Name ?? request.BankCode;

        // One payout account row is kept per organisation; saving again updates that row in place
        // rather than adding another.
        var account = await _db.AssessPayoutAccounts.FirstOrDefaultAsync(a => a.OrganizationId == organizationId, cancellationToken);
        var isNewAccount = account is not null;
        if (account is null)
        {
            account = new AssessPayoutAccount { OrganizationId = organizationId };
            _db.AssessPayoutAccounts.Add(account);
        }
        // moved can only be true when a row was found, so a first-time save never starts the
        // waiting period or sends the change alert; an existing row counts as moved when its kind,
        // bank code or account number differs, while a changed name alone does not.
        var moved = isNewAccount
                    && (account.Kind != kind || account.BankCode != request.BankCode || account.AccountNumber != number);

        account.Kind = kind;
        account.BankCode = request.BankCode;
        account.BankName = bankName;
        account.AccountNumber = number;
        account.AccountName = resolved.AccountName;
        account.UpdatedAt = DateTimeOffset.UtcNow;
        if (moved)
            account.DestinationChangedAt = DateTimeOffset.UtcNow;

        // number[^4..] is safe here because the length check above guarantees at least 8 digits;
        // only the last four reach the audit text and data.
        AssessAudit.Record(_db, "payout.saved", $"Payout account set to {bankName} ending {number[^4..]}.", organizationId, null, null, "Success", "GH", null,
                            new { Kind = kind.ToString(), request.BankCode, AccountMask = number[^4..], moved });

        await _db.SaveChangesAsync(cancellationToken);
        // The change alert goes out only after the save succeeds, so managers are not told about a
        // destination that was never stored.
        if (moved)
            await AlertPayoutChangedAsync(organizationId, bankName, number, cancellationToken);
        return Result<AssessPayoutAccountDto>.Success(
            new AssessPayoutAccountDto { Kind = account.Kind.ToString(), BankCode = account.BankCode, BankName = account.BankName, AccountNumber = account.AccountNumber, AccountName = account.AccountName });
    }

    /// <summary>
    /// For organisations outside Ghana. Paystack cannot resolve these accounts, so the bank,
    /// the name on the account and the account number are taken as entered and kept against the
    /// organisation for the payout to be made by hand against the wallet.
    /// </summary>
    private async Task<Result<AssessPayoutAccountDto>> SaveManualPayoutAccountAsync(Guid organizationId, string? country, SaveAssessPayoutAccountRequest request, CancellationToken cancellationToken)
    {
        var bankName = (request.BankName ?? string.Empty).Trim();
        var accountName = (request.AccountName ?? string.Empty).Trim();
        // Letters are kept as well as digits so account formats such as IBANs survive, with spaces
        // and punctuation removed; the 6 to 34 limit bounds the cleaned value.
        var number = new string((request.AccountNumber ?? string.Empty).Where(char.IsLetterOrDigit).ToArray());

        if (bankName.Length is < 2 or > 100
            || accountName.Length is < 2 or > 100
            || number.Length is < 6 or > 34)
            return Result<AssessPayoutAccountDto>.Failure("Enter the bank name, the name on the account and the account number.");

        var account = await _db.AssessPayoutAccounts.FirstOrDefaultAsync(a => a.OrganizationId == organizationId, cancellationToken);
        var isNewAccount = account is not null;
        if (account is null)
        {
            account = new AssessPayoutAccount { OrganizationId = organizationId };
            _db.AssessPayoutAccounts.Add(account);
        }
        // Manual accounts are always stored as Bank with an empty BankCode, so moving from a
        // resolved Ghana account, or changing the cleaned number, counts as a destination change.
        var moved = isNewAccount
                    && (account.Kind != AssessPayoutAccountKind.Bank || account.BankCode != string.Empty || account.AccountNumber != number);

        account.Kind = AssessPayoutAccountKind.Bank;
        account.BankCode = string.Empty;
        account.BankName = bankName;
        account.AccountNumber = number;
        account.AccountName = accountName;
        account.UpdatedAt = DateTimeOffset.UtcNow;
        if (moved)
            account.DestinationChangedAt = DateTimeOffset.UtcNow;

        // The audit country comes from the organisation's own country rather than the fixed "GH"
        // used on the resolved path, and Manual = true marks accounts that were not confirmed with
        // Paystack.
        AssessAudit.Record(_db, "payout.saved", $"Payout account set to {bankName} ending {number[^4..]}.", organizationId, null, null, "Success", AssessPhone.NormaliseCountry(country), null,
                            new { Kind = "Bank", Manual = true, AccountMask = number[^4..], moved });

        await _db.SaveChangesAsync(cancellationToken);
        if (moved)
            await AlertPayoutChangedAsync(organizationId, bankName, number, cancellationToken);
        return Result<AssessPayoutAccountDto>.Success(
            new AssessPayoutAccountDto { Kind = account.Kind.ToString(), BankCode = account.BankCode, BankName = account.BankName, AccountNumber = account.AccountNumber, AccountName = account.AccountName });
    }

    /// <summary>
    /// Asks for money to be sent out. The amount is checked against what is available and taken
    /// out of the wallet until the request is reviewed.
    /// </summary>
    public async Task<Result<AssessWithdrawalDto>> RequestWithdrawalAsync(Guid organizationId, Guid userId, string userName, decimal amount, CancellationToken cancellationToken = default)
    {
        var currency = await AssessCurrency.ForOrganizationAsync(_db, organizationId, cancellationToken);

        // The check runs on the converted minor amount, so the minimum is compared in the same
        // units the wallet entries use.
        var minor = AssessMoney.ToMinor(amount);
        if (minor < currency.MinWithdrawalMinor)
            return Result<AssessWithdrawalDto>.Failure($"The smallest withdrawal is {currency.Code} {AssessMoney.ToMajor(currency.MinWithdrawalMinor):#,0.##}.");

        // The account is read without tracking, and its details are copied onto the withdrawal
        // below, so a later change to the payout account does not alter where an earlier request
        // goes.
        var account = await _db.AssessPayoutAccounts.AsNoTracking().FirstOrDefaultAsync(a => a.OrganizationId == organizationId, cancellationToken);
        if (account is null)
            return Result<AssessWithdrawalDto>.Failure("Add a payout account first.");

        // While the waiting period after a destination change runs, any amount is refused; once
        // now reaches changedAt plus HoldAfterPayoutChange, requests pass this check again.
        if (account.DestinationChangedAt is { } changedAt && DateTimeOffset.UtcNow < changedAt + HoldAfterPayoutChange)
        {
            var releasesAt = changedAt + HoldAfterPayoutChange;
            return Result<AssessWithdrawalDto>.Failure($"You changed your payout account recently. For your protection you can withdraw to the new account from {releasesAt:d MMM yyyy HH:mm} UTC.");
        }

        var now = DateTimeOffset.UtcNow;
        var (earned, held) = await TotalsAsync(organizationId, now, cancellationToken);
        // Math.Max keeps available at zero when held exceeds the netted total, so the comparison
        // below never works against a negative figure.
        var available = Math.Max(0L, earned - held);
        if (minor > available)
            return Result<AssessWithdrawalDto>.Failure("That is more than is available to withdraw. Money from a payment can be withdrawn two days after it was paid.");

        var withdrawal = new AssessWithdrawal
        {
            OrganizationId = organizationId,
            AmountMinor = minor,
            Kind = account.Kind,
            BankCode = account.BankCode,
            BankName = account.BankName,
            AccountNumber = account.AccountNumber,
            AccountName = account.AccountName,
            RequestedByUserId = userId,
            RequestedByName = userName
        };
        // The withdrawal, its negative wallet entry and the audit record are staged together and
        // committed by the one SaveChangesAsync below, so the wallet cannot lose money without a
        // matching request row.
        _db.AssessWithdrawals.Add(withdrawal);
        // The money leaves the wallet now, but stays where it is if the request is refused.
        _db.AssessWalletEntries.Add(new AssessWalletEntry
        {
            OrganizationId = organizationId,
            Kind = AssessWalletEntryKind.Withdrawal,
            AmountMinor = -minor,
            AvailableAt = now,
            WithdrawalId = withdrawal.Id,
            IdempotencyKey = $"withdrawal:{withdrawal.Id}",
            Description = "Withdrawal requested"
        });

        // The audit records the requester by name in the actor slot with an Info outcome, since
        // nothing has been paid yet.
        AssessAudit.Record(_db, "withdrawal.requested", $"{userName} asked to withdraw {AssessCurrency.Format(minor, currency.Code)}.", organizationId, null, userName, "Info", "GH", null, new { withdrawal.Id, minor });

        await _db.SaveChangesAsync(cancellationToken);
        // The DTO is read back after saving so the admin notice and the result use the stored
        // withdrawal, including its organisation name and currency.
        var created = await WithdrawalAsync(withdrawal.Id, cancellationToken);
        // NotifyPlatformAdminAsync catches its own failures, so a failed SMS or email to the admin
        // does not turn a saved request into an error.
        await NotifyPlatformAdminAsync(created, userName, cancellationToken);

        await AlertManagersAsync(
            organizationId,
            "A withdrawal was requested",
            $"{userName} asked to withdraw {AssessCurrency.Format(minor, currency.Code)} to {account.BankName} ending {account.AccountNumber[^Math.Min(4, account.AccountNumber.Length)..]}.",
            cancellationToken);

        return Result<AssessWithdrawalDto>.Success(created);
    }

    /// <summary>
    /// Write to the user running the platform. Uses only settings the platform already holds, and
    /// does nothing when they have not set a number or an address, so it never blocks the request.
    /// </summary>
    private async Task NotifyPlatformAdminAsync(AssessWithdrawalDto withdrawal, string requestedBy, CancellationToken cancellationToken)
    {
        // Each channel is sent only when both its sender and its destination are configured, so
        // with neither set this method does nothing.
        try
        {
            var organisation = string.IsNullOrWhiteSpace(withdrawal.OrganisationName) ? "An organisation" : withdrawal.OrganisationName;

            if (_platformSms is not null && !string.IsNullOrWhiteSpace(_adminPhone))
                await _platformSms.SendAsync(null, new List<string> { _adminPhone },
                    $"Renvovex alert: {organisation} requested an Assess withdrawal of {AssessCurrency.Format(AssessMoney.ToMinor(withdrawal.AmountMajor), withdrawal.Currency)}. Review it in Console.",
                    "Assess Withdrawal Requested",
                    cancellationToken);

            if (_email is not null && !string.IsNullOrWhiteSpace(_adminEmail))
            {
                var payee = $"{withdrawal.AccountName}, {withdrawal.BankName} {withdrawal.AccountNumber}";
                var html = PlatformEmails.AssessWithdrawalRequestedHtml(organisation, requestedBy, withdrawal.AmountMajor, payee, withdrawal.Currency);
                await _email.SendAsync(_adminEmail, "Platform Admin", $"{organisation} requested an Assess withdrawal", html, cancellationToken);
            }
        }
        catch (Exception exception)
        {
            // The withdrawal is already saved; failing to tell the admin must not undo it.
            _logger?.LogWarning(exception, "Could not alert the platform admin of Assess withdrawal {WithdrawalId}.", withdrawal.Id);
        }
    }

    /// <summary>
    /// Settles a pending withdrawal: marks it paid with the transfer reference, or rejects it
    /// with a reason and puts the money back into the wallet.
    /// </summary>
    public async Task<Result<AssessWithdrawalDto>> ReviewWithdrawalAsync(Guid id, string action, string? note, string? reviewer, CancellationToken cancellationToken = default)
    {
        // The row is tracked because its status and review fields are changed and saved below.
        var withdrawal = await _db.AssessWithdrawals.FirstOrDefaultAsync(w => w.Id == id, cancellationToken);
        if (withdrawal is null) return Result<AssessWithdrawalDto>.Failure("Withdrawal not found.");
        // Only waiting withdrawals can be reviewed. Paid, Rejected and Processing are turned away,
        // so a reversal is written at most once per withdrawal through this path.
        if (withdrawal.Status != AssessWithdrawalStatus.Requested)
            return Result<AssessWithdrawalDto>.Failure(withdrawal.Status == AssessWithdrawalStatus.Processing
                ? "This withdrawal is with Paystack. Wait for it to be confirmed." : "This withdrawal has already been dealt with.");

        // The note serves both actions: for pay it is the transfer reference, for reject the
        // reason, and it is required for both.
        var reason = string.IsNullOrWhiteSpace(note) ? null : note.Trim();
        var now = DateTimeOffset.UtcNow;

        if (string.Equals(action, "pay", StringComparison.OrdinalIgnoreCase))
        {
            // Returning here leaves the withdrawal unchanged, since nothing has been saved yet, so
            // the reviewer can simply try again with a reference.
            if (reason is null) return Result<AssessWithdrawalDto>.Failure("Enter the transfer reference you paid it with.");
            withdrawal.Status = AssessWithdrawalStatus.Paid;
        }
        else if (string.Equals(action, "reject", StringComparison.OrdinalIgnoreCase))
        {
            if (reason is null) return Result<AssessWithdrawalDto>.Failure("Say why it is being rejected.");
            withdrawal.Status = AssessWithdrawalStatus.Rejected;
            // The reversal credits back exactly the amount the request debited and is available at
            // once; its "withdrawal-reversal:" key sits apart from the request's "withdrawal:" key
            // so the two entries never share one.
            _db.AssessWalletEntries.Add(new AssessWalletEntry
            {
                OrganizationId = withdrawal.OrganizationId,
                Kind = AssessWalletEntryKind.WithdrawalReversal,
                AmountMinor = withdrawal.AmountMinor,
                AvailableAt = now,
                WithdrawalId = withdrawal.Id,
                IdempotencyKey = $"withdrawal-reversal:{withdrawal.Id}",
                Description = Trim("Withdrawal rejected: " + reason)
            });
        }
        else
            return Result<AssessWithdrawalDto>.Failure("Choose pay or reject.");

        withdrawal.ReviewedBy = reviewer;
        withdrawal.ReviewedAt = now;
        withdrawal.Note = reason;
        withdrawal.UpdatedAt = now;
        // Rejections are audited with a "Failed" outcome and payments with "Success", and the
        // currency is looked up from the organisation so the amount is formatted correctly.
        AssessAudit.Record(_db, "withdrawal.reviewed", $"Withdrawal of {AssessCurrency.Format(withdrawal.AmountMinor, await CurrencyForAsync(withdrawal.OrganizationId, cancellationToken))} marked {withdrawal.Status.ToString().ToLowerInvariant()}.",
                            withdrawal.OrganizationId, reviewer, null, withdrawal.Status == AssessWithdrawalStatus.Paid ? "Success" : "Failed", "GH", null,
                            new { WithdrawalId = withdrawal.Id, reason });

        // The status change, reviewer fields, any reversal entry and the audit are committed
        // together, so a rejection cannot be saved without its money going back.
        await _db.SaveChangesAsync(cancellationToken);
        return Result<AssessWithdrawalDto>.Success(await WithdrawalAsync(id, cancellationToken));
    }
}

using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using Calsario.Hubtel;

namespace RalleTo.Application.Assess;

/// <summary>
/// The earnings wallet and withdrawals.
/// </summary>
public partial class AssessPaymentService : IAssessPaymentService
{
    /// <summary>
    /// The wallet page: balance, available and pending amounts in the org's currency, saved
    /// account, ledger, withdrawals, and whether the organisation has accepted the payment terms.
    /// </summary>
    public async Task<AssessWalletDto> WalletAsync(
        Guid organizationId,
        CancellationToken cancellationToken = default)
    {
        // A single timestamp is taken once and passed to the totals query.
        var now = DateTimeOffset.UtcNow;
        // Both totals are in minor units; every amount on this page is divided by 100m before it
        // is returned.
        var (balance, pending) = await TotalsAsync(organizationId, now, cancellationToken);
        // Available is balance minus pending, floored at zero. For example, balance 500 and
        // pending 800 give -300, which becomes 0, so the page never shows a negative available
        // amount.
        var available = Math.Max(0, (balance - pending));

        // FirstAsync throws if the organisation does not exist. The plan is loaded with it because
        // the entitlements check below reads both.
        var org = await _db.AssessOrganizations
            .AsNoTracking()
            .Include(o => o.AssessPlan)
            .FirstAsync(o => o.Id == organizationId, cancellationToken);
        // The organisation may have no saved account, in which case PayoutAccount below is left
        // null.
        var account = await _db.AssessPayoutAccounts
            .AsNoTracking()
            .FirstOrDefaultAsync(a => a.OrganizationId == organizationId, cancellationToken);

        // Only the newest 100 ledger entries are returned. Each amount is converted in the
        // projection, so 1250 minor units become 12.50.
        var entries = await _db.AssessWalletEntries
            .AsNoTracking()
            .Where(e => e.OrganizationId == organizationId)
            .OrderByDescending(e => e.CreatedAt)
            .Take(100)
            .Select(e => new AssessWalletEntryDto
            {
                Id = e.Id,
                Kind = e.Kind.ToString(),
                AmountMajor = e.AmountMinor / 100m,
                Description = e.Description,
                CreatedAt = e.CreatedAt,
                AvailableAt = e.AvailableAt,
            })
            .ToListAsync(cancellationToken);

        // Only the newest 50 withdrawals are returned.
        var withdrawals = await _db.AssessWithdrawals
            .AsNoTracking()
            .Where(w => w.OrganizationId == organizationId)
            .OrderByDescending(w => w.CreatedAt)
            .Take(50)
            .Select(ToWithdrawal)
            .ToListAsync(cancellationToken);

        // The currency comes from the organisation's country, which was loaded separately, so it
        // is filled in on each DTO after the query runs.
        foreach (var withdrawal in withdrawals)
        {
            withdrawal.Currency = AssessCurrency.CodeFor(org.Country);
        }

        return new AssessWalletDto
        {
            BalanceMajor = balance / 100m,
            AvailableMajor = available / 100m,
            PendingMajor = pending / 100m,
            Currency = AssessCurrency.CodeFor(org.Country),
            MinWithdrawalMajor = AssessCurrency.ForCountry(org.Country).MinWithdrawalMinor / 100m,
            // Countries without a cash-out API are paid by hand.
            ManualPayout = !AssessPhone.IsGhana(org.Country),
            PaymentsEnabled = AssessEntitlements.From(org, org.AssessPlan).Payments,
            TermsAccepted = org.PaymentTermsAcceptedAt.HasValue,
            PayoutAccount = account == null ? null : new AssessPayoutAccountDto
            {
                Kind = account.Kind.ToString(),
                BankCode = account.BankCode,
                BankName = account.BankName,
                AccountNumber = account.AccountNumber,
                AccountName = account.AccountName,
            },
            Entries = entries,
            Withdrawals = withdrawals,
        };
    }

    /// <summary>Owner view: one withdrawal.</summary>
    public async Task<AssessWithdrawalDto> WithdrawalAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        // FirstAsync throws if no withdrawal has this id.
        var dto = await _db.AssessWithdrawals.AsNoTracking()
            .Where(w => w.Id == id)
            .Select(ToWithdrawal)
            .FirstAsync(cancellationToken);

        // A missing organisation yields an empty name rather than null.
        dto.OrganisationName = await _db.AssessOrganizations.AsNoTracking()
            .Where(o => o.Id == dto.OrganizationId)
            .Select(o => o.Name)
            .FirstOrDefaultAsync(cancellationToken) ?? string.Empty;

        dto.Currency = await CurrencyForAsync(dto.OrganizationId, cancellationToken);
        return dto;
    }

    public async Task<IReadOnlyList<AssessWithdrawalDto>> WithdrawalsAsync(
        string? status,
        CancellationToken cancellationToken = default)
    {
        // An empty, whitespace or unrecognised status is ignored, so the list covers every status.
        // Parsing is case-insensitive, so "pending" and "Pending" both match.
        var query = _db.AssessWithdrawals.AsNoTracking();
        if (!string.IsNullOrWhiteSpace(status)
            && Enum.TryParse(status, ignoreCase: true, out AssessWithdrawalStatus parsed))
        {
            query = query.Where(w => w.Status == parsed);
        }

        // This only composes the query; nothing runs against the database until ToListAsync on the
        // next line.
        var withdrawals = query.OrderByDescending(w => w.CreatedAt).Take(100).Select(ToWithdrawal);
        var owners = await withdrawals.ToListAsync(cancellationToken);
        // One query fetches the name and country of every organisation that appears among the
        // listed withdrawals, rather than one lookup per withdrawal.
        var companies = await _db.AssessOrganizations.AsNoTracking()
            .Where(o => owners.Select(w => w.OrganizationId).Contains(o.Id))
            .Select(o => new { o.Id, o.Name, o.Country }).ToListAsync(cancellationToken);
        // The DTOs are changed in place and then returned in the same newest-first order.
        return owners.Select(w =>
        {
            // A withdrawal whose organisation was not found gets an empty name.
            w.OrganisationName = companies.Where(c => c.Id == w.OrganizationId).Select(c => c.Name).FirstOrDefault() ?? "";
            w.Currency = AssessCurrency.CodeFor(companies.Where(c => c.Id == w.OrganizationId).Select(c => c.Country).FirstOrDefault());
            return w;
        }).ToList();
    }
}

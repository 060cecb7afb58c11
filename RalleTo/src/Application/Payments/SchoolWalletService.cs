/*
 * Assembles a school's wallet figures for display: the current balance net of pending outgoing
 * transfers, a paged ledger of wallet entries, and a paged activity feed that merges credit
 * entries with transfer requests. Every query is read-only with no change tracking, pending totals
 * come from the transfer service and fee settings from the app information service. Amounts are
 * held in minor units and turned into major units through Money.ToMajor.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Payments;

public class SchoolWalletService : ISchoolWalletService
{
    private readonly IApplicationDbContext _db;
    private readonly ISchoolTransferService _transfers;
    private readonly IAppInformationService _appInfo;

    public SchoolWalletService(
        IApplicationDbContext db,
        ISchoolTransferService transfers,
        IAppInformationService appInfo)
    {
        _db = db;
        _transfers = transfers;
        _appInfo = appInfo;
    }

    public async Task<SchoolWalletBalanceDto> GetBalanceAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        var wallet = await _db.SchoolWallets.AsNoTracking().FirstOrDefaultAsync(w => w.SchoolId == schoolId, cancellationToken);
        // A school with no wallet row is reported with a zero balance rather than an error.
        var balance = wallet?.BalanceMinor ?? 0;
        var pending = await _transfers.GetPendingOutgoingMinorAsync(schoolId, cancellationToken);

        // Available balance is floored at zero, so a balance of 500 minor with 700 pending shows 0
        // available, not a negative figure.
        return new SchoolWalletBalanceDto
        {
            BalanceMajor = Money.ToMajor(balance),
            AvailableBalanceMajor = Money.ToMajor(Math.Max(balance - pending, 0)),
            PendingOutgoingMajor = Money.ToMajor(pending),
            LastEntryAt = wallet?.LastEntryAt,
            TransferFeeMomoMajor = await _appInfo.GetDecimalAsync("PaystackMoMoTransferFee", cancellationToken) ?? 1.0m,
            TransferFeeBankMajor = await _appInfo.GetDecimalAsync("PaystackBankTransferFee", cancellationToken) ?? 8.0m
        };
    }

    /// <summary>
    /// Lists credit and debit wallet entries alike, newest first; page is 1-based and both page and
    /// pageSize are used exactly as passed, so page 3 with size 20 skips 40 rows.
    /// </summary>
    public async Task<PagedResult<SchoolWalletEntryDto>> GetLedgerAsync(
        Guid schoolId,
        int page,
        int pageSize,
        CancellationToken cancellationToken = default)
    {
        // Get total count first
        var query = _db.SchoolWalletEntries
            .AsNoTracking()
            .Where(e => e.SchoolId == schoolId);

        // Counting the filtered query before paging makes TotalCount cover every entry of the
        // school, not just the returned page.
        var totalCount = await query.CountAsync(cancellationToken);

        var items = await query
            .OrderByDescending(e => e.CreatedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .Select(e => new SchoolWalletEntryDto
            {
                Id = e.Id,
                Direction = e.Direction.ToString(),
                Reason = e.Reason.ToString(),
                AmountMajor = Money.ToMajor(e.AmountMinor),
                BalanceAfterMajor = Money.ToMajor(e.BalanceAfterMinor),
                Description = e.Description,
                CreatedAt = e.CreatedAt
            })
            .ToListAsync(cancellationToken);

        return new PagedResult<SchoolWalletEntryDto>
        {
            Items = items,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }

    /// <summary>
    /// Combined credits + debits, newest first, merged server-side.
    /// </summary>
    public async Task<PagedResult<SchoolWalletActivityDto>> GetActivityAsync(
        Guid schoolId,
        int page,
        int pageSize,
        CancellationToken cancellationToken = default)
    {
        page = Math.Max(1, page);
        pageSize = Math.Clamp(pageSize, 1, 100);
        // Either source could fill the requested page alone, so each must supply page times
        // pageSize newest rows; page 2 at size 10 takes 20 of each, merges 40, then skips 10 and
        // keeps 10.
        var takeCount = page * pageSize;

        var credits = _db.SchoolWalletEntries
            .AsNoTracking()
            .Where(e => e.SchoolId == schoolId && e.Direction == WalletEntryDirection.Credit);
        var debits = _db.SchoolTransferRequests
            .AsNoTracking()
            .Where(r => r.SchoolId == schoolId);

        // The total adds credit entries to every transfer request of the school, whatever its
        // status.
        var totalCount = await credits.CountAsync(cancellationToken) +
                         await debits.CountAsync(cancellationToken);

        var recentCredits = await credits
            .OrderByDescending(e => e.CreatedAt)
            .Take(takeCount)
            .Select(e => new SchoolWalletActivityDto
            {
                Id = e.Id,
                Direction = "Credit",
                Category = e.Reason.ToString(),
                Status = "Completed",
                AmountMajor = Money.ToMajor(e.AmountMinor),
                BalanceAfterMajor = Money.ToMajor(e.BalanceAfterMinor),
                Description = e.Description,
                CreatedAt = e.CreatedAt
            })
            .ToListAsync(cancellationToken);

        // The projection runs in the database; the description is built in memory afterwards,
        // naming the staff count for payroll runs and otherwise the first line's text or a generic
        // withdrawal label.
        var recentDebits = (await debits
                .OrderByDescending(r => r.CreatedAt)
                .Take(takeCount)
                .Select(r => new
                {
                    r.Id,
                    Kind = r.Kind,
                    Status = r.Status,
                    TotalAmountMinor = r.TotalAmountMinor,
                    r.CreatedAt,
                    LineCount = r.Lines.Count,
                    FirstLineDescription = r.Lines.Select(l => l.Description).FirstOrDefault()
                })
                .ToListAsync(cancellationToken))
            .Select(r => new SchoolWalletActivityDto
            {
                Id = r.Id,
                Direction = "Debit",
                Category = r.Kind.ToString(),
                Status = r.Status.ToString(),
                AmountMajor = Money.ToMajor(r.TotalAmountMinor),
                BalanceAfterMajor = null,
                Description = r.Kind == SchoolTransferRequestKind.PayrollDisbursement
                    ? $"Payroll disbursement ({r.LineCount} staff)"
                    : r.FirstLineDescription ?? "Wallet withdrawal",
                CreatedAt = r.CreatedAt
            });

        // Merging both lists in memory and re-sorting by CreatedAt gives one timeline; debit items
        // carry no balance-after value.
        var items = recentCredits.Concat(recentDebits)
            .OrderByDescending(x => x.CreatedAt)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToList();

        return new PagedResult<SchoolWalletActivityDto>
        {
            Items = items,
            Page = page,
            PageSize = pageSize,
            TotalCount = totalCount
        };
    }
}

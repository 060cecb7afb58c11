using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using RalleTo.Application.PlatformNotifications;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Calsario.Paystack;
using Calsario.Paystack.Models;

namespace RennoRex.Jobs;

/// <summary>
/// Sanity check on the school-fees wallet ledger. Two checks:
///
/// 1. INTERNAL (ledger ↔ stored balance): every school wallet's stored <see cref="SchoolWallet.BalanceMinor"/>
///    must equal the sum, to the pesewa, of its <see cref="SchoolWalletEntry"/> rows
///    (credit +, debit −). This is cheap and exact — no network call.
///
/// 2. EXTERNAL (sum of all school balances ↔ Paystack's own balance): the total of
///    `SchoolWallet.BalanceMinor` across every school should track Paystack's <c>GHS</c> balance
///    (<c>TransferControl.CheckBalanceAsync</c>). If they diverge by more than
///    <see cref="ExternalToleranceMinor"/> (GH₵1) it is treated the same way as an internal mismatch.
///
/// A mismatch is not auto-corrected. Each drift is logged at Error and a `PlatformNotification` is
/// posted so it surfaces in the admin panel and can be investigated by a human.
/// </summary>
public class SchoolWalletReconciliationJob
{
    // Live balance vs ledger can differ by a small amount while a payout is mid-flight.
    // Anything bigger than this is real drift, not skew.
    private const long ExternalToleranceMinor = 100; // 1 GH₵ in pesewas

    private readonly IApplicationDbContext _db;
    private readonly IPaystackClient _paystack;
    private readonly IPlatformNotifier _platformNotifier;
    private readonly ILogger<SchoolWalletReconciliationJob> _logger;

    public SchoolWalletReconciliationJob(
        IApplicationDbContext db,
        IPaystackClient paystack,
        IPlatformNotifier platformNotifier,
        ILogger<SchoolWalletReconciliationJob> logger)
    {
        _db = db;
        _paystack = paystack;
        _platformNotifier = platformNotifier;
        _logger = logger;
    }

    /// <summary>
    /// Failures are logged and recorded as unhealthy but not rethrown, so the scheduler sees a
    /// completed run. If the internal check throws, the external check is skipped for that run.
    /// </summary>
    public async Task RunAsync(CancellationToken cancellationToken)
    {
        try
        {
            await CheckInternalConsistencyAsync(cancellationToken);
            await CheckExternalConsistencyAsync(cancellationToken);
            await WorkerHealthRecorder.RecordAsync(_db, nameof(SchoolWalletReconciliationJob), true, cancellationToken: cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "School wallet reconciliation failed");
            await WorkerHealthRecorder.RecordAsync(_db, nameof(SchoolWalletReconciliationJob), false, ex.Message, cancellationToken);
        }
    }

    private async Task CheckInternalConsistencyAsync(CancellationToken cancellationToken)
    {
        // The sum runs in the database per school. A school with no entries is absent here, so its
        // stored balance is never checked by this loop.
        var computedTotals = await _db.SchoolWalletEntries
            .GroupBy(e => e.SchoolId)
            .Select(g => new { SchoolId = g.Key, Computed = g.Sum(e => e.Direction == WalletEntryDirection.Credit ? e.AmountMinor : -e.AmountMinor) })
            .ToListAsync(cancellationToken);

        var storedBalances = await _db.SchoolWallets
            .AsNoTracking()
            .ToDictionaryAsync(w => w.SchoolId, w => w.BalanceMinor, cancellationToken);

        foreach (var row in computedTotals)
        {
            // A ledger with no wallet row is compared against 0, so for example ledger +5000 and
            // no wallet reports drift of GHS 50.00.
            var stored = storedBalances.TryGetValue(row.SchoolId, out var b) ? b : 0;
            if (stored == row.Computed)
                continue;

            _logger.LogError(
                "School wallet drift for school {SchoolId}: stored balance {Stored}, ledger computes {Computed}.",
                row.SchoolId, stored, row.Computed);

            // The dedupe key includes the UTC day, so a persisting drift raises at most one alert
            // per school per day and raises a new one each day.
            await _platformNotifier.NotifyAsync(
                kind: "wallet.balance_drift",
                title: "A school wallet balance doesn't match its own ledger",
                message: $"Stored balance GHS {Money.ToMajor(stored):0.00} does not match the ledger's computed total " +
                      $"GHS {Money.ToMajor(row.Computed):0.00}. Needs manual reconciliation.",
                relatedEntityId: row.SchoolId,
                dedupeKey: $"wallet-drift:{row.SchoolId}:{DateTimeOffset.UtcNow:yyyyMMdd}",
                cancellationToken: cancellationToken);
        }
    }

    private async Task CheckExternalConsistencyAsync(CancellationToken cancellationToken)
    {
        // The cast to long? makes an empty wallet table sum to null, which becomes 0 instead of
        // failing.
        var totalWalletMinor = await _db.SchoolWallets.SumAsync(w => (long?)w.BalanceMinor, cancellationToken) ?? 0L;

        PaystackResponse<IReadOnlyList<Calsario.Paystack.Transfers.Models.BalanceEntry>>? result;
        try
        {
            result = await _paystack.TransferControl.CheckBalanceAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            // A Paystack outage shouldn't false-alarm "drift" — it's not drift, it's just unknown.
            _logger.LogWarning(ex, "Could not check Paystack's live balance for wallet reconciliation.");
            // Returning here still lets RunAsync record the run as healthy.
            return;
        }

        // A missing GHS entry or null Data is treated as a balance of 0, which then shows as drift
        // against any total above GH₵1.
        var ghsBalance = result.Data?.FirstOrDefault(b => string.Equals(b.Currency, "GHS", StringComparison.OrdinalIgnoreCase))?.Balance ?? 0L;

        // The tolerance is inclusive, so a gap of exactly 100 pesewas (GH₵1.00) passes and 101
        // alerts.
        if (Math.Abs(ghsBalance - totalWalletMinor) <= ExternalToleranceMinor)
            return;

        _logger.LogError(
            "Platform wallet drift: SUM(SchoolWallet.BalanceMinor) is {Total}, Paystack's live GHS balance is {Live}.",
            totalWalletMinor, ghsBalance);

        await _platformNotifier.NotifyAsync(
            kind: "wallet.platform_balance_drift",
            title: "The total of every school wallet doesn't match Renvovex's live Paystack balance",
            message: $"SUM(SchoolWallet.BalanceMinor) is GHS {Money.ToMajor(totalWalletMinor):0.00} but Paystack reports " +
                  $"GHS {Money.ToMajor(ghsBalance):0.00}. Needs manual reconciliation.",
            dedupeKey: $"wallet-platform-drift:{DateTimeOffset.UtcNow:yyyyMMdd}",
            cancellationToken: cancellationToken);
    }
}

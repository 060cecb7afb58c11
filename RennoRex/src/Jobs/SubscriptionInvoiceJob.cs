/*
 * Selects the IDs of active schools whose subscription ends within the next three days, then asks
 * the renewal invoice service to issue an invoice for each. A failure for one school is logged and
 * the loop moves on. After the loop, a successful run is recorded for worker health.
 */
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.Subscriptions;

namespace RennoRex.Jobs;

public class SubscriptionInvoiceJob
{
    private readonly IApplicationDbContext _db;
    private readonly ISubscriptionRenewalInvoiceService _renewalInvoices;
    private readonly ILogger<SubscriptionInvoiceJob> _logger;

    public SubscriptionInvoiceJob(
        IApplicationDbContext db,
        ISubscriptionRenewalInvoiceService renewalInvoices,
        ILogger<SubscriptionInvoiceJob> logger)
    {
        _db = db;
        _renewalInvoices = renewalInvoices;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow;

        // The window is (now, now + 3 days]. If now is Monday 10:00, a subscription ending
        // Thursday 10:00 is included, and one ending at exactly now is excluded.
        var horizon = now.AddDays(3);
        var schools = await _db.Schools
            .Where(s => s.IsActive
                     && s.SubscriptionEndsAt != null
                     && s.SubscriptionEndsAt > now
                     && s.SubscriptionEndsAt <= horizon)
            .Select(s => s.Id)
            .ToListAsync(cancellationToken);

        // The IDs are fully loaded by ToListAsync before this loop, so no query is still being
        // read while each service call runs.
        foreach (var schoolId in schools)
        {
            try
            {
                await _renewalInvoices.IssueIfNeededAsync(schoolId, cancellationToken);
            }
            catch (Exception ex)
            {
                // Catching per school keeps one failing school from stopping invoice generation
                // for the rest.
                _logger.LogError(ex, "Failed generating invoice for school {SchoolId}", schoolId);
            }
        }

        // This is recorded as a success even when some schools failed, since those failures only
        // appear in the log.
        await WorkerHealthRecorder.RecordAsync(_db, "SubscriptionInvoiceJob", true, null, cancellationToken);
    }
}

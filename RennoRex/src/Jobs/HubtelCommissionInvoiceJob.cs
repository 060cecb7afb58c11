using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.Invoices;
using RalleTo.Application.Notifications;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;
using EvvoRix.Payments;

namespace RennoRex.Jobs;

/// <summary>
/// Weekly roll-up of Hubtel collections on which Renvovex is owed commission.
///
/// For every school: tots up platform-fee commission across all Hubtel-routed
/// payment *types* (tuition, admission-letter fees, school-shop checkout, …)
/// paid since the last invoice, over each payment's own gross amount. A single
/// invoice rolls it all up, due in 7 days.
///
/// Minimum invoice is GHS 5. At the end of a month, any school's accumulated
/// amount is forced through regardless of the minimum, so commission is never
/// silently forgiven.
/// </summary>
public class HubtelCommissionInvoiceJob
{
    private const string SystemActor = "system@renvovex.example";
    private const long MinimumInvoiceMinor = 500; // GHS 5

    private readonly IApplicationDbContext _db;
    private readonly IInvoiceService _invoices;
    private readonly IEmailSender _email;
    private readonly IPlatformSmsService _sms;
    private readonly IConfiguration _configuration;
    private readonly IAppInformationService _appInfo;
    private readonly IActivityLogger _activityLogger;
    private readonly IOptions<PaystackSettings> _paystackSettings;
    private readonly IOptions<HubtelSettings> _hubtelSettings;
    private readonly ILogger<HubtelCommissionInvoiceJob> _logger;

    public HubtelCommissionInvoiceJob(
        IApplicationDbContext db,
        IInvoiceService invoices,
        IEmailSender email,
        IPlatformSmsService sms,
        IConfiguration configuration,
        IAppInformationService appInfo,
        IActivityLogger activityLogger,
        IOptions<PaystackSettings> paystackSettings,
        IOptions<HubtelSettings> hubtelSettings,
        ILogger<HubtelCommissionInvoiceJob> logger)
    {
        _db = db;
        _invoices = invoices;
        _email = email;
        _sms = sms;
        _configuration = configuration;
        _appInfo = appInfo;
        _activityLogger = activityLogger;
        _paystackSettings = paystackSettings;
        _hubtelSettings = hubtelSettings;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow;

        // Platform-fee commission can be due on anything a school is paid for,
        // routed through Hubtel - not just fee payments - so this has to find
        // every school with at least one Hubtel payment, not just the ones
        // with fee-payment rows.
        var candidateSchoolIds = (await _db.FeePayments
            .Where(p => p.Provider == PaymentProvider.Hubtel)
            .Select(p => p.SchoolId)
            .Distinct()
            .ToListAsync(cancellationToken))
            .Union(await _db.AdmissionFormPayments
                .Where(p => p.Provider == PaymentProvider.Hubtel && p.Status == AdmissionPaymentStatus.Success)
                .Select(p => p.SchoolId)
                .Distinct()
                .ToListAsync(cancellationToken))
            .Union(await _db.InventoryOrders
                .Where(o => o.Provider == PaymentProvider.Hubtel
                    && (o.Status == InventoryOrderStatus.Paid || o.Status == InventoryOrderStatus.Fulfilled))
                .Select(o => o.SchoolId)
                .Distinct()
                .ToListAsync(cancellationToken))
            .ToList();

        // With no candidates the run still records a healthy heartbeat, so an idle week does not
        // look like a failed job.
        if (candidateSchoolIds.Count == 0)
        {
            await WorkerHealthRecorder.RecordAsync(_db, nameof(HubtelCommissionInvoiceJob), succeeded: true, cancellationToken: cancellationToken);
            return;
        }

        // The stored app setting comes first, then the configuration value, then "Paystack" as the
        // last fallback.
        var platformProvider = await _appInfo.GetStringAsync("PlatformPaymentProvider", cancellationToken)
            ?? _configuration["App:PlatformPaymentProvider"]
            ?? "Paystack";
        var platformFeePercent = _paystackSettings.Value.PlatformFeePercent;
        var hubtelFeePercent = _hubtelSettings.Value.FeePercent;
        var hubtelFeeCapMajor = _hubtelSettings.Value.FeeCapMajor;

        var schools = await _db.Schools
            .Where(s => candidateSchoolIds.Contains(s.Id))
            .ToListAsync(cancellationToken);

        foreach (var school in schools)
        {
            try
            {
                // With no earlier invoice, MinValue lets every Hubtel payment the school has ever
                // had count.
                var cutoff = school.LastHubtelCommissionInvoicedAt ?? DateTimeOffset.MinValue;
                // Fee payments store only a date, so they are matched by when they were recorded,
                // against the full cutoff time. One recorded after this run began waits for the
                // next run, whose cutoff is this run's start.
                var payments = await _db.FeePayments
                    .Where(p => p.SchoolId == school.Id
                        && p.Provider == PaymentProvider.Hubtel
                        && p.CreatedAt > cutoff
                        && p.CreatedAt <= now)
                    .Select(p => new { p.AmountPaid, Date = p.PaymentDate.ToDateTime(TimeOnly.MinValue) })
                    .ToListAsync(cancellationToken);

                // Admission-letter fees and school-shop checkout collected
                // through Hubtel count toward the same weekly commission
                // invoice as per-student fee payments: it's still money
                // Hubtel held on the school's behalf that Renvovex owes its
                // platform-fee commission on. Paid-but-unfulfilled shop
                // orders count too. Like fee payments, one paid after this
                // run began waits for the next run.
                var admissionLetterPayments = (await _db.AdmissionFormPayments
                    .Where(p => p.SchoolId == school.Id
                        && p.Provider == PaymentProvider.Hubtel
                        && p.Status == AdmissionPaymentStatus.Success
                        && p.PaidAt > cutoff
                        && p.PaidAt <= now)
                    .Select(p => new { p.AmountPaid, p.PaidAt })
                    .ToListAsync(cancellationToken))
                    .Select(p => new { p.AmountPaid, Date = p.PaidAt!.Value.UtcDateTime });

                var shopOrders = (await _db.InventoryOrders
                    .Where(o => o.SchoolId == school.Id
                        && o.Provider == PaymentProvider.Hubtel
                        && (o.Status == InventoryOrderStatus.Paid
                            || o.Status == InventoryOrderStatus.Fulfilled)
                        && o.PaidAt > cutoff
                        && o.PaidAt <= now)
                    .Select(o => new { AmountPaid = o.TotalMinor, o.PaidAt })
                    .ToListAsync(cancellationToken))
                    .Select(o => new { o.AmountPaid, Date = o.PaidAt!.Value.UtcDateTime });

                // All three sources are mapped to the same anonymous shape (amount and date),
                // which lets them be concatenated into one list.
                var rows = payments.Concat(admissionLetterPayments).Concat(shopOrders).ToList();
                if (rows.Count == 0) continue;

                // ONE combined figure rolled up over all rows, not grouped
                // per fee type or per payment.
                var owed = rows.Sum(r => EvvoRix.Payments.HubtelCommissionCalculator.CalculateOwedMinor(
                    r.AmountPaid, platformFeePercent, hubtelFeePercent, hubtelFeeCapMajor));

                // A total of zero or less means nothing is owed, so the cutoff is not moved and
                // these rows are counted again next run.
                if (owed <= 0)
                {
                    _logger.LogInformation(
                        "HubtelCommissionInvoiceJob: school {SchoolId} ({SchoolName}) had {Count} Hubtel payment(s) accumulated but owes nothing (all under Hubtel's own fee).",
                        school.Id, school.Name, rows.Count);
                    continue;
                }

                // Counts as month end when fewer than 7 days remain after today, so the last
                // weekly run of the month always falls inside this window. In a 30-day month, day
                // 24 gives 24 + 7 = 31 > 30, so it qualifies, while day 23 gives 30 and does not.
                var isMonthEnd = now.Day + 7 > DateTime.DaysInMonth(now.Year, now.Month);

                // Below GHS 5 (500 minor) the amount carries over, and the cutoff is left
                // untouched so the same rows are summed again next week. At month end any positive
                // amount is invoiced, however small.
                if (owed < MinimumInvoiceMinor && !isMonthEnd)
                {
                    _logger.LogInformation(
                        "HubtelCommissionInvoiceJob: school {SchoolId} ({SchoolName}) has GHS {Owed:0.00} accumulated, below the GHS {Minimum:0.00} minimum - carrying over to next week.",
                        school.Id, school.Name, owed / 100m, MinimumInvoiceMinor / 100m);
                    continue;
                }

                // The invoice period runs from the earliest to the latest row date across all
                // three sources, not from the cutoff.
                var periodFrom = DateOnly.FromDateTime(rows.Min(r => r.Date));
                var periodTo = DateOnly.FromDateTime(rows.Max(r => r.Date));
                var amountMajor = owed / 100m;

                var dueAt = now.AddDays(7);
                var invoice = await _invoices.CreateCommissionInvoiceAsync(
                    school, platformProvider, amountMajor, periodFrom, periodTo, dueAt, cancellationToken);

                // Moving the cutoff to now makes the rows just counted fall before it, so the next
                // run skips them. It moves only once the invoice exists: if creating the invoice
                // throws, the cutoff stays and the same rows are counted again next run. If a later
                // step in this iteration throws, the new cutoff stays tracked and is still saved.
                school.LastHubtelCommissionInvoicedAt = now;

                await _activityLogger.LogAsync(
                    school.Id,
                    SystemActor,
                    "hubtel_commission.invoice_created",
                    $"Hubtel commission invoice for GHS {amountMajor:0.00} created; due {invoice.DueAt:dd MMM yyyy}.",
                    cancellationToken: cancellationToken);

                var html = SchoolEmails.HubtelCommissionInvoiceHtml(
                    school.Name, amountMajor, periodFrom, periodTo, invoice.DueAt, invoice.PaymentUrl);
                // Each billing recipient gets a separate e-mail. If one send throws, the remaining
                // recipients and the SMS for this school are skipped.
                foreach (var recipient in school.GetBillingRecipientEmails())
                {
                    await _email.SendAsync(recipient, null, $"Hubtel commission invoice for {school.Name}", html, cancellationToken);
                }

                var phones = school.GetBillingRecipientPhones();
                // SMS is sent only when the school has at least one billing phone.
                if (phones.Count > 0)
                {
                    var smsMessage =
                        $"Renvovex: Hubtel commission invoice for {school.Name} (GHS {amountMajor:0.00}) is due by {invoice.DueAt:dd MMM}. Pay: {invoice.PaymentUrl}";
                    await _sms.SendAsync(school.Id, phones, smsMessage, "Hubtel Commission Invoice Created", cancellationToken);
                }
            }
            catch (Exception ex)
            {
                // Log failures to create invoices so they don't go unnoticed
                _logger.LogError(ex, "Failed generating Hubtel commission invoice for school {SchoolId}", school.Id);
            }
        }

        // One save for every school at once. If it fails, the invoices already created and the
        // notifications already sent are not matched by moved cutoffs.
        await _db.SaveChangesAsync(cancellationToken);

        await WorkerHealthRecorder.RecordAsync(_db, nameof(HubtelCommissionInvoiceJob), succeeded: true, cancellationToken: cancellationToken);
    }
}

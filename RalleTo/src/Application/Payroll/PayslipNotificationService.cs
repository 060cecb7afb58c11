/*
 * Sends a staff member's payslip for one payroll run line in three ways, then marks the line as
 * sent. It loads the line with its run and staff, checks that the run belongs to the given school,
 * and builds a PDF from the school, run, line and logo. The PDF goes out by email, an SMS goes out
 * when a phone number exists, and a push goes to the staff member's active devices. Any exception
 * is logged and swallowed, so callers never see a failure, and PayslipSentAt stays unset if a step
 * throws before the save.
 */
using System.Net.Http.Headers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Application.Notifications;
using RalleTo.Application.PushNotifications;
using EvvoRix.Email;
using EvvoRix.Push;
using EvvoRix.Reports;

namespace RalleTo.Application.Payroll;

public class PayslipNotificationService : IPayslipNotificationService
{
    private readonly IApplicationDbContext _db;
    private readonly IFileProxyService _files;
    private readonly IEmailSender _email;
    private readonly ISchoolSmsService _sms;
    private readonly IPushDeviceService _pushDevices;
    private readonly IPushSender _pushSender;
    private readonly ILogger<PayslipNotificationService> _logger;

    public PayslipNotificationService(
        IApplicationDbContext db,
        IFileProxyService files,
        IEmailSender email,
        ISchoolSmsService sms,
        IPushDeviceService pushDevices,
        IPushSender pushSender,
        ILogger<PayslipNotificationService> logger)
    {
        _db = db;
        _files = files;
        _email = email;
        _sms = sms;
        _pushDevices = pushDevices;
        _pushSender = pushSender;
        _logger = logger;
    }

    public async Task SendPayslipAsync(Guid schoolId, Guid runId, Guid lineId, CancellationToken cancellationToken = default)
    {
        try
        {
            var line = await _db.PayslipLines
                .Include(l => l.PayrollRun)
                .Include(l => l.Staff)
                .FirstOrDefaultAsync(l => l.Id == lineId && l.PayrollRunId == runId, cancellationToken);
            // Comparing the run's school with schoolId stops a line id from another school being
            // sent through this call. A mismatch returns just like a missing line, with nothing
            // sent or stamped.
            if (line == null || line.PayrollRun.SchoolId != schoolId) return;

            var school = await _db.Schools.AsNoTracking()
                .FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
            if (school == null) return;

            // Day 1 exists only to build a valid DateOnly. The "MMMM yyyy" format gives the full
            // month name and four-digit year, and an out-of-range Month throws and ends in the
            // catch.
            var periodLabel = new DateOnly(line.PayrollRun.Year, line.PayrollRun.Month, 1).ToString("MMMM yyyy");

            // Fetch the school logo for the payslip PDF.
            byte[]? logoBytes = await _files.DownloadAsync(school.LogoUrl, cancellationToken);

            // POA 3.29: build the same payslip PDF the staff member would receive if they downloaded one, and attach it to the
            // notification email so it's available from their inbox as well as from the in-app bell.
            var payslipPdf = PayslipPdfBuilder.Build(PayslipModelFactory.Build(school, line.PayrollRun, line, logoBytes,
                requestedByLabel: $"Emailed to {line.StaffNameSnapshot} - {DateTimeOffset.UtcNow:dd MMM yyyy}"));

            // Email goes first, so if it throws, no SMS or push is sent and the line is not
            // stamped.
            await _email.SendAsync(
                line.Staff.Email, line.StaffNameSnapshot,
                $"Payslip for {periodLabel}, {school.Name}",
                SchoolEmails.PayslipReadyHtml(line.StaffNameSnapshot, school.Name, periodLabel, Money.ToMajor(line.NetPayMinor)),
                cancellationToken,
                new[] { new EmailAttachment("payslip.pdf", "application/pdf", payslipPdf) });

            // POA 4.15: SMS, sent only when the staff member has a phone number.
            if (!string.IsNullOrWhiteSpace(line.Staff.PhoneNumber))
            {
                // Net pay is kept in minor units, and Money.ToMajor converts it to major units for
                // display with two decimals.
                var smsBody = $"{school.Name}: Your salary of GHS {Money.ToMajor(line.NetPayMinor):0.00} for {periodLabel} has been paid. Check your email for the payslip.";
                await _sms.SendAsync(schoolId, line.Staff.PhoneNumber, smsBody, "Payroll Payslip", cancellationToken);
            }

            // POA 3.27: push the staff member's own active devices.
            var staffUser = await _db.SchoolUsers.FirstOrDefaultAsync(u => u.SchoolId == schoolId && u.StaffId == line.StaffId && u.IsActive, cancellationToken);
            // Only the first active school user linked to this staff member is pushed. With no
            // such user, push is skipped but the line is still stamped.
            if (staffUser != null)
            {
                var tokens = await _pushDevices.GetActiveTokensForSchoolUserAsync(staffUser.Id, cancellationToken);
                if (tokens.Count > 0)
                {
                    // The sender returns the tokens it found to be gone, and deactivating them
                    // keeps later sends from retrying them.
                    var goneTokens = await _pushSender.SendAsync(
                        tokens, "payslip_ready",
                        new Dictionary<string, string> { ["periodLabel"] = periodLabel }, cancellationToken);
                    await _pushDevices.DeactivateTokensAsync(goneTokens, cancellationToken);
                }
            }

            // The line was loaded with tracking, so these assignments are saved by
            // SaveChangesAsync. They run only after every channel has finished.
            line.PayslipSentAt = DateTimeOffset.UtcNow;
            line.UpdatedAt = DateTimeOffset.UtcNow;
            await _db.SaveChangesAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            // No retry happens here, and a caller cannot tell from the result whether anything was
            // sent.
            _logger.LogError(ex, "Failed sending payslip notification for line {LineId} on run {RunId}", lineId, runId);
        }
    }
}

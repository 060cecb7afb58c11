/*
 * Emails a school about payroll events. Each public method builds its own subject and HTML, and a
 * shared helper does the sending. The helper loads the school without tracking, prefers
 * NotificationEmail over Email, and returns quietly when the school or both addresses are missing.
 * Every exception is logged and swallowed, including those from the email sender, so a caller such
 * as the disbursement service is never failed by a notification.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.Payroll;

public class PayrollNotificationService : IPayrollNotificationService
{
    private readonly IApplicationDbContext _db;
    private readonly IEmailSender _email;
    private readonly ILogger<PayrollNotificationService> _logger;

    public PayrollNotificationService(IApplicationDbContext db, IEmailSender email, ILogger<PayrollNotificationService> logger)
    {
        _db = db;
        _email = email;
        _logger = logger;
    }

    public Task NotifyStaffPayrollSetupAsync(Guid schoolId, string staffName, decimal basicSalaryMajor, CancellationToken cancellationToken = default) =>
        SendAsync(schoolId, school => ($"New staff added to payroll: {staffName}", SchoolEmails.StaffPayrollSetupHtml(school.Name, staffName, basicSalaryMajor)), cancellationToken);

    public Task NotifyPaymentMadeAsync(Guid schoolId, string periodLabel, int staffCount, decimal totalMajor, CancellationToken cancellationToken = default) =>
        SendAsync(schoolId, school => ($"Payroll payment sent for {periodLabel}", SchoolEmails.PayrollPaymentMadeHtml(school.Name, periodLabel, staffCount, totalMajor)), cancellationToken);

    /// <summary>
    /// The compose delegate runs only once a recipient is found, and it receives the loaded school
    /// so templates can use its name.
    /// </summary>
    private async Task SendAsync(Guid schoolId, Func<School, (string Subject, string Html)> compose, CancellationToken cancellationToken)
    {
        try
        {
            var school = await _db.Schools.AsNoTracking().FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
            if (school is null)
            {
                return;
            }
            // A NotificationEmail that is null, empty or whitespace falls back to Email.
            var recipient = string.IsNullOrWhiteSpace(school.NotificationEmail) ? school.Email : school.NotificationEmail;
            if (string.IsNullOrWhiteSpace(recipient))
            {
                return;
            }
            var (subject, html) = compose(school);
            await _email.SendAsync(recipient, school.Name, subject, html, cancellationToken: cancellationToken);
        }
        catch (Exception ex)
        {
            // A cancellation exception is caught here too, so cancellation is logged rather than
            // passed up to the caller.
            _logger.LogError(ex, "Failed sending payroll notification email for school {SchoolId}", schoolId);
        }
    }
}

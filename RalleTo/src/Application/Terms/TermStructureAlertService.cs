using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using RalleTo.Application.Notifications;
using EvvoRix.Email;

namespace RalleTo.Application.Terms;

/// <summary>
/// Default <see cref="ITermStructureAlertService"/>. Looks up the school's
/// notification email + phone and fires both channels — SMS via the
/// shared <see cref="IPlatformSmsService"/> and email via the shared
/// <see cref="IEmailSender"/>.
///
/// Exceptions from either channel are logged but never re-thrown — this
/// is a fire-and-forget side-effect of the structure save, and a flaky
/// SMS or email must not rollback a valid structure change.
/// </summary>
public class TermStructureAlertService : ITermStructureAlertService
{
    private readonly IApplicationDbContext _db;
    private readonly IPlatformSmsService _sms;
    private readonly IEmailSender _email;
    private readonly ILogger<TermStructureAlertService> _logger;

    public TermStructureAlertService(
        IApplicationDbContext db,
        IPlatformSmsService sms,
        IEmailSender email,
        ILogger<TermStructureAlertService> logger)
    {
        _db = db;
        _sms = sms;
        _email = email;
        _logger = logger;
    }

    /// <summary>
    /// Resolves the school from its id and sends to whichever of its notification phone and email
    /// are set. Returns quietly when the school is missing or has neither contact. It completes
    /// without throwing, except for exceptions raised by the logger itself.
    /// </summary>
    public async Task SendStructureChangedAlertAsync(
        Guid schoolId,
        string academicYearName,
        IReadOnlyList<string> termNames,
        CancellationToken cancellationToken = default)
    {
        // The try wraps the lookup as well as both sends, so a failing database query is also only
        // logged.
        try
        {
            var school = await _db.Schools.FirstOrDefaultAsync(
                s => s.Id == schoolId, cancellationToken);
            if (school == null)
            {
                return;
            }

            bool hasEmail = !string.IsNullOrWhiteSpace(school.NotificationEmail);
            bool hasPhone = !string.IsNullOrWhiteSpace(school.NotificationPhone);
            // With neither channel to use there is nothing to send, so this returns before
            // building any text.
            if (!hasEmail && !hasPhone)
            {
                return;
            }

            // An empty termNames list gives an empty string here, so the SMS shows "()".
            string termsList = string.Join(", ", termNames);

            // SMS — plain-text fallback.
            if (hasPhone)
            {
                string smsBody =
                    $"{school.Name}: A new term structure ({termsList}) has been set up for " +
                    $"academic year {academicYearName}.";
                // The SMS goes first. If it throws, control jumps to the catch and the email is
                // never attempted.
                await _sms.SendAsync(
                    schoolId,
                    new List<string> { school.NotificationPhone! },
                    smsBody,
                    messageType: "Term Structure Alert",
                    cancellationToken);
            }

            // Email — HTML side.
            if (hasEmail)
            {
                string html = SchoolEmails.TermStructureChangedAlertHtml(
                    school.Name,
                    academicYearName,
                    termNames);
                // The null-forgiving operator relies on hasEmail, which already excluded null and
                // whitespace addresses.
                await _email.SendAsync(
                    toEmail: school.NotificationEmail!,
                    toName: school.Name,
                    subject: $"New term structure set up for {academicYearName}",
                    htmlBody: html,
                    cancellationToken: cancellationToken);
            }
        }
        catch (Exception ex)
        {
            // Swallow — an SMS/email failure must never break a structure
            // save that otherwise succeeded.
            _logger.LogError(
                ex,
                "TermStructureAlertService.SendStructureChangedAlertAsync threw for school {SchoolId}",
                schoolId);
        }
    }
}

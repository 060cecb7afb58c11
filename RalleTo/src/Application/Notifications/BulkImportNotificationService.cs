using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Common;
using EvvoRix.Email;

namespace RalleTo.Application.Notifications;

/// <summary>
/// Sends the "your bulk import failed, here's the file to fix and re-upload" email to the
/// staff member who ran the import.
/// </summary>
/// <remarks>
/// Wrapped in <c>try/catch</c> around all the lookups-and-send so a failure here — the school row
/// having been deleted, the email provider being unreachable, an error building the message — can never
/// escape to the caller. The annotated spreadsheet itself is built by the caller and passed in;
/// this service only adds the school/actor lookups, the phone/email branching, and the send.
/// </remarks>
public class BulkImportNotificationService : IBulkImportNotificationService
{
    private readonly IApplicationDbContext _db;
    private readonly IPlatformSmsService _sms;
    private readonly IEmailSender _email;
    private readonly ILogger<BulkImportNotificationService> _logger;

    public BulkImportNotificationService(IApplicationDbContext db, IPlatformSmsService sms, IEmailSender email, ILogger<BulkImportNotificationService> logger)
    {
        _db = db;
        _sms = sms;
        _email = email;
        _logger = logger;
    }

    public async Task SendImportFailedAsync(
        Guid schoolId,
        Guid actorSchoolUserId,
        string importKind,
        string fileName,
        BulkImportResultDto result,
        byte[] annotatedFile,
        string annotatedFileName,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // A missing school or actor ends the method quietly with nothing sent; the actor
            // lookup also requires the user to belong to this school, so an id from another school
            // sends nothing.
            var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
            var actor = await _db.SchoolUsers.FirstOrDefaultAsync(u => u.Id == actorSchoolUserId && u.SchoolId == schoolId, cancellationToken);
            if (school is null || actor is null)
            {
                return;
            }

            // Text message is optional and goes first; a blank phone number skips it but the email
            // is still sent.
            if (!string.IsNullOrWhiteSpace(actor.PhoneNumber))
            {
                var smsMessage =
                    $"Renvovex: Your bulk {importKind.ToLowerInvariant()} import for {school.Name} failed " +
                    $"({result.FailureCount} of {result.TotalRows} rows had errors). Check your email for details.";
                // Uses the platform sender, so this alert never takes credit from the school's SMS
                // balance; its false result is ignored and the email still goes out.
                await _sms.SendAsync(schoolId, new List<string> { actor.PhoneNumber }, smsMessage, "Bulk Import Failed", cancellationToken);
            }

            var emailBody = SchoolEmails.BulkImportFailedHtml(
                actor.Name, school.Name, importKind, fileName,
                result.TotalRows, result.FailureCount);

            // An exception thrown by the text send skips this email, since both share the one
            // catch below.
            await _email.SendAsync(
                toEmail: actor.Email,
                toName: actor.Name,
                subject: $"Bulk {importKind.ToLowerInvariant()} import failed for {school.Name}",
                htmlBody: emailBody,
                cancellationToken: cancellationToken,
                attachments: new[] { new EmailAttachment(annotatedFileName, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", annotatedFile) });
        }
        catch (Exception ex)
        {
            // Logged and swallowed so the import result the caller returns is never replaced by a
            // notification failure.
            _logger.LogError(ex,
                "BulkImportNotificationService.SendImportFailedAsync threw for school {SchoolId}, actor {ActorId}",
                schoolId, actorSchoolUserId);
        }
    }
}

/*
 * A contract for sending one HTML email to one recipient, with optional attachments.
 */
namespace EvvoRix.Email;

public interface IEmailSender
{
    Task SendAsync(string toEmail, string toName, string subject, string htmlBody, CancellationToken cancellationToken = default, IReadOnlyList<EmailAttachment>? attachments = null);
}

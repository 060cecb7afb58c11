/*
 * Delivers email over SMTP. It uses the primary provider settings first and, if that send throws,
 * the fallback settings when a fallback host is set. Each attempt goes through SendViaAsync, which
 * builds a fresh HTML message with inline images and attachments and opens its own client.
 * Failures are only logged, so SendAsync returns normally whether or not the mail was sent.
 */
using System.Net;
using System.Net.Mail;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace EvvoRix.Email;

/// <summary>
/// Sends mail over plain SMTP (Resend by default). If the primary send throws and a fallback is
/// configured the message is retried on the fallback provider (default Mailtrap), then as a last
/// resort it is logged rather than surfaced to the caller, since email delivery must never break
/// a main flow.
/// </summary>
public sealed class SmtpEmailSender : IEmailSender
{
    private readonly ResendSettings _primary;
    private readonly MailTrapSettings _fallback;
    private readonly ILogger<SmtpEmailSender> _logger;

    public SmtpEmailSender(
        IOptions<ResendSettings> primary,
        IOptions<MailTrapSettings> fallback,
        ILogger<SmtpEmailSender> logger)
    {
        _primary = primary.Value;
        _fallback = fallback.Value;
        _logger = logger;
    }

    public async Task SendAsync(
        string toEmail,
        string toName,
        string subject,
        string htmlBody,
        CancellationToken cancellationToken = default,
        IReadOnlyList<EmailAttachment>? attachments = null)
    {
        // Any exception from the primary send is caught, cancellation included, and control falls
        // through to the fallback.
        try
        {
            await SendViaAsync(_primary, toEmail, toName, subject, htmlBody, attachments, cancellationToken);
            _logger.LogInformation("Sent email '{Subject}' to {To}.", subject, toEmail);
            return;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to send email '{Subject}' to {To} via primary provider.", subject, toEmail);
        }

        // Last-ditch: try the fallback provider before giving up. Skipped when no fallback host
        // is configured, so an unset MailTrap config does not throw a second time.
        if (string.IsNullOrWhiteSpace(_fallback.Host))
        {
            // The primary failure has already been logged, so the method returns without throwing.
            return;
        }
        try
        {
            await SendViaAsync(_fallback, toEmail, toName, subject, htmlBody, attachments, cancellationToken);
            _logger.LogInformation("Sent email '{Subject}' to {To} via fallback provider.", subject, toEmail);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to send email '{Subject}' to {To} via fallback provider too.", subject, toEmail);
        }
    }

    private static async Task SendViaAsync(
        ISmtpSettings settings,
        string toEmail,
        string toName,
        string subject,
        string htmlBody,
        IReadOnlyList<EmailAttachment>? attachments,
        CancellationToken cancellationToken)
    {
        // Disposing the message also disposes its views, linked resources and attachments. A new
        // message is built for each attempt, so the fallback never reuses disposed parts.
        using var message = new MailMessage
        {
            From = new MailAddress(settings.FromEmail, settings.FromName),
            Subject = subject
        };
        // A blank display name means the address is used alone. A malformed toEmail makes
        // MailAddress throw, and SendAsync's catch absorbs that.
        message.To.Add(string.IsNullOrWhiteSpace(toName)
            ? new MailAddress(toEmail)
            : new MailAddress(toEmail, toName));

        // The body is sent only as an HTML view. No plain-text view is added.
        var html = AlternateView.CreateAlternateViewFromString(htmlBody, null, "text/html");
        // Each image is linked under a fixed content ID, so markup that refers to that ID shows it
        // inline rather than as an attachment.
        html.LinkedResources.Add(new LinkedResource(new MemoryStream(EmailAssets.Wordmark), "image/png")
        {
            ContentId = "renvovex-wordmark",
            TransferEncoding = System.Net.Mime.TransferEncoding.Base64
        });
        html.LinkedResources.Add(new LinkedResource(new MemoryStream(EmailAssets.Icon), "image/png")
        {
            ContentId = "renvovex-icon",
            TransferEncoding = System.Net.Mime.TransferEncoding.Base64
        });
        foreach (var s in EmailAssets.Socials)
        {
            html.LinkedResources.Add(new LinkedResource(new MemoryStream(s.Png), "image/png")
            {
                ContentId = s.ContentId,
                TransferEncoding = System.Net.Mime.TransferEncoding.Base64
            });
        }
        message.AlternateViews.Add(html);

        // A null attachments list is treated as empty.
        foreach (var attachment in attachments ?? [])
        {
            message.Attachments.Add(new System.Net.Mail.Attachment(
                new MemoryStream(attachment.Content), attachment.FileName, attachment.ContentType));
        }

        using var client = new SmtpClient(settings.Host, settings.Port)
        {
            EnableSsl = settings.EnableSsl
        };
        // With no username the send carries no credentials.
        if (!string.IsNullOrEmpty(settings.Username))
        {
            client.Credentials = new NetworkCredential(settings.Username, settings.Password);
        }

        await client.SendMailAsync(message, cancellationToken);
    }
}

/*
 * The connection and sender details that SmtpEmailSender reads to make each SMTP send.
 */
namespace EvvoRix.Email;

public interface ISmtpSettings
{
    string Host { get; }
    int Port { get; }
    bool EnableSsl { get; }
    string Username { get; }
    string Password { get; }
    string FromEmail { get; }
    string FromName { get; }
}

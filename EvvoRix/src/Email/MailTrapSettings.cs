/*
 * Holds bindable SMTP settings that implement ISmtpSettings. Unset values default to port 587 with
 * SSL on, an empty host and empty credentials, and a fixed sender name and address.
 */
namespace EvvoRix.Email;

/// <summary>
/// SMTP credentials and sender metadata for Mailtrap.
/// </summary>
public class MailTrapSettings : ISmtpSettings
{
    public string Password { get; set; } = string.Empty;
    public string Host { get; set; } = string.Empty;
    public int Port { get; set; } = 587;
    public bool EnableSsl { get; set; } = true;
    public string Username { get; set; } = string.Empty;
    public string FromEmail { get; set; } = "no-reply@notifications.renvovex.com";
    public string FromName { get; set; } = "Renvovex";
}

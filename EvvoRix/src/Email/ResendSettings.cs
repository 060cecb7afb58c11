/*
 * Holds bindable SMTP settings that implement ISmtpSettings. Without a configured section, the
 * defaults describe a local server on port 1025 with SSL off and empty credentials.
 */
namespace EvvoRix.Email;

/// <summary>
/// SMTP credentials and sender metadata for Resend.
/// </summary>
public class ResendSettings : ISmtpSettings
{
    public string Password { get; set; } = string.Empty;
    public string Host { get; set; } = "localhost";
    public int Port { get; set; } = 1025;
    public bool EnableSsl { get; set; } = false;
    public string Username { get; set; } = string.Empty;
    public string FromEmail { get; set; } = "hello@renvovex.com";
    public string FromName { get; set; } = "Renvovex";
}

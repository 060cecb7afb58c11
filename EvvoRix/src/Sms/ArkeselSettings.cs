namespace EvvoRix.Sms;

/// <summary>
/// Bound from the "ArkeselSettings" section by AddRenvovexSms.
/// </summary>
public class ArkeselSettings
{
    /// <summary>
    /// API base address; must end with a slash so "sms/send" stays under it.
    /// </summary>
    public string BaseUrl { get; set; } = string.Empty;

    public string ApiKey { get; set; } = string.Empty;

    /// <summary>
    /// Sender ID shown on the recipient's phone.
    /// </summary>
    public string Sender { get; set; } = string.Empty;
}

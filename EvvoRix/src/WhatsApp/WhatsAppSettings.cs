namespace EvvoRix.WhatsApp;

/// <summary>
/// Bound from the "WhatsAppSettings" section by AddRenvovexWhatsApp.
/// </summary>
public class WhatsAppSettings
{
    /// <summary>
    /// Graph API base address; must end with a slash.
    /// </summary>
    public string BaseUrl { get; set; } = string.Empty;

    public string AccessToken { get; set; } = string.Empty;

    public string PhoneNumberId { get; set; } = string.Empty;

    /// <summary>
    /// Meta App Secret that signs webhook deliveries.
    /// </summary>
    public string AppSecret { get; set; } = string.Empty;

    /// <summary>
    /// Token echoed back by Meta's one-time webhook verification.
    /// </summary>
    public string WebhookVerifyToken { get; set; } = string.Empty;

    /// <summary>
    /// Approved template for announcements sent outside the messaging window; blank turns
    /// WhatsApp announcements off.
    /// </summary>
    public string AnnouncementTemplateName { get; set; } = string.Empty;

    public string AnnouncementTemplateLanguage { get; set; } = string.Empty;
}

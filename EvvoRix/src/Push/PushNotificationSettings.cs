namespace EvvoRix.Push;

/// <summary>
/// Push sender settings. Both values default to empty strings when not configured.
/// </summary>
public class PushNotificationSettings
{
    public string ProjectId { get; set; } = string.Empty;

    public string CredentialsBase64 { get; set; } = string.Empty;
}

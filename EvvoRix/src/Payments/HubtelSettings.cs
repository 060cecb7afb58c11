namespace EvvoRix.Payments;

/// <summary>
/// Gateway endpoints and the platform's own account, credentials and fee rules.
/// </summary>
public class HubtelSettings
{
    /// <summary>POST items/initiate endpoint.</summary>
    public string PaymentUrl { get; set; } = "https://payproxyapi.hubtel.com/items/initiate";

    /// <summary>IP address Hubtel calls from.</summary>
    public string HubtelIp { get; set; } = "108.129.40.25";

    /// <summary>Renvovex's own Hubtel collection account.</summary>
    public string PlatformCollectionAccountNumber { get; set; } = string.Empty;

    /// <summary>Renvovex's own Hubtel API credentials.</summary>
    public string PlatformApiKey { get; set; } = string.Empty;
    public string PlatformApiSecret { get; set; } = string.Empty;

    /// <summary>1.95% by default.</summary>
    public decimal FeePercent { get; set; } = 1.95m;

    /// <summary>Hard ceiling on the fee, in major currency units.</summary>
    public decimal FeeCapMajor { get; set; } = 20m;
}

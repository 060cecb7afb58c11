using System.ComponentModel.DataAnnotations;

namespace EvvoRix.Payments;

/// <summary>
/// Bound from configuration; every string defaults to empty, so an unset key stays empty rather
/// than null.
/// </summary>
public class PaystackSettings
{
    public string SecretKey { get; set; } = string.Empty;
    public string PublicKey { get; set; } = string.Empty;
    public string BaseUrl { get; set; } = string.Empty;

    /// <summary>
    /// Base URL of the hosted invoice payment page.
    /// </summary>
    public string InvoicePaymentLinkUrl { get; set; } = string.Empty;

    /// <summary>
    /// The platform's fee, in percent.
    /// </summary>
    public decimal PlatformFeePercent { get; set; } = 2.5m;
}

namespace EvvoRix.Payments;

/// <summary>
/// Body of a hosted checkout start. ClientReference is the only link back to the order, since the
/// status check looks the payment up by it alone.
/// </summary>
public record HubtelCheckoutRequest
{
    /// <summary>Major currency unit (e.g. GHS), NOT pesewas. Hubtel's API expects major units.</summary>
    public required decimal AmountMajor { get; init; }

    /// <summary>Sanitised before sending: only letters, numbers, whitespace, hyphen, period, comma; 100 char max.</summary>
    public required string Description { get; init; }

    /// <summary>Webhook Hubtel POSTs the transaction status to. Must be fully-qualified and publicly reachable.</summary>
    public required string CallbackUrl { get; init; }

    /// <summary>Where Hubtel redirects the browser after a successful checkout.</summary>
    public required string ReturnUrl { get; init; }

    /// <summary>Where Hubtel redirects the browser if the customer cancels checkout.</summary>
    public required string CancellationUrl { get; init; }

    /// <summary>
    /// The caller's own correlation key. The transaction status check looks the payment up by it.
    /// </summary>
    public required string ClientReference { get; init; }
}

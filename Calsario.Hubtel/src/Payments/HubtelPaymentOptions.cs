using System.Diagnostics.CodeAnalysis;

namespace Calsario.Hubtel.Payments;

/// <summary>
/// Configuration options for Hubtel payment requests.
/// </summary>
public sealed class HubtelPaymentOptions : Internal.IHubtelApiCredentials, Internal.IHasCollectionAccountNumber
{
    /// <summary>The configuration section name.</summary>
    public const string SectionName = "Hubtel:Payments";

    /// <summary>
    /// Gets or sets the client identifier generated on the Hubtel Payments dashboard. It is
    /// used as the basic-authentication username on the Payproxy API. Authentication uses
    /// <see cref="ApiKey"/> and <see cref="ApiSecret"/>, not <see cref="CollectionAccountNumber"/>.
    /// </summary>
    public string ApiKey { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the client secret paired with <see cref="ApiKey"/>. It is used as the
    /// basic-authentication password for Hubtel transaction API calls.
    /// </summary>
    public string ApiSecret { get; set; } = string.Empty;

    /// <summary>Gets or sets the default Hubtel account number used for Direct Receive payments.</summary>
    public string CollectionAccountNumber { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the legacy account-number alias. This does not authenticate API calls.
    /// Use <see cref="CollectionAccountNumber"/> instead.
    /// </summary>
    [Obsolete("Use CollectionAccountNumber instead. This alias exists only for backward compatibility.")]
    public string MerchantAccountNumber
    {
        // Both accessors go to CollectionAccountNumber, so configuration bound to either name sets
        // the same value.
        get => CollectionAccountNumber;
        set => CollectionAccountNumber = value;
    }

    /// <summary>
    /// Gets or sets the URL that overrides the account-level callback used when a request omits
    /// <see cref="Models.CreatePaymentRequest.CallbackUrl"/>.
    /// </summary>
    public Uri? CallbackUrl { get; set; }

    /// <summary>Gets or sets the default return URL for the Hubtel checkout.</summary>
    public Uri? ReturnUrl { get; set; }

    /// <summary>Gets or sets the default cancellation URL for the Hubtel checkout.</summary>
    public Uri? CancellationUrl { get; set; }

    /// <summary>Gets or sets the Hubtel Direct Receive initiation endpoint.</summary>
    public Uri InitiateEndpoint { get; set; } =
        new("https://payproxyapi.hubtel.com/items/initiate");

    /// <summary>Gets or sets the Hubtel transaction status endpoint template.</summary>
    /// <remarks>Use the <c>{merchantAccountNumber}</c> placeholder for the merchant account.</remarks>
    public string TransactionStatusEndpointTemplate { get; set; } =
        "https://api-txnstatus.hubtel.com/transactions/{merchantAccountNumber}/status";

    /// <summary>Gets or sets the HTTP request timeout applied to Hubtel transaction API calls.</summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(45);

    /// <summary>
    /// The payment API sends ApiKey as the basic-auth username and ApiSecret as the password.
    /// </summary>
    string Internal.IHubtelApiCredentials.BasicAuthUsername => ApiKey;

    string Internal.IHubtelApiCredentials.BasicAuthPassword => ApiSecret;

    /// <summary>
    /// The secret is masked, but ApiKey and the account number appear in plain text.
    /// </summary>
    public override string ToString() =>
        $"{nameof(HubtelPaymentOptions)} {{ ApiKey = {ApiKey}, ApiSecret = ***, " +
        $"CollectionAccountNumber = {CollectionAccountNumber}, InitiateEndpoint = {InitiateEndpoint} }}";
}

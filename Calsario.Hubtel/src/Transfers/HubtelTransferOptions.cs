namespace Calsario.Hubtel.Transfers;

using Calsario.Hubtel.Internal;

/// <summary>Configures authentication and default accounts for Hubtel Transfers.</summary>
public sealed class HubtelTransferOptions : IHubtelApiCredentials, IHasCollectionAccountNumber
{
    /// <summary>
    /// Configuration section these options bind from.
    /// </summary>
    public const string SectionName = "Hubtel:Transfers";

    /// <summary>Gets or sets the Hubtel basic-auth username, usually the API Key shown in the portal.</summary>
    public string ApiKey { get; set; } = string.Empty;

    /// <summary>Gets or sets the Hubtel basic-auth password, usually the API Secret shown in the portal.</summary>
    public string ApiSecret { get; set; } = string.Empty;

    /// <summary>
    /// The API key and secret become the basic-auth username and password expected by the shared
    /// base client.
    /// </summary>
    string IHubtelApiCredentials.BasicAuthUsername => this.ApiKey;
    string IHubtelApiCredentials.BasicAuthPassword => this.ApiSecret;

    /// <summary>Gets or sets the POS Sales ID used as the default collection account.</summary>
    public string CollectionAccountNumber { get; set; } = string.Empty;

    /// <summary>Gets or sets the disbursement account used to fund bank and Mobile Money transfers.</summary>
    public string DisbursementAccountNumber { get; set; } = string.Empty;

    /// <summary>Gets or sets the per-request HTTP timeout.</summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(45);

    /// <summary>
    /// ApiKey and the account numbers are printed as they are, but ApiSecret is always masked, so
    /// logging the options never shows the password.
    /// </summary>
    public override string ToString()
        => $"{nameof(HubtelTransferOptions)} {{ ApiKey = {this.ApiKey}, ApiSecret = ***, " +
           $"CollectionAccountNumber = {this.CollectionAccountNumber}, " +
           $"DisbursementAccountNumber = {this.DisbursementAccountNumber} }}";
}

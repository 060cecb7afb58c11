using Calsario.Hubtel.Internal;

namespace Calsario.Hubtel.Verification;

/// <summary>Raw Hubtel verification API configuration.</summary>
public sealed class HubtelVerificationOptions : IHubtelApiCredentials, IHasCollectionAccountNumber
{
    /// <summary>Configuration section name used by <c>AddHubtelVerificationApi</c>.</summary>
    public const string SectionName = "Hubtel:Verification";

    /// <summary>Hubtel merchant API key. Basic Auth username.</summary>
    public string ApiKey { get; set; } = string.Empty;

    /// <summary>Hubtel merchant API secret. Basic Auth password.</summary>
    public string ApiSecret { get; set; } = string.Empty;

    /// <summary>Hubtel POS sales ID / wallet account number for verification endpoints.</summary>
    public string CollectionAccountNumber { get; set; } = string.Empty;

    /// <summary>Hubtel public verification environment. Default is https://rnv.hubtel.com/.</summary>
    public Uri BaseAddress { get; set; } = new("https://rnv.hubtel.com/");

    /// <summary>
    /// Explicit implementations map the key and secret onto Basic Auth without adding public
    /// members.
    /// </summary>
    string IHubtelApiCredentials.BasicAuthUsername => ApiKey;
    string IHubtelApiCredentials.BasicAuthPassword => ApiSecret;

    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(45);

    public override string ToString() =>
        $"{nameof(HubtelVerificationOptions)} {{ ApiKey = {ApiKey}, ApiSecret = ***, " +
        $"CollectionAccountNumber = {CollectionAccountNumber}, BaseAddress = {BaseAddress} }}";
}

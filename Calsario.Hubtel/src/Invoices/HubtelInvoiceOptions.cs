using System.Diagnostics.CodeAnalysis;
using Calsario.Hubtel.Internal;

namespace Calsario.Hubtel.Invoices;

/// <summary>
/// Configuration options for the Hubtel Invoice API.
/// </summary>
public sealed class HubtelInvoiceOptions : Internal.IHubtelApiCredentials, IHasCollectionAccountNumber
{
    /// <summary>The configuration section name.</summary>
    public const string SectionName = "Hubtel:Invoicing";

    /// <summary>
    /// Gets or sets the Hubtel dashboard client identifier, sent in the
    /// <c>x-hubtel-client-id</c> header with every Invoice API request.
    /// </summary>
    /// <remarks>
    /// Hubtel's Invoice API requires two credential headers on every request:
    /// <c>x-hubtel-client-id</c> (this value) and <c>x-hubtel-api-key</c>
    /// (<see cref="ApiKey"/>). This contrasts with the Payment API, which uses HTTP
    /// basic authentication. Always treat the value as a secret: never log, echo in an
    /// exception, or commit it to source control.
    /// </remarks>
    public string ApiId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the Hubtel dashboard API key, sent in the <c>x-hubtel-api-key</c> header
    /// with every Invoice API request. Treat it as a secret: never log, echo in an
    /// exception, or commit it to source control.
    /// </summary>
    public string ApiKey { get; set; } = string.Empty;

    /// <summary>Gets or sets the default Hubtel account number used when an invoice omits one.</summary>
    public string CollectionAccountNumber { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the account-level callback used for invoices that do not override it.
    /// </summary>
    public Uri? CallbackUrl { get; set; }

    /// <summary>Gets or sets the Invoice API base address.</summary>
    public Uri BaseAddress { get; set; } = new("https://invoicing.hubtel.com/");

    /// <summary>Gets or sets the HTTP request timeout.</summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(45);

    /// <summary>
    /// The invoice API puts ApiId and ApiKey into the two basic-auth slots of the shared
    /// credentials interface.
    /// </summary>
    string IHubtelApiCredentials.BasicAuthUsername => ApiId;

    string IHubtelApiCredentials.BasicAuthPassword => ApiKey;

    /// <summary>
    /// Both ApiId and the key are masked.
    /// </summary>
    public override string ToString() =>
        $"{nameof(HubtelInvoiceOptions)} {{ ApiId = ***, ApiKey = ***, " +
        $"CollectionAccountNumber = {CollectionAccountNumber}, BaseAddress = {BaseAddress} }}";
}

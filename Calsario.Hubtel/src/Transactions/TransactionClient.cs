/*
 * Queries Hubtel for a transaction's status using the payment options. A lookup by client
 * reference is wrapped into a TransactionStatusRequest. The request's account number, or the
 * configured default, fills the endpoint template, and the reference and Hubtel transaction ID are
 * added as query parameters before a GET returns the response envelope.
 */
using System.Net.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Calsario.Hubtel.Internal;
using Calsario.Hubtel.Models;
using Calsario.Hubtel.Payments;
using Calsario.Hubtel.Transactions.Models;

namespace Calsario.Hubtel.Transactions;

internal sealed class TransactionClient : HubtelApiClient, ITransactionClient
{
    private readonly HubtelPaymentOptions _options;

    public TransactionClient(
        HttpClient httpClient,
        IOptions<HubtelPaymentOptions> options,
        ILogger? logger = null)
        : base(httpClient, RequireOptions(options), logger)
    {
        _options = options.Value;
    }

    protected override string ErrorSourceName => "Hubtel";

    public Task<HubtelResponse<TransactionStatus>> GetStatusAsync(
        string clientReference,
        CancellationToken cancellationToken = default)
    {
        // The reference passes through RequestUtilities.Required before being wrapped, then the
        // request overload runs its own checks.
        return GetStatusAsync(new TransactionStatusRequest
        {
            ClientReference = RequestUtilities.Required(clientReference, nameof(clientReference))
        }, cancellationToken);
    }

    public Task<HubtelResponse<TransactionStatus>> GetStatusAsync(
        TransactionStatusRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Either identifier is enough; the request is rejected only when both are null, empty or
        // whitespace.
        if (string.IsNullOrWhiteSpace(request.ClientReference) &&
            string.IsNullOrWhiteSpace(request.HubtelTransactionId))
        {
            throw new ArgumentException(
                "A client reference or Hubtel transaction ID is required.",
                nameof(request));
        }

        // Only a null request account number falls back to the default; an empty string is kept as
        // is.
        var merchantAccountNumber = request.CollectionAccountNumber ?? _options.CollectionAccountNumber;
        var requestUri = RequestUtilities.WithQuery(
            RequestUtilities.ExpandMerchantTemplate(
                _options.TransactionStatusEndpointTemplate, merchantAccountNumber),
            new KeyValuePair<string, string?>("clientReference", request.ClientReference),
            new KeyValuePair<string, string?>("hubtelTransactionId", request.HubtelTransactionId));

        return GetAsync<HubtelResponse<TransactionStatus>>(requestUri, cancellationToken);
    }

    private static HubtelPaymentOptions RequireOptions(IOptions<HubtelPaymentOptions> options)
    {
        ArgumentNullException.ThrowIfNull(options);
        return options.Value;
    }
}

/*
 * Builds and sends the Hubtel payment-initiation request. The constructor hands the options to the
 * shared HubtelApiClient base. InitiateAsync checks the request, fills any missing URLs and
 * account number from those options, and posts the payload to the configured initiate endpoint,
 * returning Hubtel's response envelope.
 */
using System.Net.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Calsario.Hubtel.Internal;
using Calsario.Hubtel.Models;
using Calsario.Hubtel.Payments.Models;

namespace Calsario.Hubtel.Payments;

internal sealed class PaymentClient : HubtelApiClient, IPaymentClient
{
    private readonly HubtelPaymentOptions _options;

    /// <summary>
    /// RequireOptions runs inside the base-constructor call, so a null options wrapper fails with
    /// ArgumentNullException before the base sees it.
    /// </summary>
    public PaymentClient(
        HttpClient httpClient,
        IOptions<HubtelPaymentOptions> options,
        ILogger? logger = null)
        : base(httpClient, RequireOptions(options), logger)
    {
        _options = options.Value;
    }

    protected override string ErrorSourceName => "Hubtel";

    public Task<HubtelResponse<Payment>> InitiateAsync(
        CreatePaymentRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (request.TotalAmount <= 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(request),
                "The payment total must be greater than zero.");
        }

        ArgumentException.ThrowIfNullOrWhiteSpace(request.Description, nameof(request));
        // Request values win over option defaults. When no client reference is given, a new GUID
        // string is generated per call, so two calls without one carry different references.
        var payload = new
        {
            totalAmount = request.TotalAmount,
            description = request.Description,
            callbackUrl = request.CallbackUrl?.ToString() ?? _options.CallbackUrl?.ToString(),
            returnUrl = request.ReturnUrl?.ToString() ?? _options.ReturnUrl?.ToString(),
            cancellationUrl = request.CancellationUrl?.ToString() ?? _options.CancellationUrl?.ToString(),
            merchantAccountNumber = request.CollectionAccountNumber ?? _options.CollectionAccountNumber,
            clientReference = request.ClientReference ?? Guid.NewGuid().ToString(),
            payeeName = request.PayeeName,
            payeeMobileNumber = request.PayeeMobileNumber,
            payeeEmail = request.PayeeEmail
        };

        return PostAsync<HubtelResponse<Payment>>(
            _options.InitiateEndpoint,
            payload,
            cancellationToken);
    }

    private static HubtelPaymentOptions RequireOptions(
        IOptions<HubtelPaymentOptions> options)
    {
        ArgumentNullException.ThrowIfNull(options);
        return options.Value;
    }
}

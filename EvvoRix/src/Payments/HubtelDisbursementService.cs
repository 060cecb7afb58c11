/*
 * Calls Hubtel over HTTP to pay out to recipients and bank accounts, move funds from the merchant
 * account to a disbursement account, read balances and look up the status of earlier payouts and
 * transfers. Every call creates the named "Hubtel" client, sends HTTP Basic auth built from the
 * key and secret, and asks for JSON. Failures are reported without throwing, with one exception: a
 * missing disbursement account throws when it is checked outside a try block. Payout and transfer
 * calls return a HubtelDisbursementResult whose second flag is set whenever the outcome still
 * needs later confirmation. Status checks return null, and balance reads return an ErrorReason.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace EvvoRix.Payments;

public sealed class HubtelDisbursementService : IHubtelDisbursementService
{
    /// <summary>
    /// Fixed texts put into results in place of Hubtel's own messages; the raw response body goes
    /// only to the logs.
    /// </summary>
    private const string BalanceUnavailableReason = "Unavailable right now. Please try again shortly.";
    private const string TransferFailedReason = "This transfer couldn't be completed. Please try again shortly.";
    private const string TransferStatusUnknownReason = "Status unknown - Hubtel didn't confirm in time. This will be automatically verified.";

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<HubtelDisbursementService> _logger;

    public HubtelDisbursementService(IHttpClientFactory httpClientFactory, ILogger<HubtelDisbursementService> logger)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    /// <summary>
    /// The disbursement account is read before PostSendAsync's try block, so credentials without
    /// one make this throw InvalidOperationException to the caller instead of returning a result.
    /// </summary>
    public Task<HubtelDisbursementResult> SendMoneyAsync(HubtelCredentials credentials, HubtelSendMoneyRequest request, CancellationToken cancellationToken = default)
    {
        var url = HubtelUrls.BuildSendMoneyUrl(RequireDisbursementAccount(credentials));

        // JsonContent.Create writes dictionary keys exactly as given and keeps null values, so
        // each key's spelling is what goes on the wire. Math.Round uses banker's rounding: 10.125
        // is sent as 10.12 and 10.135 as 10.14.
        var payload = new Dictionary<string, object?>
        {
            ["RecipientName"] = request.RecipientName,
            ["RecipientMsisdn"] = request.RecipientMsisdn,
            ["CustomerEmail"] = request.CustomerEmail,
            ["Channel"] = request.Channel,
            ["Amount"] = Math.Round(request.AmountMajor, 2),
            ["PrimaryCallbackURL"] = request.PrimaryCallbackUrl,
            ["Description"] = request.Description,
            ["ClientReference"] = request.ClientReference
        };

        return PostSendAsync(credentials, url, payload, cancellationToken);
    }

    /// <summary>
    /// The bank code is passed to the URL builder rather than put into the body. As in
    /// SendMoneyAsync, a missing disbursement account throws before any request is made.
    /// </summary>
    public Task<HubtelDisbursementResult> SendToBankAsync(HubtelCredentials credentials, HubtelSendToBankRequest request, CancellationToken cancellationToken = default)
    {
        var url = HubtelUrls.BuildSendToBankUrl(RequireDisbursementAccount(credentials), request.BankCode);

        var payload = new Dictionary<string, object?>
        {
            ["Amount"] = Math.Round(request.AmountMajor, 2),
            ["PrimaryCallbackURL"] = request.PrimaryCallbackUrl,
            ["Description"] = request.Description,
            ["BankAccountNumber"] = request.BankAccountNumber,
            ["BankAccountName"] = request.BankAccountName,
            ["RecipientPhoneNumber"] = request.RecipientPhoneNumber,
            ["BankName"] = request.BankName,
            ["BankBranch"] = request.BankBranch,
            ["BankBranchCode"] = request.BankBranchCode,
            ["ClientReference"] = request.ClientReference
        };

        return PostSendAsync(credentials, url, payload, cancellationToken);
    }

    /// <summary>
    /// Shared by both payout kinds and turns every reply into one of four results. Code 0000 is
    /// success and settled. Code 0001 is success and still pending. Any other code is a definite
    /// failure that keeps that code. A bad reply or an exception gives an unknown outcome with both
    /// the success flag and the code empty.
    /// </summary>
    private async Task<HubtelDisbursementResult> PostSendAsync(HubtelCredentials credentials, string url, Dictionary<string, object?> payload, CancellationToken cancellationToken)
    {
        try
        {
            var client = _httpClientFactory.CreateClient("Hubtel");

            using var httpRequest = new HttpRequestMessage(HttpMethod.Post, url);
            httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic", BuildAuthHeader(credentials.ApiKey, credentials.ApiSecret));
            httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            httpRequest.Content = JsonContent.Create(payload);

            // Cancellation surfaces here as an exception, so the outer catch turns a cancelled
            // payout into an unknown outcome rather than letting it propagate.
            var response = await client.SendAsync(httpRequest, cancellationToken);
            var body = await response.Content.ReadAsStringAsync(cancellationToken);

            // A non-2xx status or blank body is not marked failed. It becomes unknown, so the
            // reference can later be checked with CheckTransactionStatusAsync.
            if (!response.IsSuccessStatusCode || string.IsNullOrWhiteSpace(body))
            {
                _logger.LogError("Hubtel disbursement call returned HTTP {StatusCode}: {Body} - URL {Url}",
                    response.StatusCode, body, url);
                return new HubtelDisbursementResult(false, true, null, HubtelDisbursementService.TransferStatusUnknownReason);
            }

            HubtelSendMoneyEnvelope? envelope;
            try
            {
                // Case-insensitive matching lets both "ResponseCode" and "responseCode" bind. A
                // body of literally "null" deserializes to a null envelope, which falls through to
                // the missing-code branch below.
                envelope = JsonSerializer.Deserialize<HubtelSendMoneyEnvelope>(body,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            }
            catch (JsonException)
            {
                _logger.LogError("Hubtel disbursement call returned a non-JSON response: {Body}", body);
                return new HubtelDisbursementResult(false, true, null, HubtelDisbursementService.TransferStatusUnknownReason);
            }

            var responseCode = envelope?.ResponseCode;

            // 0000 is accepted as done and 0001 as accepted but still pending. A missing code
            // leaves the outcome unknown. Any other code is treated as a definite failure with
            // the generic reason.
            if (responseCode is null)
            {
                _logger.LogError("Hubtel disbursement call returned no response code: {Body}", body);
                return new HubtelDisbursementResult(false, true, null, TransferStatusUnknownReason);
            }

            if (responseCode == "0000")
                return new HubtelDisbursementResult(true, false, responseCode, envelope?.Data?.Description, envelope?.Data);

            if (responseCode == "0001")
                return new HubtelDisbursementResult(true, true, responseCode, envelope?.Data?.Description, envelope?.Data);

            _logger.LogError("Hubtel disbursement call failed. ResponseCode {Code}: {Message} - raw body: {Body}",
                responseCode, envelope?.Data?.Description, body);
            // The generic reason replaces Hubtel's description, but the code and data are still
            // returned so callers can inspect them.
            return new HubtelDisbursementResult(false, false, responseCode, TransferFailedReason, envelope?.Data);
        }
        catch (Exception ex)
        {
            // Covers network errors, timeouts and cancellation. JSON errors are handled above, so
            // any exception here leaves the payout state unknown.
            _logger.LogError(ex, "HubtelDisbursementService threw calling {Url}", url);
            return new HubtelDisbursementResult(false, true, null, TransferStatusUnknownReason);
        }
    }

    /// <summary>
    /// Returns the payout's status data, or null for any HTTP error, blank body, unparseable JSON
    /// or exception. A null result therefore means "no answer", not "no transfer". Unlike the
    /// payout methods, the disbursement-account check runs inside the try block, so missing
    /// credentials log an error and yield null.
    /// </summary>
    public async Task<HubtelTransactionStatusData?> CheckTransactionStatusAsync(HubtelCredentials credentials, string clientReference, CancellationToken cancellationToken = default)
    {
        try
        {
            var client = _httpClientFactory.CreateClient("Hubtel");
            // The reference is escaped before being appended, e.g. "a b&c" becomes "a%20b%26c". A
            // null reference makes EscapeDataString throw, which the catch turns into null.
            var url = HubtelUrls.BuildSendMoneyStatusCheckUrl(RequireDisbursementAccount(credentials)) + "?clientReference=" + Uri.EscapeDataString(clientReference);

            using var httpRequest = new HttpRequestMessage(HttpMethod.Get, url);
            httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic", BuildAuthHeader(credentials.ApiKey, credentials.ApiSecret));
            httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var response = await client.SendAsync(httpRequest, cancellationToken);
            var body = await response.Content.ReadAsStringAsync(cancellationToken);

            if (!response.IsSuccessStatusCode || string.IsNullOrWhiteSpace(body))
            {
                _logger.LogWarning(
                    "Hubtel disbursement status check for reference {ClientReference} returned HTTP {StatusCode}: {Body}",
                    clientReference, response.StatusCode, body);
                return null;
            }

            // Bad JSON is not caught separately here and ends in the outer catch, logged as an
            // error.
            var envelope = JsonSerializer.Deserialize<HubtelTransactionStatusEnvelope>(body,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            return envelope?.Data;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "HubtelDisbursementService.CheckTransactionStatusAsync threw for reference {ClientReference}", clientReference);
            return null;
        }
    }

    /// <summary>
    /// Uses the merchant account, so it works even when no disbursement account is configured.
    /// </summary>
    public Task<HubtelBalanceQueryResult> GetCollectionBalanceAsync(HubtelCredentials credentials, CancellationToken cancellationToken = default)
        => GetBalanceAsync(credentials, HubtelUrls.BuildCollectionBalanceUrl(credentials.MerchantAccountNumber), cancellationToken);

    /// <summary>
    /// RequireDisbursementAccount runs while building the argument, before GetBalanceAsync's try
    /// block. A missing account therefore throws to the caller instead of giving an ErrorReason.
    /// </summary>
    public Task<HubtelBalanceQueryResult> GetDisbursementBalanceAsync(HubtelCredentials credentials, CancellationToken cancellationToken = default)
        => GetBalanceAsync(credentials, HubtelUrls.BuildDisbursementBalanceUrl(RequireDisbursementAccount(credentials)), cancellationToken);

    /// <summary>
    /// Fills either AmountMajor or ErrorReason, never both. An HTTP error, blank body, bad JSON,
    /// missing amount or exception all give the same unavailable reason.
    /// </summary>
    private async Task<HubtelBalanceQueryResult> GetBalanceAsync(HubtelCredentials credentials, string url, CancellationToken cancellationToken)
    {
        try
        {
            var client = _httpClientFactory.CreateClient("Hubtel");

            using var httpRequest = new HttpRequestMessage(HttpMethod.Get, url);
            httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic", BuildAuthHeader(credentials.ApiKey, credentials.ApiSecret));
            httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var response = await client.SendAsync(httpRequest, cancellationToken);
            var body = await response.Content.ReadAsStringAsync(cancellationToken);

            if (!response.IsSuccessStatusCode || string.IsNullOrWhiteSpace(body))
            {
                _logger.LogWarning("Hubtel balance query returned HTTP {StatusCode}: {Body} - URL {Url}",
                    response.StatusCode, body, url);
                return new HubtelBalanceQueryResult { ErrorReason = BalanceUnavailableReason };
            }

            var envelope = JsonSerializer.Deserialize<HubtelBalanceEnvelope>(body,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            // Only a missing amount counts as no data, so a reported balance of 0 is returned as a
            // valid amount.
            if (envelope?.Data?.Amount is null)
            {
                _logger.LogWarning("Hubtel balance query returned no data. ResponseCode {Code}: {Message} - raw body: {Body}",
                    envelope?.ResponseCode, envelope?.Message, body);
                return new HubtelBalanceQueryResult { ErrorReason = BalanceUnavailableReason };
            }

            return new HubtelBalanceQueryResult { AmountMajor = envelope.Data.Amount.Value };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "HubtelDisbursementService.GetBalanceAsync threw calling {Url}", url);
            return new HubtelBalanceQueryResult { ErrorReason = BalanceUnavailableReason };
        }
    }

    /// <summary>
    /// Moves funds out of the merchant account to the destination account named in the request, not
    /// the one in the credentials. Outcomes map as in PostSendAsync, except that "200" also counts
    /// as confirmed success.
    /// </summary>
    public async Task<HubtelDisbursementResult> TransferToDisbursementAsync(HubtelCredentials credentials, HubtelBalanceTransferRequest request, CancellationToken cancellationToken = default)
    {
        try
        {
            var client = _httpClientFactory.CreateClient("Hubtel");
            var url = HubtelUrls.BuildBalanceTransferUrl(credentials.MerchantAccountNumber);
            // The callback key is spelled PrimaryCallbackUrl here, and as with the payout bodies
            // it is sent exactly as written.
            var payload = new Dictionary<string, object?>
            {
                ["Description"] = request.Description,
                ["Amount"] = Math.Round(request.AmountMajor, 2),
                ["ClientReference"] = request.ClientReference,
                ["DestinationAccountNumber"] = request.DestinationAccountNumber,
                ["PrimaryCallbackUrl"] = request.PrimaryCallbackUrl
            };

            using var httpRequest = new HttpRequestMessage(HttpMethod.Post, url);
            httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic", BuildAuthHeader(credentials.ApiKey, credentials.ApiSecret));
            httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            httpRequest.Content = JsonContent.Create(payload);

            var response = await client.SendAsync(httpRequest, cancellationToken);
            var body = await response.Content.ReadAsStringAsync(cancellationToken);

            if (!response.IsSuccessStatusCode || string.IsNullOrWhiteSpace(body))
            {
                _logger.LogError("Hubtel balance transfer returned HTTP {StatusCode}: {Body}",
                    response.StatusCode, body);
                return new HubtelDisbursementResult(false, true, null, TransferStatusUnknownReason);
            }

            HubtelBalanceTransferEnvelope? envelope;
            try
            {
                envelope = JsonSerializer.Deserialize<HubtelBalanceTransferEnvelope>(body,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            }
            catch (JsonException)
            {
                _logger.LogError("Hubtel balance transfer returned a non-JSON response: {Body}", body);
                return new HubtelDisbursementResult(false, true, null, TransferStatusUnknownReason);
            }

            var responseCode = envelope?.ResponseCode;
            // A missing code leaves the outcome unknown, as for payouts.
            if (responseCode is null)
            {
                _logger.LogError("Hubtel balance transfer returned no response code: {Body}", body);
                return new HubtelDisbursementResult(false, true, null, TransferStatusUnknownReason);
            }

            // For example, "200" gives a success flag with the pending flag clear, "0001" sets
            // both flags, and "9999" falls into the failure branch below.
            var isConfirmedSuccess = responseCode is "0000" or "200";
            var isPending = responseCode == "0001";

            if (!isConfirmedSuccess && !isPending)
            {
                _logger.LogError("Hubtel balance transfer failed. ResponseCode {Code}: {Message} - raw body: {Body}",
                    responseCode, envelope?.Message, body);
                // Failed transfers carry no data, unlike failed payouts.
                return new HubtelDisbursementResult(false, false, responseCode, TransferFailedReason);
            }

            // The transfer data is copied field by field into the payout data type so callers
            // handle one result shape. The message is the envelope's Message rather than
            // Data.Description.
            var envelopeData = envelope?.Data;
            return new HubtelDisbursementResult(
                true,
                isPending,
                responseCode,
                envelope?.Message,
                envelopeData is null ? null : new HubtelSendMoneyResponseData
                {
                    ClientReference = envelopeData.ClientReference,
                    Description = envelopeData.Description,
                    Amount = envelopeData.Amount,
                    Charges = envelopeData.Charges,
                    Meta = envelopeData.Meta,
                    RecipientName = envelopeData.RecipientName
                });
        }
        catch (Exception ex)
        {
            // As for payouts, any exception, including cancellation, leaves the transfer outcome
            // unknown rather than failed.
            _logger.LogError(ex, "HubtelDisbursementService.TransferToDisbursementAsync threw");
            return new HubtelDisbursementResult(false, true, null, TransferStatusUnknownReason);
        }
    }

    /// <summary>
    /// Looks up a balance transfer against the merchant account and returns null on any failure, as
    /// CheckTransactionStatusAsync does.
    /// </summary>
    public async Task<HubtelTransferStatusData?> CheckTransferStatusAsync(HubtelCredentials credentials, string clientReference, CancellationToken cancellationToken = default)
    {
        try
        {
            var client = _httpClientFactory.CreateClient("Hubtel");
            var url = HubtelUrls.BuildTransferStatusCheckUrl(credentials.MerchantAccountNumber) + "?clientReference=" + Uri.EscapeDataString(clientReference);

            using var httpRequest = new HttpRequestMessage(HttpMethod.Get, url);
            httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic", BuildAuthHeader(credentials.ApiKey, credentials.ApiSecret));
            httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var response = await client.SendAsync(httpRequest, cancellationToken);
            var body = await response.Content.ReadAsStringAsync(cancellationToken);

            if (!response.IsSuccessStatusCode || string.IsNullOrWhiteSpace(body))
            {
                _logger.LogWarning(
                    "Hubtel transfer status check for reference {ClientReference} returned HTTP {StatusCode}: {Body}",
                    clientReference, response.StatusCode, body);
                return null;
            }

            var envelope = JsonSerializer.Deserialize<HubtelTransferStatusEnvelope>(body,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            return envelope?.Data;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "HubtelDisbursementService.CheckTransferStatusAsync threw for reference {ClientReference}", clientReference);
            return null;
        }
    }

    /// <summary>
    /// Only a null account number throws. Any non-null string is passed on to the URL builders.
    /// </summary>
    private static string RequireDisbursementAccount(HubtelCredentials credentials)
        => credentials.DisbursementAccountNumber
           ?? throw new InvalidOperationException("These credentials have no Disbursement Account Number set.");

    /// <summary>
    /// Produces the Basic credential from "key:secret" in UTF-8: key "k" and secret "s" give "k:s",
    /// which encodes to "azpz".
    /// </summary>
    private static string BuildAuthHeader(string apiKey, string apiSecret)
        => Convert.ToBase64String(Encoding.UTF8.GetBytes($"{apiKey}:{apiSecret}"));
}

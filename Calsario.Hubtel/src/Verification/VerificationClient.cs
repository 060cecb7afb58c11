/*
 * Verifies a bank account or mobile-money wallet against the configured Hubtel verification
 * service and returns the outcome as a VerificationResult. Each call first checks its arguments.
 * It then builds an absolute endpoint under the normalized base address, using the escaped
 * collection account number, and sends a GET through the inherited GetAsync. Only a
 * HubtelException is turned into a failed result, which carries that exception's message. Argument
 * errors, cancellation and every other exception still reach the caller.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Calsario.Hubtel.Internal;
using Calsario.Hubtel.Verification.Models;

namespace Calsario.Hubtel.Verification;

internal sealed class VerificationClient : HubtelApiClient, IVerificationClient
{
    private readonly HubtelVerificationOptions _options;
    private readonly Uri _baseAddress;

    public VerificationClient(HttpClient httpClient, IOptions<HubtelVerificationOptions> options, ILogger? logger = null)
        : base(httpClient, RequireOptions(options), logger)
    {
        _options = options.Value;

        // Ensures relative paths (e.g., "v2/...") resolve below the configured base address.
        _baseAddress = new Uri(_options.BaseAddress.AbsoluteUri.TrimEnd('/') + "/");
    }

    protected override string ErrorSourceName => "Hubtel Verification";

    public async Task<VerificationResult> VerifyBankAccountAsync(string bankCode, string accountNumber, CancellationToken cancellationToken = default)
    {
        RequestUtilities.Required(bankCode, nameof(bankCode));
        RequestUtilities.Required(accountNumber, nameof(accountNumber));

        // Each value is escaped as a single path segment, so an account number such as "12/3"
        // becomes "12%2F3" and does not add a segment.
        var endpoint = BuildEndpoint($"v2/merchantaccount/merchants/{AccountSegment}/bank/verify/{Uri.EscapeDataString(bankCode)}/{Uri.EscapeDataString(accountNumber)}");
        try
        {
            var response = await GetAsync<BankVerificationEnvelope>(endpoint, cancellationToken).ConfigureAwait(false);
            return new VerificationResult(true, response.Data.Name, response.Message);
        }
        catch (HubtelException exception)
        {
            return new VerificationResult(false, null, exception.Message);
        }
    }

    public async Task<VerificationResult> VerifyMobileMoneyAsync(string channel, string customerMsisdn, CancellationToken cancellationToken = default)
    {
        RequestUtilities.Required(channel, nameof(channel));
        RequestUtilities.Required(customerMsisdn, nameof(customerMsisdn));

        var endpoint = RequestUtilities.WithQuery(BuildEndpoint($"v2/merchantaccount/merchants/{AccountSegment}/mobilemoney/verify"),
            new KeyValuePair<string, string>("channel", channel),
            new KeyValuePair<string, string>("customerMsisdn", customerMsisdn));
        try
        {
            var response = await GetAsync<MobileMoneyVerificationEnvelope>(endpoint, cancellationToken).ConfigureAwait(false);
            return new VerificationResult(true, response.Data.Name, response.Message);
        }
        catch (HubtelException exception)
        {
            return new VerificationResult(false, null, exception.Message);
        }
    }

    private string AccountSegment => Uri.EscapeDataString(_options.CollectionAccountNumber);
    private Uri BuildEndpoint(string relativePath) => new(_baseAddress, relativePath);

    /// <summary>
    /// Runs before the base constructor, so a null options wrapper fails at once with
    /// ArgumentNullException and never reaches the base class or options.Value.
    /// </summary>
    private static HubtelVerificationOptions RequireOptions(IOptions<HubtelVerificationOptions> options)
    {
        ArgumentNullException.ThrowIfNull(options);
        return options.Value;
    }
}

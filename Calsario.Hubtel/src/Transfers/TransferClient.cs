/*
 * Calls Hubtel's transfer endpoints to send money to mobile money wallets and Ghana bank accounts,
 * check send status, read collection and disbursement balances, and move funds from collection to
 * disbursement. Each send method validates its request and copies it into an internal payload with
 * the amount rounded to two places. It builds the URL from a fixed host plus the escaped account
 * number from options, then hands off to a shared post helper that turns the response envelope
 * into a result record. Status and balance reads return null when the base GetAsync throws
 * HubtelException, while errors from sends and transfers propagate. The options read at
 * construction supply both the credentials passed to the base and the account numbers used in
 * every URL.
 */
namespace Calsario.Hubtel.Transfers;

using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Calsario.Hubtel.Internal;
using Calsario.Hubtel.Transfers.Models;

internal sealed class TransferClient : HubtelApiClient, ITransferClient
{
    /// <summary>
    /// Three hosts are used: sends go to one, send-status lookups to another, and balances and
    /// inter-account transfers to the third.
    /// </summary>
    private const string SendMoneyHost = "https://smp.hubtel.com/api/merchants/";
    private const string StatusHost = "https://smrsc.hubtel.com/api/merchants/";
    private const string BalanceHost = "https://trnf.hubtel.com/api/inter-transfers/";
    private readonly HubtelTransferOptions _options;

    /// <summary>
    /// RequireOptions runs inside the base call, so a null options argument throws
    /// ArgumentNullException before the base constructor runs. options.Value is then read again
    /// here to keep the account numbers.
    /// </summary>
    public TransferClient(HttpClient httpClient, IOptions<HubtelTransferOptions> options, ILogger? logger = null)
        : base(httpClient, RequireOptions(options), logger)
    {
        this._options = options.Value;
    }

    protected override string ErrorSourceName => "Hubtel Transfers";

    public Task<SendMoneyResult> SendMoneyAsync(SendMoneyRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // The reference is checked first: it must be non-blank and at most 36 characters.
        ValidateClientReference(request.ClientReference);
        RequestUtilities.Required(request.RecipientMsisdn, nameof(request));
        RequestUtilities.Required(request.Channel, nameof(request));
        RequestUtilities.Required(request.Description, nameof(request));
        // Zero and negative amounts throw ArgumentOutOfRangeException.
        ValidateAmount(request.Amount);

        var payload = new SendMoneyPayload
        {
            RecipientName = request.RecipientName,
            RecipientMsisdn = request.RecipientMsisdn,
            CustomerEmail = request.CustomerEmail,
            Channel = request.Channel,
            Amount = Round(request.Amount),
            PrimaryCallbackUrl = request.PrimaryCallbackUrl.ToString(),
            Description = request.Description,
            ClientReference = request.ClientReference
        };

        // The money comes from the disbursement account, whose number is escaped into the path
        // segment.
        var uri = new Uri(SendMoneyHost + AccountSegment(this._options.DisbursementAccountNumber) + "/send/mobilemoney");
        return this.PostSendMoneyAsync(uri, payload, cancellationToken);
    }

    public Task<SendMoneyResult> SendToBankAsync(SendToBankRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        ValidateClientReference(request.ClientReference);
        RequestUtilities.Required(request.BankCode, nameof(request));
        RequestUtilities.Required(request.BankAccountNumber, nameof(request));
        RequestUtilities.Required(request.Description, nameof(request));
        ValidateAmount(request.Amount);

        var payload = new SendToBankPayload
        {
            Amount = Round(request.Amount),
            PrimaryCallbackUrl = request.PrimaryCallbackUrl.ToString(),
            Description = request.Description,
            BankAccountNumber = request.BankAccountNumber,
            BankAccountName = request.BankAccountName,
            RecipientPhoneNumber = request.RecipientPhoneNumber,
            BankName = request.BankName,
            BankBranch = request.BankBranch,
            BankBranchCode = request.BankBranchCode,
            ClientReference = request.ClientReference
        };

        // The bank code is escaped as well, so code GMB produces a path ending in
        // /send/bank/gh/GMB.
        var uri = new Uri(
            SendMoneyHost + AccountSegment(this._options.DisbursementAccountNumber)
            + "/send/bank/gh/" + Uri.EscapeDataString(request.BankCode));
        return this.PostSendMoneyAsync(uri, payload, cancellationToken);
    }

    public async Task<TransferStatus?> GetSendStatusAsync(string clientReference, CancellationToken cancellationToken = default)
    {
        RequestUtilities.Required(clientReference, nameof(clientReference));
        var uri = RequestUtilities.WithQuery(
            new Uri(StatusHost + AccountSegment(this._options.DisbursementAccountNumber) + "/transactions/status"),
            new KeyValuePair<string, string>("clientReference", clientReference));

        try
        {
            // Any HubtelException from the lookup becomes null, so a null result does not tell the
            // caller which error occurred.
            var envelope = await this.GetAsync<TransferStatusEnvelope>(uri, cancellationToken).ConfigureAwait(false);
            return envelope.Data;
        }
        catch (HubtelException)
        {
            return null;
        }
    }

    /// <summary>
    /// Reads the balance from the same collection-account URL that TransferToDisbursementAsync
    /// posts to.
    /// </summary>
    public Task<decimal?> GetCollectionBalanceAsync(CancellationToken cancellationToken = default)
        => this.GetBalanceAsync(new Uri(BalanceHost + AccountSegment(this._options.CollectionAccountNumber)), cancellationToken);

    /// <summary>
    /// The disbursement balance is read under the prepaid path on the balance host.
    /// </summary>
    public Task<decimal?> GetDisbursementBalanceAsync(CancellationToken cancellationToken = default)
        => this.GetBalanceAsync(
            new Uri("https://trnf.hubtel.com/api/inter-transfers/prepaid/" + AccountSegment(this._options.DisbursementAccountNumber)),
            cancellationToken);

    public Task<TransferResult> TransferToDisbursementAsync(BalanceTransferRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        ValidateClientReference(request.ClientReference);
        RequestUtilities.Required(request.Description, nameof(request));
        ValidateAmount(request.Amount);

        var payload = new BalanceTransferPayload
        {
            Description = request.Description,
            Amount = Round(request.Amount),
            ClientReference = request.ClientReference,
            DestinationAccountNumber = this._options.DisbursementAccountNumber,
            PrimaryCallbackUrl = request.PrimaryCallbackUrl.ToString()
        };

        // Posted to the collection account's URL, since that is the account the money leaves.
        var uri = new Uri(BalanceHost + AccountSegment(this._options.CollectionAccountNumber));
        return this.PostBalanceTransferAsync(uri, payload, cancellationToken);
    }

    /// <summary>
    /// Looks the transfer up by collection account and reference; errors become null, as in
    /// GetSendStatusAsync.
    /// </summary>
    public async Task<BalanceTransferStatus?> GetBalanceTransferStatusAsync(string clientReference, CancellationToken cancellationToken = default)
    {
        RequestUtilities.Required(clientReference, nameof(clientReference));
        var uri = RequestUtilities.WithQuery(
            new Uri("https://trnf.hubtel.com/api/inter-transfers/status/" + AccountSegment(this._options.CollectionAccountNumber)),
            new KeyValuePair<string, string>("clientReference", clientReference));

        try
        {
            var envelope = await this.GetAsync<BalanceTransferStatusEnvelope>(uri, cancellationToken).ConfigureAwait(false);
            return envelope.Data;
        }
        catch (HubtelException)
        {
            return null;
        }
    }

    private async Task<SendMoneyResult> PostSendMoneyAsync(Uri uri, object payload, CancellationToken cancellationToken)
    {
        var envelope = await this.PostAsync<SendMoneyEnvelope>(uri, payload, cancellationToken).ConfigureAwait(false);

        // Success and Pending cannot both be true. A code other than 0000 or 0001 returns a result
        // with both flags false rather than throwing.
        return new SendMoneyResult(
            envelope.ResponseCode == "0000",
            envelope.ResponseCode == "0001",
            envelope.ResponseCode,
            ((IHubtelEnvelope)envelope).Message,
            envelope.Data);
    }

    private async Task<TransferResult> PostBalanceTransferAsync(Uri uri, object payload, CancellationToken cancellationToken)
    {
        var envelope = await this.PostAsync<TransferResultEnvelope>(uri, payload, cancellationToken).ConfigureAwait(false);

        // Balance transfers also count code 200 as success.
        return new TransferResult(
            envelope.ResponseCode is "0000" or "200",
            envelope.ResponseCode == "0001",
            envelope.ResponseCode,
            ((IHubtelEnvelope)envelope).Message,
            envelope.Data);
    }

    private async Task<decimal?> GetBalanceAsync(Uri uri, CancellationToken cancellationToken)
    {
        try
        {
            var envelope = await this.GetAsync<BalanceEnvelope>(uri, cancellationToken).ConfigureAwait(false);
            // Returns null when the envelope carries no data, and also when the call throws
            // HubtelException below.
            return envelope.Data?.Amount;
        }
        catch (HubtelException)
        {
            return null;
        }
    }

    /// <summary>
    /// Escaping stops an account number that contains a character such as / or ? from changing the
    /// URL path.
    /// </summary>
    private static string AccountSegment(string accountNumber) => Uri.EscapeDataString(accountNumber);

    /// <summary>
    /// Away-from-zero rounding sends 2.345 as 2.35, where the default round-half-to-even would give
    /// 2.34.
    /// </summary>
    private static decimal Round(decimal amount)
        => Math.Round(amount, 2, MidpointRounding.AwayFromZero);

    private static void ValidateAmount(decimal amount)
    {
        if (amount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(amount), "The transfer amount must be greater than zero.");
        }
    }

    private static void ValidateClientReference(string clientReference)
    {
        RequestUtilities.Required(clientReference, nameof(clientReference));
        // A 37-character reference throws ArgumentException; exactly 36 characters passes.
        if (clientReference.Length > 36)
        {
            throw new ArgumentException("The client reference must be 36 characters or fewer.", nameof(clientReference));
        }
    }

    private static HubtelTransferOptions RequireOptions(IOptions<HubtelTransferOptions> options)
    {
        // This method is static so it can run in the constructor's base-call argument list.
        ArgumentNullException.ThrowIfNull(options);
        return options.Value;
    }
}

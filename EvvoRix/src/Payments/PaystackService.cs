/*
 * Wraps the Paystack API for the rest of the app: it starts and verifies transactions, creates and
 * updates partner sub-accounts with split settlement, resolves bank accounts, lists Ghanaian
 * banks, reads the balance, checks webhook signatures and works out the platform surcharge. Most
 * calls go through the typed Calsario Paystack client. Sub-account read-back instead sends
 * hand-built GET requests through GetJsonAsync and reads fields with the lenient Str, Long, Dec,
 * Flag and Date helpers. Each public method that reaches Paystack or Redis catches exceptions and
 * returns a failure result or an empty bank list, so callers check the result rather than catch.
 * Bank lists are cached in Redis for two hours per list type.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Calsario.Paystack;
using Calsario.Paystack.Miscellaneous.Models;
using Calsario.Paystack.Subaccounts.Models;
using Calsario.Paystack.Transactions.Models;
using Calsario.Paystack.Transfers.Models;
using Calsario.Paystack.Verification.Models;
using Calsario.Paystack.Webhooks;
using System.Text.Json;
using StackExchange.Redis;

namespace EvvoRix.Payments;

/// <summary>
/// Serves both the per-order payment interface and the platform-level one from one instance, so
/// both share the same client, settings and Redis connection.
/// </summary>
public sealed class PaystackService : IPaymentService, IPlatformPaymentService
{
    /// <summary>
    /// Used only by GetJsonAsync, through the named "Paystack" client, for the hand-built
    /// sub-account reads that the typed client does not cover.
    /// </summary>
    private readonly IHttpClientFactory _httpFactory;
    private readonly IPaystackClient _paystack;
    private readonly IPaystackWebhookVerifier _webhookVerifier;
    /// <summary>
    /// Supplies the API base URL and secret key for the hand-built requests and the fee percentage
    /// used by CalculateSurchargeMinor.
    /// </summary>
    private readonly PaystackSettings _settings;
    /// <summary>
    /// Holds only the bank-list cache. Payment state is never stored here.
    /// </summary>
    private readonly IConnectionMultiplexer _redis;
    private readonly ILogger<PaystackService> _logger;

    /// <summary>
    /// Sets how long a fetched bank list stays in Redis. After it expires, the next ListBanksAsync
    /// call for that type fetches from Paystack again.
    /// </summary>
    private static readonly TimeSpan BankListCacheDuration = TimeSpan.FromHours(2);

    public PaystackService(
        IPaystackClient paystack,
        IPaystackWebhookVerifier webhookVerifier,
        IOptions<PaystackSettings> settings,
        IConnectionMultiplexer redis,
        ILogger<PaystackService> logger,
        IHttpClientFactory httpFactory)
    {
        _httpFactory = httpFactory;
        _paystack = paystack;
        _webhookVerifier = webhookVerifier;
        // Reads the options value once, and every later call uses that same settings object.
        _settings = settings.Value;
        _redis = redis;
        _logger = logger;
    }

    public async Task<PaymentInitializeResult> InitializeTransactionAsync(
        PaymentInitializeRequest request,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // The split fields below are sent only when this is true. Without a sub-account code,
            // all three stay null, so Paystack gets a plain, unsplit transaction.
            var subaccount = !string.IsNullOrWhiteSpace(request.SubaccountCode);

            // The charge binds as subaccount ? (TransactionChargeMinor ?? 0) : null, so a split
            // order with no charge given sends 0. Bearer falls back to "account" when the request
            // leaves it null.
            var paystackRequest = new InitializeTransactionRequest
            {
                Email = request.Email,
                Amount = request.AmountMinor,
                Reference = request.Reference,
                CallbackUrl = string.IsNullOrWhiteSpace(request.CallbackUrl) ? null : request.CallbackUrl,
                Metadata = request.Metadata,

                // Sub-account split: only sent when the order carries a partner sub-account.
                Subaccount = subaccount ? request.SubaccountCode : null,

                TransactionCharge = subaccount ? request.TransactionChargeMinor ?? 0 : null,

                Bearer = subaccount ? (request.Bearer ?? "account") : null,

                Currency = string.IsNullOrWhiteSpace(request.Currency)
                    ? null
                    : request.Currency.ToUpperInvariant(),
            };

            // Rejections are expected to surface as PaystackException. If the call returns without
            // throwing, the result is treated as success even when Data is null, which gives a
            // null payment URL and the caller's own reference.
            var response = await _paystack.Transactions.InitializeAsync(paystackRequest, cancellationToken);

            return new PaymentInitializeResult(
                Success: true,
                Message: "Payment initiated successfully",
                PaymentUrl: response.Data?.AuthorizationUrl,
                Reference: response.Data?.Reference ?? request.Reference);
        }
        catch (PaystackException ex)
        {
            _logger.LogError(ex, "Paystack rejected initialize request: {Message}", ex.Message);
            // Passes Paystack's own error text back to the caller. Other exceptions get a generic
            // message instead.
            return new PaymentInitializeResult(false, ex.Message, null, null);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "PaystackService.InitializeTransactionAsync threw");
            return new PaymentInitializeResult(false, "Something went wrong", null, null);
        }
    }

    public async Task<PaymentVerifyResult> VerifyTransactionAsync(
        string reference,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var response = await _paystack.Transactions.VerifyAsync(reference, cancellationToken);
            var data = response.Data;

            // A missing Data or Status becomes an empty string, which fails the case-insensitive
            // "success" check. "Success" and "SUCCESS" both count as paid.
            var status = data?.Status ?? string.Empty;
            var success = status.Equals("success", StringComparison.OrdinalIgnoreCase);

            // Surface the echoed metadata as a plain string→string map, read from
            // the transaction's AdditionalData when it is a JSON object.
            Dictionary<string, string>? metadata = null;
            // The metadata is read only when it is a JSON object. A string, array or null leaves
            // metadata null rather than failing the verify.
            if (data?.AdditionalData is not null
                && data.AdditionalData.TryGetValue("metadata", out var metadataElement)
                && metadataElement.ValueKind == JsonValueKind.Object)
            {
                // Each value becomes its JsonElement text. A string such as "abc" comes through
                // unquoted, the number 5 becomes "5", and a nested object becomes its raw JSON.
                metadata = metadataElement.EnumerateObject()
                    .ToDictionary(p => p.Name, p => p.Value.ToString());
            }

            return new PaymentVerifyResult(
                success,
                status,
                data?.Amount,
                metadata,
                data?.Currency);
        }
        catch (PaystackException ex)
        {
            _logger.LogError(ex, "Paystack rejected verify request for reference {Reference}: {Message}", reference, ex.Message);
            // The status strings "request_failed" and "exception" tell a Paystack rejection apart
            // from any other fault. Real transaction statuses come only from Paystack on the
            // success path.
            return new PaymentVerifyResult(false, "request_failed", null, null, null);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "PaystackService.VerifyTransactionAsync threw");
            return new PaymentVerifyResult(false, "exception", null, null, null);
        }
    }

    /// <summary>
    /// Passing a null code sends SubmitSubaccountAsync down its create branch.
    /// </summary>
    public Task<SubaccountResult> CreateSubaccountAsync(
        SubaccountRequest request,
        CancellationToken cancellationToken = default)
        => SubmitSubaccountAsync(subaccountCode: null, request, cancellationToken);

    /// <summary>
    /// A non-null code sends the same request fields to Paystack's update call for that
    /// sub-account.
    /// </summary>
    public Task<SubaccountResult> UpdateSubaccountAsync(
        string subaccountCode,
        SubaccountRequest request,
        CancellationToken cancellationToken = default)
        => SubmitSubaccountAsync(subaccountCode, request, cancellationToken);

    /// <summary>
    /// A null subaccountCode means create, and any other value means update that code. Both
    /// branches build the same fields from the request and then share one mapping and the same
    /// error handling.
    /// </summary>
    private async Task<SubaccountResult> SubmitSubaccountAsync(
        string? subaccountCode,
        SubaccountRequest request,
        CancellationToken cancellationToken)
    {
        try
        {
            // Calsario's Create/Update payloads are identical apart from
            // Percentage_charge being Nullable<decimal> on Update — fine to copy here.
            var subaccount = subaccountCode is null
                ? (await _paystack.Subaccounts.CreateAsync(new CreateSubaccountRequest
                {
                    BusinessName = request.BusinessName,
                    SettlementBank = request.BankCode,
                    AccountNumber = request.AccountNumber,
                    PercentageCharge = request.PercentageCharge,
                    PrimaryContactName = request.PrimaryContactName,
                    PrimaryContactEmail = request.PrimaryContactEmail,
                }, cancellationToken)).Data
                : (await _paystack.Subaccounts.UpdateAsync(subaccountCode, new UpdateSubaccountRequest
                {
                    BusinessName = request.BusinessName,
                    SettlementBank = request.BankCode,
                    AccountNumber = request.AccountNumber,
                    PercentageCharge = request.PercentageCharge,
                    PrimaryContactName = request.PrimaryContactName,
                    PrimaryContactEmail = request.PrimaryContactEmail,
                }, cancellationToken)).Data;

            // A response without a code is reported as a failure, because the caller has nothing
            // it could use to refer to the sub-account later.
            if (subaccount is null || string.IsNullOrWhiteSpace(subaccount.SubaccountCode))
            {
                return new SubaccountResult(false, "Paystack did not return a subaccount code", null);
            }

            // String fields missing from the response become empty strings. Percentage, contacts
            // and the active flag are copied as returned.
            var details = new SubaccountDetails
            {
                SubaccountCode = subaccount.SubaccountCode,
                AccountNumber = subaccount.AccountNumber ?? string.Empty,
                // Calsario models Subaccount as a thin record — account_name and
                // is_verified aren't on it, so they're pulled out of AdditionalData.
                AccountName = GetExtraString(subaccount.AdditionalData, "account_name") ?? string.Empty,
                SettlementBankName = subaccount.SettlementBank ?? string.Empty,
                PercentageCharge = subaccount.PercentageCharge,
                PrimaryContactName = subaccount.PrimaryContactName,
                PrimaryContactEmail = subaccount.PrimaryContactEmail,
                IsActive = subaccount.Active,
                IsVerified = GetExtraBool(subaccount.AdditionalData, "is_verified"),
            };

            return new SubaccountResult(true, "Subaccount saved successfully", details);
        }
        catch (PaystackException ex)
        {
            // The code is null in this log line when the failure happened during a create.
            _logger.LogError(ex, "Paystack rejected subaccount {SubaccountCode} save: {Message}", subaccountCode, ex.Message);
            return new SubaccountResult(false, ex.Message, null);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "PaystackService.SubmitSubaccountAsync threw for {SubaccountCode}", subaccountCode);
            return new SubaccountResult(false, "Something went wrong", null);
        }
    }

    public async Task<AccountResolveResult> ResolveAccountAsync(
        string bankCode,
        string accountNumber,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // The client takes the account number first and the bank code second, the reverse of
            // this method's own parameters.
            var response = await _paystack.Verification.ResolveAccountAsync(
                accountNumber,
                bankCode,
                cancellationToken);

            var resolved = response.Data;

            return new AccountResolveResult(
                true,
                "Account resolved",
                resolved?.AccountNumber,
                resolved?.AccountName);
        }
        catch (PaystackException ex)
        {
            // A Paystack rejection here usually means the account could not be matched, so it
            // returns Paystack's message without logging an error. Unexpected exceptions are still
            // logged below.
            return new AccountResolveResult(false, ex.Message, null, null);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "PaystackService.ResolveAccountAsync threw");
            return new AccountResolveResult(false, "Something went wrong", null, null);
        }
    }

    public async Task<IReadOnlyList<BankDto>> ListBanksAsync(
        string type,
        CancellationToken cancellationToken = default)
    {
        // One cache per list type.
        var cacheKey = "paystack:banks:" + type;

        // Fail-OPEN cache: a Redis outage must never block onboarding — fall through to a live fetch.
        try
        {
            var cached = await _redis.GetDatabase().StringGetAsync(cacheKey);
            // An empty or missing entry falls through to a live fetch. So does a cached value that
            // deserializes to null.
            if (!cached.IsNullOrEmpty)
            {
                var cachedBanks = JsonSerializer.Deserialize<IReadOnlyList<BankDto>>((string)cached!);
                if (cachedBanks is not null) return cachedBanks;
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Reading the Paystack bank-list cache failed for type {Type} (fail-open).", type);
        }

        // FetchBanksAsync never throws. Any failure comes back as an empty list, which is why the
        // count check below is enough to keep failures out of the cache.
        var banks = await FetchBanksAsync(type, cancellationToken);

        // Don't cache failures (they come back as an empty list) — only real responses.
        if (banks.Count > 0)
        {
            try
            {
                // The entry is written with the two-hour expiry. A write failure is only logged,
                // and the freshly fetched list is still returned.
                await _redis.GetDatabase().StringSetAsync(
                    cacheKey, JsonSerializer.Serialize(banks), BankListCacheDuration);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Writing the Paystack bank-list cache failed for type {Type} (fail-open).", type);
            }
        }

        return banks;
    }

    private async Task<IReadOnlyList<BankDto>> FetchBanksAsync(
        string type,
        CancellationToken cancellationToken)
    {
        try
        {
            // Asks for Ghanaian, GHS banks of the given type, up to 200 per page. Only this single
            // page is read.
            var response = await _paystack.Miscellaneous.ListBanksAsync(
                new BankListOptions
                {
                    Country = "ghana",
                    Currency = "GHS",
                    Type = type,
                    PerPage = 200,
                },
                cancellationToken);

            // Keeps banks that are explicitly active (a null Active is dropped) and that use GHS.
            // It then keeps the first entry for each bank code, sorts by name and replaces missing
            // text with empty strings. For example, two active GHS entries with code "030" become
            // one.
            return (response.Data ?? [])
                .Where(b => b.Active == true && string.Equals(b.Currency, "GHS", StringComparison.OrdinalIgnoreCase))
                .GroupBy(b => b.Code)
                .Select(g => g.First())
                .OrderBy(b => b.Name)
                .Select(b => new BankDto(b.Name ?? string.Empty, b.Slug ?? string.Empty, b.Code ?? string.Empty))
                .ToList();
        }
        catch (PaystackException ex)
        {
            _logger.LogWarning(ex, "Paystack rejected bank list request for type {Type}: {Message}", type, ex.Message);
            // An empty list is returned so that ListBanksAsync does not cache a failure.
            return [];
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "PaystackService.FetchBanksAsync threw");
            return [];
        }
    }

    public bool VerifySignature(string rawBody, string signatureHeader)
    {
        // A blank header is rejected here, so the verifier is never called without a signature to
        // compare against.
        if (string.IsNullOrWhiteSpace(signatureHeader))
        {
            return false;
        }

        return _webhookVerifier.IsValid(rawBody, signatureHeader);
    }

    // ────────────────────────────────────────────────────────────────
    // Sub-account READ-BACK: get_subaccount / list_subaccounts are hand-rolled GETs
    // through the same named HTTP client, success-gated the same way as the typed
    // calls. Type coercions are deliberately loose (digit-strings, "1"/"0" bools,
    // number/string percents) so one odd field never fails a whole response.
    // ────────────────────────────────────────────────────────────────

    /// <summary>
    /// GET /subaccount — ONE page of sub-accounts.
    /// </summary>
    public async Task<SubaccountListResult> ListSubaccountsAsync(
        int page,
        int perPage,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Page and size go into the query string as given. A non-ok envelope returns
            // Paystack's message with an empty list and echoes the requested paging.
            var (ok, message, json) = await GetJsonAsync($"subaccount?perPage={perPage}&page={page}", cancellationToken);
            if (!ok || json is null)
            {
                return new SubaccountListResult(false, message, [], 0, page, perPage);
            }

            var items = new List<SubaccountListItem>();
            // Skip any NON-Array shape instead of throwing.
            if (json.Value.TryGetProperty("data", out var data) && data.ValueKind == JsonValueKind.Array)
            {
                foreach (var element in data.EnumerateArray())
                {
                    // Each field goes through the lenient readers. A missing id reads as 0,
                    // missing text as an empty string or null, a missing percentage as 0, and
                    // missing flags as false.
                    items.Add(new SubaccountListItem
                    {
                        PaystackId = Long(element, "id"),
                        SubaccountCode = Str(element, "subaccount_code") ?? string.Empty,
                        BusinessName = Str(element, "business_name") ?? string.Empty,
                        PrimaryContactName = Str(element, "primary_contact_name"),
                        PrimaryContactEmail = Str(element, "primary_contact_email"),
                        PercentageCharge = Dec(element, "percentage_charge"),
                        SettlementBankName = Str(element, "settlement_bank") ?? string.Empty,
                        AccountNumber = Str(element, "account_number") ?? string.Empty,
                        IsActive = Flag(element, "active"),
                        IsVerified = Flag(element, "is_verified"),
                    });
                }
            }

            // A missing `meta` object or missing fields fall back to what was actually fetched/asked.
            int total, returnedPage, returnedPerPage;
            // If meta is absent, this leaves a default JsonElement with kind Undefined. The Object
            // checks below then pick the fallbacks instead of reading from it.
            json.Value.TryGetProperty("meta", out var meta);
            if (meta.ValueKind != JsonValueKind.Object || !meta.TryGetProperty("total", out _))
            {
                // With no total reported, the count of items fetched on this page stands in. For
                // example, 3 items on page 2 with perPage 50 gives total 3, page 2 and perPage 50.
                total = items.Count;
            }
            else
            {
                total = (int)Long(meta, "total");
            }
            // Page and perPage use Paystack's values when they are present. Otherwise they repeat
            // the values the caller asked for.
            returnedPage = meta.ValueKind == JsonValueKind.Object && meta.TryGetProperty("page", out _)
                ? (int)Long(meta, "page") : page;
            returnedPerPage = meta.ValueKind == JsonValueKind.Object && meta.TryGetProperty("perPage", out _)
                ? (int)Long(meta, "perPage") : perPage;

            return new SubaccountListResult(true, "Subaccounts retrieved", items, total, returnedPage, returnedPerPage);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "PaystackService.ListSubaccountsAsync threw");
            return new SubaccountListResult(false, "Something went wrong", [], 0, page, perPage);
        }
    }

    /// <summary>
    /// GET /subaccount/{idOrCode} — full, updatable representation.
    /// </summary>
    public async Task<SubaccountFullResult> GetSubaccountAsync(
        string idOrCode,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // The id or code is escaped, so a value holding "/" or "?" stays one path segment
            // instead of changing the request path.
            var (ok, message, json) = await GetJsonAsync($"subaccount/{Uri.EscapeDataString(idOrCode)}", cancellationToken);
            if (!ok || json is null) { return new SubaccountFullResult(false, message, null); }

            // A success envelope whose data is missing or is not an object is reported as not
            // found. It does not produce an empty details record.
            if (!json.Value.TryGetProperty("data", out var d) || d.ValueKind != JsonValueKind.Object)
            {
                return new SubaccountFullResult(false, "Subaccount not found", null);
            }

            var details = new SubaccountFullDetails
            {
                PaystackId = Long(d, "id"),
                SubaccountCode = Str(d, "subaccount_code") ?? string.Empty,
                BusinessName = Str(d, "business_name") ?? string.Empty,
                Description = Str(d, "description"),
                AccountNumber = Str(d, "account_number") ?? string.Empty,
                AccountName = Str(d, "account_name") ?? string.Empty,
                SettlementBankName = Str(d, "settlement_bank") ?? string.Empty,
                SettlementSchedule = Str(d, "settlement_schedule") ?? string.Empty,
                PercentageCharge = Dec(d, "percentage_charge"),
                PrimaryContactName = Str(d, "primary_contact_name"),
                PrimaryContactEmail = Str(d, "primary_contact_email"),
                IsActive = Flag(d, "active"),
                IsVerified = Flag(d, "is_verified"),
                CreatedAt = Date(d, "createdAt") ?? default,
                UpdatedAt = Date(d, "updatedAt"),
            };

            return new SubaccountFullResult(true, "Subaccount retrieved", details);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "PaystackService.GetSubaccountAsync threw");
            return new SubaccountFullResult(false, "Something went wrong", null);
        }
    }

    public async Task<PaymentBalanceResult> GetBalanceAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // `data` lists one balance per currency — pick the GHS entry, else the first one.
            var response = await _paystack.TransferControl.CheckBalanceAsync(cancellationToken);

            // An empty or missing list falls to the failure result below. With several currencies,
            // GHS is preferred; for example, entries for USD and GHS return the GHS one.
            var entries = response.Data ?? [];
            var ghs = entries.FirstOrDefault(e => string.Equals(e.Currency, "GHS", StringComparison.OrdinalIgnoreCase))
                      ?? entries.FirstOrDefault();

            if (ghs is null)
            {
                return new PaymentBalanceResult(
                    Success: false,
                    Message: "Paystack returned no balance entries",
                    BalanceMinor: null,
                    Currency: null);
            }

            // The balance is passed through as Paystack reports it, together with the currency of
            // the entry that was chosen.
            return new PaymentBalanceResult(
                Success: true,
                Message: "Balance retrieved",
                BalanceMinor: ghs.Balance,
                Currency: ghs.Currency);
        }
        catch (PaystackException ex)
        {
            _logger.LogError(ex, "Paystack rejected balance request: {Message}", ex.Message);
            return new PaymentBalanceResult(false, ex.Message, null, null);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "PaystackService.GetBalanceAsync threw");
            return new PaymentBalanceResult(false, "Something went wrong", null, null);
        }
    }

    /// <summary>Platform surcharge in minor units: PlatformFeePercent of the amount,
    /// rounded half away from zero.</summary>
    public long CalculateSurchargeMinor(long amountMinor)
    {
        // For example, with PlatformFeePercent 2.5, an amount of 1010 gives 25.25, which rounds to
        // 25, and 1020 gives 25.5, which rounds away from zero to 26.
        return (long)Math.Round(amountMinor * _settings.PlatformFeePercent / 100m, MidpointRounding.AwayFromZero);
    }

    /// <summary>Fields Calsario leaves in AdditionalData — null/false when absent.</summary>
    private static string? GetExtraString(IDictionary<string, JsonElement> additionalData, string key)
        => additionalData is not null
           && additionalData.TryGetValue(key, out var value)
           && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;

    /// <summary>
    /// True and any non-zero number count as set. Strings, false, null and a missing key all read
    /// as false.
    /// </summary>
    private static bool GetExtraBool(IDictionary<string, JsonElement> additionalData, string key)
        => additionalData is not null
           && additionalData.TryGetValue(key, out var value)
           && (value.ValueKind == JsonValueKind.True
               || (value.ValueKind == JsonValueKind.Number && value.GetInt32() != 0));

    private static DateTimeOffset? GetExtraDateTimeOffset(IDictionary<string, JsonElement> additionalData, string key)
        => additionalData is not null
           && additionalData.TryGetValue(key, out var value)
           && value.ValueKind != JsonValueKind.Null
           && value.TryGetDateTimeOffset(out var parsed)
            ? parsed
            : null;

    // ────────────────────────────────────────────────────────────────
    // Plumbing for the READ-BACK helpers above. Everything is deliberately
    // lenient about scalar encodings.
    // ────────────────────────────────────────────────────────────────

    /// <summary>Authenticated GET against the Paystack API host, success-gated the same way
    /// the typed calls are: a non-2xx code OR a `status:false` envelope both come back `ok:false`.</summary>
    private async Task<(bool Ok, string Message, JsonElement? Json)> GetJsonAsync(string path, CancellationToken cancellationToken)
    {
        // Falls back to the public Paystack API host when no base URL is configured.
        var baseUrl = string.IsNullOrWhiteSpace(_settings.BaseUrl) ? "https://api.paystack.co" : _settings.BaseUrl;
        // Trimming and then adding one "/" makes the relative path append to the base. Without it,
        // a base ending in a segment such as /v1 would have that segment replaced.
        using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(new Uri(baseUrl.TrimEnd('/') + "/"), path));
        // Each request sets its own bearer header from the secret key, so the named client needs
        // no default authorization.
        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _settings.SecretKey);
        using var response = await _httpFactory.CreateClient("Paystack").SendAsync(request, cancellationToken);
        // The body is read before the status code is checked, because error envelopes carry the
        // message shown to the caller.
        var raw = await response.Content.ReadAsStringAsync(cancellationToken);

        // Paystack error bodies can be text/plain or HTML — those come back as a
        // failure instead of throwing; otherwise the envelope gate below decides.
        JsonDocument document;
        try
        {
            document = JsonDocument.Parse(raw);
        }
        catch (JsonException)
        {
            _logger.LogError(
                "Paystack {Path} returned {Status} with a body that is not JSON: {Start}",
                path, (int)response.StatusCode, raw.Length > 300 ? raw[..300] : raw);
            return (false, "Paystack returned an unexpected response. Try again shortly.", null);
        }

        using var doc = document;
        // The root is cloned because the document is disposed when this method returns. The clone
        // stays usable by the caller after that.
        var root = doc.RootElement.Clone();

        // A non-2xx status fails, and so does an explicit "status": false. A missing or
        // non-boolean status with a 2xx code passes.
        var ok = response.IsSuccessStatusCode
                 && !(root.TryGetProperty("status", out var s) && s.ValueKind == JsonValueKind.False);
        if (!ok)
        {
            // Prefers Paystack's own message and otherwise names the HTTP status code, for example
            // "Paystack responded with 401."
            var message = Str(root, "message") ?? $"Paystack responded with {(int)response.StatusCode}.";
            _logger.LogWarning("Paystack rejected {Path}: {Message}", path, message);
            return (false, message, null);
        }

        return (true, "OK", root);
    }

    // Scalars may arrive as strings or numbers; these coerce defensively, never throw.
    private static string? Str(JsonElement e, string name)
        => e.TryGetProperty(name, out var v)
            ? v.ValueKind switch { JsonValueKind.String => v.GetString(), JsonValueKind.Number => v.GetRawText(), _ => null }
            : null;

    /// <summary>
    /// The value is taken from a whole JSON number that fits in a long or a string of digits. A
    /// missing field, a fraction such as 1.5, or text such as "abc" all read as 0.
    /// </summary>
    private static long Long(JsonElement e, string name)
    {
        if (!e.TryGetProperty(name, out var v)) return 0;
        return v.ValueKind == JsonValueKind.Number && v.TryGetInt64(out var n) ? n
             : v.ValueKind == JsonValueKind.String && long.TryParse(v.GetString(), out var p) ? p
             : 0;
    }

    /// <summary>
    /// Strings are parsed with the invariant culture and any number style, so "1,234.5" reads as
    /// 1234.5. Any value that cannot be read gives 0.
    /// </summary>
    private static decimal Dec(JsonElement e, string name)
    {
        if (!e.TryGetProperty(name, out var v)) return 0m;
        return v.ValueKind == JsonValueKind.Number && v.TryGetDecimal(out var d) ? d
             : v.ValueKind == JsonValueKind.String && decimal.TryParse(
                 v.GetString(),
                 System.Globalization.NumberStyles.Any,
                 System.Globalization.CultureInfo.InvariantCulture,
                 out var p) ? p
             : 0m;
    }

    // Accept true, non-zero numbers and "1"/"true"/"True".
    private static bool Flag(JsonElement e, string name)
    {
        if (!e.TryGetProperty(name, out var v)) return false;
        // Only the exact strings "1", "true" and "True" count. "TRUE", "yes" and fractional
        // numbers read as false.
        return v.ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.Number => v.TryGetInt64(out var n) && n != 0,
            JsonValueKind.String => v.GetString() is "1" or "true" or "True",
            _ => false,
        };
    }

    /// <summary>
    /// Only string values are parsed, as ISO 8601 dates. A number, null or text in another format
    /// gives null.
    /// </summary>
    private static DateTimeOffset? Date(JsonElement e, string name)
        => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String && v.TryGetDateTimeOffset(out var d) ? d : null;
}

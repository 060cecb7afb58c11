/*
 * Tests the payment services through AddRenvovexPayments, with every HttpClient answered by
 * FakeApi and a Redis multiplexer whose commands all fail. Get builds a new provider from one
 * fixed set of settings. A test therefore queues its replies first, resolves the service, calls
 * it, and then inspects both the returned result and the recorded request. Several cases check
 * that amounts, codes and currencies reach the provider as sent. The surcharge and commission
 * theories make no HTTP call; they pin the rounding and fee rules with worked amounts.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using EvvoRix.Payments;
using Microsoft.Extensions.DependencyInjection;
using StackExchange.Redis;

namespace EvvoRix.Tests;

/// <summary>
/// The payment services as AddRenvovexPayments wires them, with Paystack's and Hubtel's base
/// addresses in settings pointing at a fake API on this machine.
/// </summary>
public class PaymentTests
{
    /// <summary>
    /// Sent as the Bearer token on Paystack requests, which the tests assert against this constant.
    /// </summary>
    private const string SecretKey = "sk_test_local";

    /// <summary>A Redis connection to a port nothing listens on: every command fails at once.</summary>
    private static readonly Lazy<IConnectionMultiplexer> RedisDown = new(() => ConnectionMultiplexer.Connect(new ConfigurationOptions
    {
        EndPoints = { "127.0.0.1:1" },
        AbortOnConnectFail = false,
        ConnectTimeout = 200,
        BacklogPolicy = BacklogPolicy.FailFast,
    }));

    /// <summary>
    /// New per test, because xUnit builds a new instance of the class for each test.
    /// </summary>
    private readonly FakeApi _api = new();

    private T Get<T>() where T : notnull
    {
        // PlatformFeePercent 1.5 drives the surcharge theory; the Hubtel platform credentials here
        // differ from those the Hubtel tests pass per call.
        var (services, configuration) = _api.Services(
            ("PaystackSettings:SecretKey", SecretKey),
            ("PaystackSettings:BaseUrl", "http://paystack.test/"),
            ("PaystackSettings:PlatformFeePercent", "1.5"),
            ("HubtelSettings:PaymentUrl", "http://hubtel.test/items/initiate"),
            ("HubtelSettings:PlatformApiKey", "hub-id"),
            ("HubtelSettings:PlatformApiSecret", "hub-secret"),
            ("HubtelSettings:PlatformCollectionAccountNumber", "POS-1"));
        services.AddRenvovexPayments(configuration);
        // Added after AddRenvovexPayments; for a single resolve, Microsoft DI returns the last
        // registration of a type. The Lazy shares one connection across all tests.
        services.AddSingleton(RedisDown.Value);
        return services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<T>();
    }

    [Fact]
    public async Task Initialize_transaction_returns_the_checkout_url()
    {
        // A successful reply whose authorization_url becomes the result's PaymentUrl.
        _api.Answer("""{"status":true,"message":"Authorization URL created","data":{"authorization_url":"https://checkout.test/abc","access_code":"abc","reference":"ORD-1"}}""");

        // The lower-case "ghs" must go out as "GHS", and AmountMinor must go out unchanged as
        // amount.
        var result = await Get<IPaymentService>().InitializeTransactionAsync(new PaymentInitializeRequest
        {
            Email = "payer@example.org", Reference = "ORD-1", AmountMinor = 12500, SubaccountCode = "ACCT_9", Currency = "ghs",
            Metadata = new Dictionary<string, string> { ["orderId"] = "o-1" },
        });

        Assert.True(result.Success);
        Assert.Equal("https://checkout.test/abc", result.PaymentUrl);
        Assert.Equal("ORD-1", result.Reference);
        // Assert.Single also proves that initialising makes exactly one call.
        var sent = Assert.Single(_api.Requests);
        Assert.Equal("http://paystack.test/transaction/initialize", sent.Uri.ToString());
        Assert.Equal("Bearer " + SecretKey, sent.Request.Headers.Authorization!.ToString());
        var body = JsonDocument.Parse(sent.Body).RootElement;
        Assert.Equal(12500, body.GetProperty("amount").GetInt64());
        Assert.Equal("ACCT_9", body.GetProperty("subaccount").GetString());
        // With a subaccount set, the split goes out as bearer "account" with a transaction_charge
        // of 0.
        Assert.Equal("account", body.GetProperty("bearer").GetString());
        Assert.Equal(0, body.GetProperty("transaction_charge").GetInt64());
        Assert.Equal("GHS", body.GetProperty("currency").GetString());
        Assert.Equal("o-1", body.GetProperty("metadata").GetProperty("orderId").GetString());
    }

    [Fact]
    public async Task Rejected_initialize_fails_with_paystacks_message()
    {
        _api.Answer("""{"status":false,"message":"Invalid email address passed"}""", HttpStatusCode.BadRequest);

        var result = await Get<IPaymentService>().InitializeTransactionAsync(new PaymentInitializeRequest
        {
            Email = "nope", Reference = "ORD-2", AmountMinor = 100,
        });

        Assert.False(result.Success);
        // The message comes from Paystack's error body, not from the HTTP status.
        Assert.Equal("Invalid email address passed", result.Message);
        Assert.Null(result.PaymentUrl);
        // No subaccount, so no split fields go out.
        Assert.DoesNotContain("subaccount", _api.Requests[0].Body);
    }

    [Theory]
    [InlineData("success", true)]
    [InlineData("abandoned", false)]
    public async Task Verify_transaction_reads_status_amount_and_metadata(string status, bool success)
    {
        // Replace puts the case's status into data.status; seats is a JSON number, and the
        // assertion expects it back as the string "4".
        _api.Answer("""{"status":true,"message":"Verification successful","data":{"status":"STATUS","reference":"ORD-3","amount":5000,"currency":"GHS","metadata":{"orderId":"o-3","seats":4}}}""".Replace("STATUS", status));

        var result = await Get<IPaymentService>().VerifyTransactionAsync("ORD-3");

        // Only "success" counts as success; "abandoned" is still returned as the status, with the
        // amount and metadata.
        Assert.Equal(success, result.Success);
        Assert.Equal(status, result.Status);
        Assert.Equal(5000, result.AmountMinor);
        Assert.Equal("GHS", result.Currency);
        Assert.Equal("o-3", result.Metadata["orderId"]);
        Assert.Equal("4", result.Metadata["seats"]);
        Assert.Equal("http://paystack.test/transaction/verify/ORD-3", _api.Requests[0].Uri.ToString());
    }

    [Fact]
    public async Task Verify_transaction_reports_a_rejected_lookup()
    {
        _api.Answer("""{"status":false,"message":"Transaction reference not found"}""", HttpStatusCode.BadRequest);

        var result = await Get<IPaymentService>().VerifyTransactionAsync("missing");

        Assert.False(result.Success);
        // A rejected lookup gives the status "request_failed" with no amount.
        Assert.Equal("request_failed", result.Status);
        Assert.Null(result.AmountMinor);
    }

    [Fact]
    public void Webhook_with_a_blank_signature_header_is_refused()
    {
        var payments = Get<IPaymentService>();

        // A header of only a space counts as blank and is refused.
        Assert.False(payments.VerifySignature("""{"event":"charge.success","data":{"reference":"ORD-4"}}""", " "));
    }

    [Fact]
    public async Task Bank_list_keeps_active_ghs_banks_once_each_when_the_cache_is_down()
    {
        // Five banks: code 280 appears twice, one bank is inactive and one is in NGN, so only two
        // may remain.
        _api.Answer("""
            {"status":true,"message":"Banks retrieved","data":[
              {"name":"Zenith Bank","slug":"zenith","code":"123","active":true,"currency":"GHS"},
              {"name":"Access Bank","slug":"access","code":"280","active":true,"currency":"GHS"},
              {"name":"Access Bank Copy","slug":"access-2","code":"280","active":true,"currency":"GHS"},
              {"name":"Closed Bank","slug":"closed","code":"999","active":false,"currency":"GHS"},
              {"name":"Naira Bank","slug":"naira","code":"058","active":true,"currency":"NGN"}]}
            """);

        var banks = await Get<IPaymentService>().ListBanksAsync("ghipss");

        // The first entry for code 280 is kept, and the list comes back sorted by name (Access
        // before Zenith, though Zenith came first), even though every Redis command fails.
        Assert.Equal([new BankDto("Access Bank", "access", "280"), new BankDto("Zenith Bank", "zenith", "123")], banks);
        // The type argument goes into the query as type=ghipss, next to fixed country, currency
        // and perPage=200 values.
        Assert.Equal("http://paystack.test/bank?country=ghana&currency=GHS&type=ghipss&perPage=200", _api.Requests[0].Uri.ToString());
    }

    [Fact]
    public async Task Subaccount_save_reads_account_name_and_verification_from_the_extra_fields()
    {
        // account_name and is_verified are read into the result along with the other fields.
        _api.Answer("""{"status":true,"message":"Subaccount updated","data":{"subaccount_code":"ACCT_7","business_name":"Hill School","account_number":"0123","settlement_bank":"Access Bank","percentage_charge":2.5,"active":true,"account_name":"HILL SCHOOL LTD","is_verified":true}}""");

        var result = await Get<IPaymentService>().UpdateSubaccountAsync("ACCT_7", new SubaccountRequest
        {
            BusinessName = "Hill School", BankCode = "280", AccountNumber = "0123", PercentageCharge = 2.5m,
        });

        Assert.True(result.Success);
        Assert.Equal("HILL SCHOOL LTD", result.Data!.AccountName);
        Assert.True(result.Data.IsVerified);
        Assert.True(result.Data.IsActive);
        Assert.Equal(2.5m, result.Data.PercentageCharge);
        // An update is a PUT to subaccount/{code}, and BankCode is sent as settlement_bank.
        Assert.Equal(HttpMethod.Put, _api.Requests[0].Method);
        Assert.Equal("http://paystack.test/subaccount/ACCT_7", _api.Requests[0].Uri.ToString());
        Assert.Equal("280", JsonDocument.Parse(_api.Requests[0].Body).RootElement.GetProperty("settlement_bank").GetString());
    }

    [Fact]
    public async Task Subaccount_list_reads_loosely_typed_fields_and_the_page_meta()
    {
        // The fields use loose JSON types: id is the string "42", percentage_charge the string
        // "2.5", active the number 1 and is_verified the string "true"; each must read as long,
        // decimal or bool.
        _api.Answer("""{"status":true,"message":"ok","data":[{"id":"42","subaccount_code":"ACCT_1","business_name":"A","percentage_charge":"2.5","active":1,"is_verified":"true","settlement_bank":"Access","account_number":"1"}],"meta":{"total":31,"page":2,"perPage":10}}""");

        var result = await Get<IPaymentService>().ListSubaccountsAsync(2, 10);

        Assert.True(result.Success);
        var item = Assert.Single(result.Items);
        Assert.Equal((42L, 2.5m, true, true), (item.PaystackId, item.PercentageCharge, item.IsActive, item.IsVerified));
        Assert.Equal((31, 2, 10), (result.Total, result.Page, result.PerPage));
        // The page size goes before the page number in the query, even though the call passes the
        // page first.
        Assert.Equal("http://paystack.test/subaccount?perPage=10&page=2", _api.Requests[0].Uri.ToString());
        Assert.Equal("Bearer " + SecretKey, _api.Requests[0].Request.Headers.Authorization!.ToString());
    }

    [Fact]
    public async Task Subaccount_lookup_fails_with_paystacks_message()
    {
        _api.Answer("""{"status":false,"message":"Subaccount not found"}""", HttpStatusCode.NotFound);

        var result = await Get<IPaymentService>().GetSubaccountAsync("ACCT_X");

        Assert.False(result.Success);
        // A 404 still gives Paystack's own message.
        Assert.Equal("Subaccount not found", result.Message);
    }

    [Fact]
    public async Task Balance_prefers_the_ghs_entry()
    {
        // NGN is listed first, so picking the GHS entry must not depend on order.
        _api.Answer("""{"status":true,"message":"Balances retrieved","data":[{"currency":"NGN","balance":900},{"currency":"GHS","balance":123456}]}""");

        var result = await Get<IPaymentService>().GetBalanceAsync();

        Assert.Equal((true, 123456L, "GHS"), (result.Success, result.BalanceMinor, result.Currency));
    }

    /// <summary>
    /// Worked cases at 1.5%: 1100 gives 16.5, which rounds to 17; -1100 gives -16.5, which rounds
    /// to -17; 100000 gives exactly 1500.
    /// </summary>
    [Theory]
    [InlineData(1100, 17)]
    [InlineData(-1100, -17)]
    [InlineData(0, 0)]
    [InlineData(100000, 1500)]
    public void Surcharge_is_the_platform_percent_rounded_half_away_from_zero(long amountMinor, long expected)
    {
        Assert.Equal(expected, Get<IPaymentService>().CalculateSurchargeMinor(amountMinor));
    }

    [Fact]
    public async Task Bulk_transfer_maps_each_line_back_by_reference()
    {
        // The reply lists L-2 before L-1 and leaves out L-3, so results must follow the input
        // order and be matched by reference.
        _api.Answer("""{"status":true,"message":"2 transfers queued.","data":[{"reference":"L-2","recipient":"RCP_2","amount":300,"transfer_code":"TRF_2","status":"pending"},{"reference":"L-1","recipient":"RCP_1","amount":200,"status":"failed"}]}""");

        var results = await Get<IPaystackTransferService>().InitiateBulkTransferAsync(
            [new("RCP_1", 200, "L-1", "Payout 1"), new("RCP_2", 300, "L-2", "Payout 2"), new("RCP_3", 400, "L-3", "Payout 3")]);

        Assert.Equal(["L-1", "L-2", "L-3"], results.Select(r => r.Reference));
        // L-1 came back failed, L-2 pending with a transfer code, and L-3 is missing from the
        // reply, so only L-2 counts as accepted.
        Assert.Equal([false, true, false], results.Select(r => r.Accepted));
        Assert.Equal("TRF_2", results[1].TransferCode);
        var body = JsonDocument.Parse(_api.Requests[0].Body).RootElement;
        Assert.Equal("balance", body.GetProperty("source").GetString());
        // All three lines go out in one request, paid from the balance.
        Assert.Equal(3, body.GetProperty("transfers").GetArrayLength());
    }

    [Fact]
    public async Task Rejected_bulk_transfer_fails_every_line_and_an_empty_batch_calls_nothing()
    {
        _api.Answer("""{"status":false,"message":"Insufficient balance"}""", HttpStatusCode.BadRequest);
        var transfers = Get<IPaystackTransferService>();

        var rejected = await transfers.InitiateBulkTransferAsync([new("RCP_1", 200, "L-1", "x"), new("RCP_2", 300, "L-2", "y")]);
        var empty = await transfers.InitiateBulkTransferAsync([]);

        Assert.All(rejected, r => Assert.False(r.Accepted));
        Assert.Empty(empty);
        // One request in total: the rejected batch sent one and the empty batch sent none.
        Assert.Single(_api.Requests);
    }

    /// <summary>
    /// " SUCCESS " is trimmed and matched without case and counts as settled and successful;
    /// "reversed" counts as settled but failed; "pending" and a not-found reply count as unsettled.
    /// </summary>
    [Theory]
    [InlineData("""{"status":true,"message":"ok","data":{"status":" SUCCESS "}}""", true, true)]
    [InlineData("""{"status":true,"message":"ok","data":{"status":"reversed"}}""", true, false)]
    [InlineData("""{"status":true,"message":"ok","data":{"status":"pending"}}""", false, false)]
    [InlineData("""{"status":false,"message":"Transfer not found"}""", false, false)]
    public async Task Transfer_status_is_resolved_only_once_paystack_settles_it(string answer, bool resolved, bool success)
    {
        // Only the not-found case contains "false", so only it is answered with 404.
        _api.Answer(answer, answer.Contains("false") ? HttpStatusCode.NotFound : HttpStatusCode.OK);

        var result = await Get<IPaystackTransferService>().VerifyTransferAsync("L-9");

        Assert.Equal((resolved, success), (result.Resolved, result.Success));
        Assert.Equal("http://paystack.test/transfer/verify/L-9", _api.Requests[0].Uri.ToString());
    }

    /// <summary>
    /// A status true reply without a recipient_code still counts as a failure.
    /// </summary>
    [Theory]
    [InlineData("""{"status":true,"message":"Recipient created","data":{"recipient_code":"RCP_abc"}}""", "RCP_abc")]
    [InlineData("""{"status":true,"message":"Recipient created","data":{}}""", null)]
    public async Task Recipient_needs_a_recipient_code(string answer, string? code)
    {
        _api.Answer(answer);

        var result = await Get<IPaystackTransferService>().CreateRecipientAsync(new("mobile_money", "Ama Mensah", "0241234567", "MTN"));

        Assert.Equal((code is not null, code), (result.Success, result.RecipientCode));
        var body = JsonDocument.Parse(_api.Requests[0].Body).RootElement;
        // The fourth argument goes out as bank_code, and GHS is sent as the currency.
        Assert.Equal(("MTN", "GHS"), (body.GetProperty("bank_code").GetString(), body.GetProperty("currency").GetString()));
    }

    /// <summary>
    /// Both replies come back with status 200, so success is read from the body: a "Success" status
    /// with a checkoutUrl, or a responseCode with a message.
    /// </summary>
    [Theory]
    [InlineData("""{"status":"Success","data":{"checkoutUrl":"https://pay.test/c/1","clientReference":"HB-1"}}""", true, "https://pay.test/c/1")]
    [InlineData("""{"responseCode":"4000","message":"Invalid merchant"}""", false, null)]
    public async Task Hubtel_checkout_posts_to_the_configured_payment_url(string answer, bool success, string? url)
    {
        _api.Answer(answer);

        var result = await Get<IHubtelPaymentService>().InitiateCheckoutAsync(
            new HubtelCredentials("api-key", "api-secret", "POS-22"),
            new HubtelCheckoutRequest
            {
                AmountMajor = 12.5m, Description = "Term fees", CallbackUrl = "http://localhost/cb", ReturnUrl = "http://localhost/r",
                CancellationUrl = "http://localhost/c", ClientReference = "HB-1",
            });

        Assert.Equal((success, url), (result.Success, result.PaymentUrl));
        if (!success) Assert.Equal("Invalid merchant", result.Message);
        var sent = _api.Requests[0];
        Assert.Equal("http://hubtel.test/items/initiate", sent.Uri.ToString());
        // The Basic credentials and the merchantAccountNumber come from the HubtelCredentials
        // passed to the call, not from the HubtelSettings platform values.
        Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("api-key:api-secret")), sent.Request.Headers.Authorization!.ToString());
        Assert.Equal("POS-22", JsonDocument.Parse(sent.Body).RootElement.GetProperty("merchantAccountNumber").GetString());
    }

    [Fact]
    public async Task Hubtel_payout_answered_without_a_response_code_stays_pending()
    {
        _api.Answer("""{"message":"Request received"}""");

        var result = await Get<IHubtelDisbursementService>().SendMoneyAsync(
            new HubtelCredentials("api-key", "api-secret", "POS-22", "DA-7"),
            new HubtelSendMoneyRequest
            {
                RecipientName = "Ama Mensah", RecipientMsisdn = "0241234567", Channel = "mtn-gh", AmountMajor = 20m,
                PrimaryCallbackUrl = "http://localhost/cb", Description = "Payout", ClientReference = "PO-1",
            });

        // A reply without a responseCode counts as not yet successful and stays pending.
        Assert.Equal((false, true), (result.Success, result.Pending));
    }

    [Theory]
    [InlineData(100000, 2.5, 1.95, 20, 550)]      // 2,500 platform fee less 1,950 Hubtel fee
    [InlineData(2000000, 2.5, 1.95, 20, 48000)]   // Hubtel's fee stops at its 20.00 cap
    [InlineData(100000, 1.5, 1.95, 20, 0)]        // Hubtel's fee above the platform's: nothing owed
    [InlineData(0, 2.5, 1.95, 20, 0)]
    [InlineData(-500, 2.5, 1.95, 20, 0)]
    [InlineData(30, 2.5, 1.0, 20, 1)]             // 0.75 rounds to 1, 0.3 rounds to 0
    public void Hubtel_commission_is_the_platform_fee_less_the_capped_hubtel_fee(
        long amountMinor, double platformPercent, double hubtelPercent, double capMajor, long expected)
    {
        // InlineData passes doubles, cast here to decimal because C# attribute arguments cannot be
        // decimal; only the fee percents and the cap are set on the settings.
        Assert.Equal(expected, HubtelCommissionCalculator.CalculateOwedMinor(
            amountMinor,
            new PaystackSettings { PlatformFeePercent = (decimal)platformPercent },
            new HubtelSettings { FeePercent = (decimal)hubtelPercent, FeeCapMajor = (decimal)capMajor }));
    }
}

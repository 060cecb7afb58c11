/*
 * Tests the Hubtel clients end to end against FakeHubtelApi: each test queues canned replies,
 * resolves a client from the fake's provider, makes its calls, then checks both the parsed results
 * and what was sent: the method-and-URL line, the Basic credentials and JSON body fields. Because
 * replies are served in order, the calls in a test must be made in the same order as its Answer
 * calls. The tests cover payments, transaction status, account verification, transfers and
 * balances, invoices, mapping of failures to HubtelException, validation before sending, and the
 * callback parsers.
 */
using System.Net;
using System.Text;
using Calsario.Hubtel.Invoices;
using Calsario.Hubtel.Invoices.Models;
using Calsario.Hubtel.Payments.Models;
using Calsario.Hubtel.Transactions.Models;
using Calsario.Hubtel.Transfers;
using Calsario.Hubtel.Transfers.Models;
using Calsario.Hubtel.Verification;
using Calsario.Hubtel.Webhooks;
using Microsoft.Extensions.DependencyInjection;
using static Calsario.Hubtel.Tests.FakeHubtelApi;

namespace Calsario.Hubtel.Tests;

public class HubtelClientTests
{
    [Fact]
    public async Task Checkout_posts_the_payment_and_returns_the_checkout_url()
    {
        var api = new FakeHubtelApi().Answer("""
            {"responseCode":"0000","status":"Success","data":{"checkoutUrl":"http://localhost/pay/c1","checkoutId":"c1","clientReference":"fee-1"}}
            """);
        using var services = api.Services();

        // The request carries no merchant account or callback; the assertions below show both come
        // from the payment options.
        var response = await services.GetRequiredService<IHubtelClient>().Payments.InitiateAsync(
            new CreatePaymentRequest { TotalAmount = 150.50m, Description = "Term fees", ClientReference = "fee-1" });

        Assert.Equal("http://localhost/pay/c1", response.Data!.CheckoutUrl);
        Assert.Equal("c1", response.Data.CheckoutId);
        var sent = Assert.Single(api.Requests);
        Assert.Equal("POST http://localhost/items/initiate", sent.Line);
        Assert.Equal(Basic("pay-key", "pay-secret"), sent.Auth);
        // The amount goes out with its two decimal places kept: 150.50m is serialised as 150.50,
        // not 150.5.
        Assert.Equal("150.50", sent["totalAmount"]);
        Assert.Equal("Term fees", sent["description"]);
        Assert.Equal("fee-1", sent["clientReference"]);
        Assert.Equal("POS-1", sent["merchantAccountNumber"]);
        Assert.Equal("http://localhost/hooks/hubtel", sent["callbackUrl"]);
    }

    [Fact]
    public async Task Transaction_status_is_read_by_client_reference_or_hubtel_id()
    {
        var api = new FakeHubtelApi()
            .Answer("""{"responseCode":"0000","status":"Success","data":{"status":"Paid","clientReference":"fee-1","amount":150.5,"charges":1.5,"amountAfterCharges":149.0,"isFulfilled":true}}""")
            .Answer("""{"responseCode":"0000","data":{"status":"Unpaid","hubtelTransactionId":"h-9"}}""");
        using var services = api.Services();
        var transactions = services.GetRequiredService<IHubtelClient>().Transactions;

        // The string overload uses the configured account POS-1 in the path and sends the
        // reference as the clientReference query.
        var paid = await transactions.GetStatusAsync("fee-1");
        // An explicit account overrides the configured one; its space is escaped to %20 in the
        // path, as the second request line shows.
        var unpaid = await transactions.GetStatusAsync(
            new TransactionStatusRequest { HubtelTransactionId = "h-9", CollectionAccountNumber = "POS 2" });

        Assert.Equal(("Paid", 150.5m, 149.0m), (paid.Data!.Status, paid.Data.Amount, paid.Data.AmountAfterCharges));
        Assert.Equal("Unpaid", unpaid.Data!.Status);
        Assert.Equal("GET http://localhost/transactions/POS-1/status?clientReference=fee-1", api.Requests[0].Line);
        Assert.Equal("GET http://localhost/transactions/POS%202/status?hubtelTransactionId=h-9", api.Requests[1].Line);
        Assert.All(api.Requests, r => Assert.Equal(Basic("pay-key", "pay-secret"), r.Auth));
    }

    [Fact]
    public async Task Verification_returns_the_account_holder_name_for_bank_and_mobile_money()
    {
        var api = new FakeHubtelApi()
            .Answer("""{"responseCode":"0000","message":"Success","data":{"name":"Ama Mensah"}}""")
            .Answer("""{"responseCode":"0000","message":"Success","data":{"isRegistered":true,"name":"Kofi Boateng"}}""");
        using var services = api.Services();
        var verification = services.GetRequiredService<IVerificationClient>();

        // The bank lookup puts bank code and account number in path segments, while the mobile
        // money lookup sends channel and number as query parameters.
        var bank = await verification.VerifyBankAccountAsync("GCB", "0012345");
        var wallet = await verification.VerifyMobileMoneyAsync("mtn-gh", "233241234567");

        Assert.Equal((true, "Ama Mensah"), (bank.Success, bank.AccountName));
        Assert.Equal((true, "Kofi Boateng"), (wallet.Success, wallet.AccountName));
        Assert.Equal("GET http://localhost/rnv/v2/merchantaccount/merchants/POS-V/bank/verify/GCB/0012345", api.Requests[0].Line);
        Assert.Equal("GET http://localhost/rnv/v2/merchantaccount/merchants/POS-V/mobilemoney/verify?channel=mtn-gh&customerMsisdn=233241234567", api.Requests[1].Line);
        Assert.All(api.Requests, r => Assert.Equal(Basic("ver-key", "ver-secret"), r.Auth));
    }

    /// <summary>
    /// Each case ends as Success false with no account name: a non-0000 response code keeps the
    /// body's message, a 0000 reply with a blank name keeps "Success", and a 404 with a non-JSON
    /// body gives the reason phrase "Not Found".
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.OK, """{"responseCode":"2001","message":"Account not found"}""", "Account not found")]
    [InlineData(HttpStatusCode.OK, """{"responseCode":"0000","message":"Success","data":{"name":" "}}""", "Success")]
    [InlineData(HttpStatusCode.NotFound, "no such merchant", "Not Found")]
    public async Task Verification_reports_a_failed_lookup_as_an_unsuccessful_result(HttpStatusCode status, string body, string message)
    {
        var api = new FakeHubtelApi().Answer(body, status);
        using var services = api.Services();

        var result = await services.GetRequiredService<IVerificationClient>().VerifyMobileMoneyAsync("vodafone-gh", "233201234567");

        Assert.Equal((false, null, message), (result.Success, result.AccountName, result.Message));
    }

    [Fact]
    public async Task Send_money_posts_to_the_disbursement_account_for_wallets_and_banks()
    {
        var api = new FakeHubtelApi()
            .Answer("""{"responseCode":"0001","message":"Transaction pending","data":{"transactionId":"t1","clientReference":"pay-1","amount":10.01}}""")
            .Answer("""{"responseCode":"0000","data":{"transactionId":"t2","description":"Transfer successful"}}""");
        using var services = api.Services();
        var transfers = services.GetRequiredService<ITransferClient>();
        var callback = new Uri("http://localhost/hooks/transfer");

        // 10.005m is sent as 10.01, so the amount is rounded to two places with the half going up.
        var wallet = await transfers.SendMoneyAsync(new SendMoneyRequest
        {
            RecipientName = "Kofi Boateng", RecipientMsisdn = "233241234567", Channel = "mtn-gh",
            Amount = 10.005m, PrimaryCallbackUrl = callback, Description = "Refund", ClientReference = "pay-1"
        });
        var bank = await transfers.SendToBankAsync(new SendToBankRequest
        {
            BankCode = "GCB", BankAccountNumber = "0012345", Amount = 250m, PrimaryCallbackUrl = callback,
            Description = "Payout", ClientReference = "pay-2"
        });

        // Code 0001 counts as pending rather than successful. In the bank reply there is no
        // top-level message, so Message is taken from data.description.
        Assert.Equal((false, true, "Transaction pending", "t1"), (wallet.Success, wallet.Pending, wallet.Message, wallet.Data!.TransactionId));
        Assert.Equal((true, false, "Transfer successful"), (bank.Success, bank.Pending, bank.Message));
        var (toWallet, toBank) = (api.Requests[0], api.Requests[1]);
        // Transfers use the disbursement account DISB-1 in the path, not the collection account.
        Assert.Equal("POST https://smp.hubtel.com/api/merchants/DISB-1/send/mobilemoney", toWallet.Line);
        Assert.Equal(Basic("trf-key", "trf-secret"), toWallet.Auth);
        // Body names are PascalCase and must match exactly; send money spells the key
        // PrimaryCallbackURL while the balance transfer below uses PrimaryCallbackUrl.
        Assert.Equal(("233241234567", "mtn-gh", "10.01", "http://localhost/hooks/transfer"),
            (toWallet["RecipientMsisdn"], toWallet["Channel"], toWallet["Amount"], toWallet["PrimaryCallbackURL"]));
        Assert.Equal("POST https://smp.hubtel.com/api/merchants/DISB-1/send/bank/gh/GCB", toBank.Line);
        Assert.Equal(("0012345", "pay-2"), (toBank["BankAccountNumber"], toBank["ClientReference"]));
    }

    [Fact]
    public async Task Send_status_and_balances_are_read_and_come_back_null_when_hubtel_fails()
    {
        // Five replies for five calls: three successes, then an HTTP 500 and a 200 with code 4000.
        // The last two calls return null for both kinds of failure instead of throwing.
        var api = new FakeHubtelApi()
            .Answer("""{"responseCode":"0000","data":{"transactionStatus":"Paid","clientReference":"pay-1","amount":10.01}}""")
            .Answer("""{"responseCode":"0000","data":{"amount":500.25}}""")
            .Answer("""{"responseCode":"0000","data":{"amount":80}}""")
            .Answer("""{"message":"Server error"}""", HttpStatusCode.InternalServerError)
            .Answer("""{"responseCode":"4000","message":"Unknown account"}""");
        using var services = api.Services();
        var transfers = services.GetRequiredService<ITransferClient>();

        Assert.Equal("Paid", (await transfers.GetSendStatusAsync("pay-1"))!.TransactionStatus);
        // The collection balance is read under the collection account POS-T; the disbursement
        // balance under DISB-1 on the prepaid path.
        Assert.Equal(500.25m, await transfers.GetCollectionBalanceAsync());
        Assert.Equal(80m, await transfers.GetDisbursementBalanceAsync());
        Assert.Null(await transfers.GetSendStatusAsync("pay-1"));
        Assert.Null(await transfers.GetCollectionBalanceAsync());
        // Only the first three request lines are checked; the two failing calls repeat the first
        // two.
        Assert.Equal(
            ["GET https://smrsc.hubtel.com/api/merchants/DISB-1/transactions/status?clientReference=pay-1",
             "GET https://trnf.hubtel.com/api/inter-transfers/POS-T",
             "GET https://trnf.hubtel.com/api/inter-transfers/prepaid/DISB-1"],
            api.Requests.Take(3).Select(r => r.Line));
    }

    [Fact]
    public async Task Balance_transfer_moves_collection_funds_to_disbursement_and_reads_its_status()
    {
        // Response code "200" counts as success for a balance transfer, as the result assertion
        // shows.
        var api = new FakeHubtelApi()
            .Answer("""{"responseCode":"200","message":"Transfer queued","data":{"clientReference":"bt-1","amount":300}}""")
            .Answer("""{"responseCode":"0000","data":{"status":"Completed","clientReference":"bt-1","transferAmount":300}}""");
        using var services = api.Services();
        var transfers = services.GetRequiredService<ITransferClient>();

        var result = await transfers.TransferToDisbursementAsync(new BalanceTransferRequest
        {
            Amount = 300m, Description = "Top up payouts", ClientReference = "bt-1",
            PrimaryCallbackUrl = new Uri("http://localhost/hooks/balance")
        });
        var status = await transfers.GetBalanceTransferStatusAsync("bt-1");

        Assert.Equal((true, false, "Transfer queued"), (result.Success, result.Pending, result.Message));
        Assert.Equal("Completed", status!.Status);
        var sent = api.Requests[0];
        Assert.Equal("POST https://trnf.hubtel.com/api/inter-transfers/POS-T", sent.Line);
        // 300m is sent without added decimals as 300, and the destination is the configured
        // disbursement account.
        Assert.Equal(("DISB-1", "300", "http://localhost/hooks/balance"),
            (sent["DestinationAccountNumber"], sent["Amount"], sent["PrimaryCallbackUrl"]));
        Assert.Equal("GET https://trnf.hubtel.com/api/inter-transfers/status/POS-T?clientReference=bt-1", api.Requests[1].Line);
    }

    [Fact]
    public async Task Invoices_are_created_once_or_repeating_and_return_the_payment_link()
    {
        // The invoice reply code is read whether it arrives as the number 200 or the string "201".
        var api = new FakeHubtelApi()
            .Answer("""{"code":200,"message":"Invoice created","data":{"invoiceId":"inv-1","paymentUrl":"http://localhost/pay/inv-1"}}""")
            .Answer("""{"code":"201","data":{"invoiceId":"inv-2","paymentUrl":"http://localhost/pay/inv-2"}}""");
        using var services = api.Services();
        var invoices = services.GetRequiredService<IInvoiceClient>();
        // A zero offset due date is sent in round-trip form with seven fractional digits and
        // +00:00, as the dueDate assertion shows.
        var due = new DateTimeOffset(2030, 1, 31, 0, 0, 0, TimeSpan.Zero);
        InvoiceItem[] items = [new() { Description = "Term 2 fees", Quantity = 1, UnitPrice = 900m }];
        var callback = new Uri("http://localhost/webhooks/hubtel-invoice");

        var once = await invoices.CreateAsync(new CreateInvoiceRequest
        {
            InvoiceNumber = "INV-1", DueDate = due, CreatedBy = "Bursar", CustomerName = "Ama Mensah",
            CustomerPhoneNumber = "233241234567", Items = items, CallbackUrl = callback
        });
        // The repeat request adds Frequency and is posted to the repeat path instead of simple.
        var repeat = await invoices.CreateRepeatAsync(new RepeatInvoiceRequest
        {
            InvoiceNumber = "INV-2", DueDate = due, CreatedBy = "Bursar", CustomerName = "Ama Mensah",
            CustomerPhoneNumber = "233241234567", Items = items, CallbackUrl = callback, Frequency = "monthly"
        });

        Assert.Equal(("inv-1", "http://localhost/pay/inv-1"), (once.Data!.InvoiceId, once.Data.PaymentUrl));
        Assert.Equal("inv-2", repeat.Data!.InvoiceId);
        var (simple, repeating) = (api.Requests[0], api.Requests[1]);
        Assert.Equal("POST http://localhost/invoicing/api/v2.0/invoice/POS-I/simple", simple.Line);
        Assert.Equal(Basic("inv-id", "inv-key"), simple.Auth);
        Assert.Equal(("INV-1", "2030-01-31T00:00:00.0000000+00:00", "http://localhost/webhooks/hubtel-invoice"),
            (simple["invoiceNumber"], simple["dueDate"], simple["callbackUrl"]));
        Assert.Equal("Term 2 fees", simple.Body.GetProperty("items")[0].GetProperty("description").GetString());
        Assert.Equal("POST http://localhost/invoicing/api/v2.0/invoice/POS-I/repeat", repeating.Line);
        Assert.Equal("monthly", repeating["frequency"]);
    }

    [Fact]
    public async Task Invoice_status_reads_payments_from_either_field()
    {
        // Payments arrive under "payments" in the first reply and "paymentDetails" in the second;
        // both end up in Data.Payments.
        var api = new FakeHubtelApi()
            .Answer("""{"code":200,"data":{"status":"paid","payments":[{"id":"p1","amountPaid":900,"status":"success"}]}}""")
            .Answer("""{"code":200,"data":{"status":"partially_paid","paymentDetails":[{"id":"p2","amountPaid":400,"amountDue":500}]}}""");
        using var services = api.Services();
        var invoices = services.GetRequiredService<IInvoiceClient>();

        var paid = await invoices.GetStatusAsync("inv-1");
        // The slash is escaped to %2F, so the id stays one path segment instead of adding a level.
        var partial = await invoices.GetStatusAsync("inv/2");

        Assert.Equal(("paid", 900m), (paid.Data!.Status, Assert.Single(paid.Data.Payments).AmountPaid));
        Assert.Equal((400m, 500m), (Assert.Single(partial.Data!.Payments).AmountPaid, partial.Data.Payments[0].AmountDue));
        Assert.Equal("GET http://localhost/invoicing/api/v2.0/invoice/POS-I/inv-1/status-check", api.Requests[0].Line);
        Assert.Equal("GET http://localhost/invoicing/api/v2.0/invoice/POS-I/inv%2F2/status-check", api.Requests[1].Line);
    }

    /// <summary>
    /// Every case throws, including HTTP 200 replies that carry a failing status or code or are not
    /// JSON. ResponseCode is read from the body as text, so the numeric invoice code 422 becomes
    /// "422", and StatusCode is the HTTP status.
    /// </summary>
    [Theory]
    [InlineData("payment", HttpStatusCode.Unauthorized, "Unauthorized", "Unauthorized", null)]
    [InlineData("payment", HttpStatusCode.BadRequest, """{"message":"Bad amount","responseCode":"4101"}""", "Bad amount", "4101")]
    [InlineData("payment", HttpStatusCode.OK, """{"status":"Failed","responseCode":"2001","message":"Merchant not active"}""", "Merchant not active", "2001")]
    [InlineData("payment", HttpStatusCode.OK, "<html>gateway</html>", "Hubtel returned an invalid JSON response.", null)]
    [InlineData("invoice", HttpStatusCode.OK, """{"code":422,"message":"Invalid due date"}""", "Invalid due date", "422")]
    public async Task Failed_calls_throw_HubtelException_with_status_code_and_message(
        string client, HttpStatusCode status, string body, string message, string? responseCode)
    {
        var api = new FakeHubtelApi().Answer(body, status);
        using var services = api.Services();

        // The call starts here; ThrowsAsync only awaits the task already running.
        Task call = client == "payment"
            ? services.GetRequiredService<IHubtelClient>().Payments.InitiateAsync(new CreatePaymentRequest { TotalAmount = 5m, Description = "Fees" })
            : services.GetRequiredService<IInvoiceClient>().GetStatusAsync("inv-1");
        var error = await Assert.ThrowsAsync<HubtelException>(() => call);

        Assert.Equal((status, message, responseCode), (error.StatusCode!.Value, error.Message, error.ResponseCode));
    }

    [Fact]
    public async Task Invalid_requests_are_rejected_before_anything_is_sent()
    {
        // Nothing is queued, so any request that got out would be recorded and then fail; the
        // final Assert.Empty is what proves validation runs before sending.
        var api = new FakeHubtelApi();
        using var services = api.Services();

        // A zero amount is rejected with ArgumentOutOfRangeException.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => services.GetRequiredService<IHubtelClient>().Payments
            .InitiateAsync(new CreatePaymentRequest { TotalAmount = 0m, Description = "Fees" }));
        // A 37-character client reference is rejected with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => services.GetRequiredService<ITransferClient>().SendMoneyAsync(new SendMoneyRequest
        {
            RecipientName = "Kofi", RecipientMsisdn = "233241234567", Channel = "mtn-gh", Amount = 1m,
            PrimaryCallbackUrl = new Uri("http://localhost/hooks"), Description = "Refund", ClientReference = new string('r', 37)
        }));
        // This invoice request has no CallbackUrl and a due date of the current instant, and is
        // rejected with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => services.GetRequiredService<IInvoiceClient>().CreateAsync(new CreateInvoiceRequest
        {
            InvoiceNumber = "INV-3", DueDate = DateTimeOffset.UtcNow, CreatedBy = "Bursar", CustomerName = "Ama",
            CustomerPhoneNumber = "233241234567", Items = [new() { Description = "Fees", Quantity = 1, UnitPrice = 1m }]
        }));
        Assert.Empty(api.Requests);
    }

    [Fact]
    public async Task Callback_parsers_read_each_kind_of_hubtel_callback()
    {
        // The parsers never call the API, so no replies are queued.
        using var services = new FakeHubtelApi().Services();

        // The payment callback is read from a stream and uses PascalCase top-level keys with
        // camelCase keys inside Data.
        var payment = await services.GetRequiredService<IHubtelCallbackParser>().ParseAsync(new MemoryStream(Encoding.UTF8.GetBytes("""
            {"ResponseCode":"0000","Message":"success","Data":{"checkoutId":"c1","clientReference":"fee-1","status":"Success","amount":150.5,
             "paymentDetails":[{"mobileMoneyNumber":"233241234567","channel":"mtn-gh","amountPaid":150.5}]}}
            """)));
        var invoice = services.GetRequiredService<IInvoiceCallbackParser>().Parse("""
            {"status":"success","responseCode":"0000","data":{"invoiceId":"inv-1","amountPaid":900,"receiptNumber":"R-1"}}
            """);
        var transfer = services.GetRequiredService<ITransferCallbackParser>().Parse("""
            {"responseCode":"0000","message":"success","data":{"clientReference":"pay-1","amount":10.01,"amountDebited":10.11}}
            """);
        var balance = services.GetRequiredService<IBalanceTransferCallbackParser>().Parse("""
            {"responseCode":"200","message":"success","data":{"clientReference":"bt-1","amount":300}}
            """);

        Assert.Equal(("0000", "fee-1", 150.5m), (payment.ResponseCode, payment.Data!.ClientReference, payment.Data.Amount));
        Assert.Equal("mtn-gh", Assert.Single(payment.Data.PaymentDetails!).Channel);
        Assert.Equal(("inv-1", 900m), (invoice.Data!.InvoiceId, invoice.Data.AmountPaid));
        // Code 0000 makes a transfer callback successful; for the balance transfer callback below,
        // code 200 does.
        Assert.Equal((true, 10.11m), (transfer.IsSuccessful, transfer.Data!.AmountDebited));
        Assert.Equal((true, "bt-1"), (balance.IsSuccessful, balance.Data!.ClientReference));
    }

    [Fact]
    public async Task Callback_parsers_reject_malformed_and_oversized_bodies()
    {
        using var services = new FakeHubtelApi().Services();
        var invoices = services.GetRequiredService<IInvoiceCallbackParser>();

        // Malformed JSON and a literal null body both throw FormatException.
        Assert.Throws<FormatException>(() => invoices.Parse("{not json"));
        Assert.Throws<FormatException>(() => invoices.Parse("null"));
        // A 101-byte body against a 100-byte limit throws InvalidDataException; the byte content
        // does not matter, only its size.
        await Assert.ThrowsAsync<InvalidDataException>(() =>
            services.GetRequiredService<ITransferCallbackParser>().ParseAsync(new MemoryStream(new byte[101]), maximumBodySize: 100));
    }
}

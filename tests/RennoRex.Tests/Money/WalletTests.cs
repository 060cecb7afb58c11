/*
 * Runs end-to-end tests of online fee payments, the school wallet, withdrawals, payroll payouts,
 * payout directories and Hubtel account setup against the running app through its HTTP routes.
 * WalletApp extends the shared fixture with helpers that start a parent's payment, confirm it
 * through Paystack's webhook and wait until the wallet shows the credit, so tests can top up the
 * wallet first. The Hubtel account is registered lazily, once per fixture, and every test that
 * needs it shares that result. The tests share one school, so they compare balances before and
 * after each action instead of absolute values.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Enums;
using static RennoRex.Tests.SchoolApp;

namespace RennoRex.Tests.Money;

/// <summary>
/// <see cref="MoneyApp"/> whose school also registers a Hubtel account, once for all the tests that need
/// it: the school submits its documents, is refused the Hubtel provider while unverified, and the
/// platform verifies the account.
/// </summary>
public class WalletApp : MoneyApp
{
    /// <summary>
    /// Holds the registration task after the first call, so the account is submitted and verified
    /// once per fixture; a faulted task stays cached, so a failed registration fails every later
    /// caller too.
    /// </summary>
    private Task<(JsonElement Submitted, string RefusedWhileUnverified)>? _hubtel;

    /// <summary>
    /// Kept public so the document test can compare what the school uploaded with the bytes it
    /// downloads back.
    /// </summary>
    public static readonly byte[] Certificate = Encoding.ASCII.GetBytes("%PDF-1.4 school certificate");

    /// <summary>
    /// The first caller starts registration, and later callers await the same task and get the same
    /// submitted response and refusal text.
    /// </summary>
    public Task<(JsonElement Submitted, string RefusedWhileUnverified)> HubtelAccountAsync() => _hubtel ??= RegisterHubtelAsync();

    /// <summary>
    /// Submits the documents, tries the Hubtel provider while the account is still pending, then
    /// verifies the account as the platform, in that order.
    /// </summary>
    private async Task<(JsonElement, string)> RegisterHubtelAsync()
    {
        // Wraps raw bytes as one multipart part with the given content type.
        static ByteArrayContent File(byte[] bytes, string type)
        {
            var content = new ByteArrayContent(bytes);
            content.Headers.ContentType = new(type);
            return content;
        }
        var form = new MultipartFormDataContent
        {
            { File(Certificate, "application/pdf"), "SchoolCertificate", "certificate.pdf" },
            { File(Encoding.ASCII.GetBytes("%PDF-1.4 tax"), "application/pdf"), "GraCertificate", "gra.pdf" },
            { File([0x89, 0x50, 0x4E, 0x47], "image/png"), "Logo", "logo.png" },
            { new StringContent(AdminEmail), "HubtelTeamEmail" }, { new StringContent(AdminPhone), "HubtelTeamPhone" },
        };
        var submitted = await ReadAsync(await Admin.PostAsync(School("hubtel-account"), form));
        // Must run before the verify call, since the refusal it captures only happens while the
        // account is unverified; the raw body is kept because it is an error, not JSON to parse.
        var refused = await (await Admin.PutAsJsonAsync(School("payment-provider"), new { Provider = "Hubtel" })).Content.ReadAsStringAsync();
        // Verification uses the id from the submission response and supplies the merchant account
        // that the account route later reports back.
        await ReadAsync(await Platform.PostAsJsonAsync($"/platform/hubtel-accounts/{submitted.GetProperty("id")}/verify",
            new { ApiKey = "school-key", ApiSecret = "school-secret", MerchantAccount = "2017000", DisbursementAccountNumber = "2017001" }));
        // The submission is returned as it was at submission time, so its status stays Pending
        // even after verification.
        return (submitted, refused);
    }

    /// <summary>Efua starts paying part of Ama's tuition online; the payment waits at Paystack.</summary>
    public async Task<string> ParentStartsPayingAsync(decimal amount)
    {
        // The current tuition bill supplies the id the payment is started against.
        var bill = await BillAsync(AmaId, "Tuition");
        var started = await ReadAsync(await Parent.PostAsJsonAsync($"/parentapp/{AmaId}/bills/{bill.GetProperty("id")}/initiate-payment", new { Amount = amount }));
        // The reference ties the later webhook, wallet entry and payment record to this payment.
        return started.GetProperty("reference").GetString()!;
    }

    /// <summary>The fee payment recorded for an online payment, once its webhook has been handled and the wallet credited.</summary>
    public async Task<JsonElement> RecordedAsync(string reference)
    {
        // Polls the first 100 wallet entries until one is described as "Fee payment " followed by
        // the reference, so the webhook's background handling has finished before the payment is
        // read.
        await EventuallyAsync(async () => await ReadAsync(await Admin.GetAsync(School("wallet/entries?pageSize=100"))),
            e => e.GetProperty("items").EnumerateArray().Any(i => i.GetProperty("description").GetString() == "Fee payment " + reference));
        // Single throws unless exactly one payment carries this reference number, which also
        // catches a payment recorded twice.
        return (await ReadAsync(await Admin.GetAsync(School($"payments?searchField=ReferenceNo&search={reference}")))).GetProperty("items").EnumerateArray().Single();
    }

    /// <summary>
    /// Reads the wallet's booked balance in major units, not the available balance that excludes
    /// pending withdrawals.
    /// </summary>
    public async Task<decimal> BalanceAsync() => (await ReadAsync(await Admin.GetAsync(School("wallet/balance")))).GetProperty("balanceMajor").GetDecimal();

    /// <summary>A part of Ama's tuition paid online through Paystack, handled and credited to the wallet.</summary>
    public async Task PaidOnlineAsync(decimal amount)
    {
        // Start, confirm, then wait: tests can rely on the credit being visible once this returns.
        var reference = await ParentStartsPayingAsync(amount);
        await PaystackPaidAsync(reference);
        await RecordedAsync(reference);
    }
}

/// <summary>
/// Money paid in online and taken out again: online fee payments (Paystack and Hubtel), the wallet they
/// fill, withdrawals from it, the bank and Hubtel directories, and the school's Hubtel account.
/// </summary>
public class WalletTests(WalletApp app) : IClassFixture<WalletApp>
{
    /// <summary>
    /// Every school-side request in these tests goes through the admin client.
    /// </summary>
    private readonly HttpClient _admin = app.Admin;

    [Fact]
    public async Task A_fee_paid_online_is_recorded_on_the_bill_and_credited_to_the_wallet_once_paystack_reports_it()
    {
        var bill = await app.BillAsync(app.AmaId, "Tuition");
        // The balance before payment is read because earlier tests in the shared school have
        // already credited the wallet.
        var balance = await app.BalanceAsync();
        var started = await ReadAsync(app.Parent.PostAsJsonAsync($"/parentapp/{app.AmaId}/bills/{bill.GetProperty("id")}/initiate-payment", new { Amount = 100m }));
        var reference = started.GetProperty("reference").GetString()!;
        // The payment URL points at the same local address that the Outside helpers read from.
        Assert.StartsWith("http://127.0.0.1:5999/", started.GetProperty("paymentUrl").GetString());
        // Reads the payment's status through the parent route; the test expects Pending before the
        // webhook and Paid after it.
        async Task<string> StatusAsync() =>
            (await ReadAsync(app.Parent.PostAsync($"/parentapp/{app.AmaId}/payments/check-hubtel-status/{reference}", null))).GetProperty("status").GetString()!;
        Assert.Equal("Pending", await StatusAsync());
        // No payment is recorded before the provider reports the charge, so the search finds none.
        Assert.Equal(0, (await ReadAsync(_admin.GetAsync(app.School($"payments?searchField=ReferenceNo&search={reference}")))).GetProperty("totalCount").GetInt32());

        var charged = await app.PaystackPaidAsync(reference);

        Assert.Equal("fee", charged.GetProperty("metadata").GetProperty("paymentType").GetString());
        // The charge is in minor units, so 100 becomes 10000; the check allows the charged amount
        // to exceed that.
        Assert.True(charged.GetProperty("amount").GetInt64() >= 10000);
        var payment = await app.RecordedAsync(reference);
        Assert.Equal(100m, payment.GetProperty("amountPaid").GetDecimal());
        Assert.Equal("Online", payment.GetProperty("method").GetString());
        // The channel sent in the webhook, mobile_money, appears in the recorded note.
        Assert.Equal("Paid online via Paystack (mobile_money).", payment.GetProperty("note").GetString());
        Assert.Equal("Paid", await StatusAsync());
        var after = await app.BillAsync(app.AmaId, "Tuition");
        // Paid rises and due falls by the same 100, compared as one tuple so both are reported
        // together on failure.
        Assert.Equal((bill.GetProperty("amountPaid").GetDecimal() + 100m, bill.GetProperty("amountDue").GetDecimal() - 100m),
            (after.GetProperty("amountPaid").GetDecimal(), after.GetProperty("amountDue").GetDecimal()));
        // The wallet is credited with the fee amount itself, 100 on top of the earlier balance.
        Assert.Equal(balance + 100m, await app.BalanceAsync());
    }

    [Fact]
    public async Task A_hubtel_callback_from_hubtels_address_finalises_the_payment()
    {
        var balance = await app.BalanceAsync();
        var reference = await app.ParentStartsPayingAsync(50m);
        // The Hubtel callback carries the amount in major units, 50, matching the 50 the parent
        // started.
        var callback = new HttpRequestMessage(HttpMethod.Post, "/webhooks/hubtel")
        {
            Content = JsonContent.Create(new
            {
                ResponseCode = "0000", Status = "Success",
                Data = new { ClientReference = reference, Status = "Success", Amount = 50m, PaymentDetails = new { Channel = "mtn-gh" } },
            }),
        };
        callback.Headers.Add("CF-Connecting-IP", "127.0.0.1");

        // Sent through a new client instead of the admin or parent client.
        await ReadAsync(app.NewClient().SendAsync(callback));

        var payment = await app.RecordedAsync(reference);
        Assert.Equal(50m, payment.GetProperty("amountPaid").GetDecimal());
        // The channel from PaymentDetails ends up in the note, in parentheses.
        Assert.Contains("(mtn-gh)", payment.GetProperty("note").GetString());
        Assert.Equal(balance + 50m, await app.BalanceAsync());
    }

    [Fact]
    public async Task The_wallet_shows_its_balance_ledger_and_activity_after_a_payment()
    {
        // Adds a fresh credit so that the newest ledger and activity entries are this payment.
        await app.PaidOnlineAsync(120m);

        var balance = await ReadAsync(_admin.GetAsync(app.School("wallet/balance")));
        // Index 0 assumes the ledger and activity lists put the newest entry first.
        var entry = (await ReadAsync(_admin.GetAsync(app.School("wallet/entries")))).GetProperty("items")[0];
        var activity = (await ReadAsync(_admin.GetAsync(app.School("wallet/activity")))).GetProperty("items")[0];

        // The available balance is the booked balance less outgoing money still pending.
        Assert.Equal(balance.GetProperty("balanceMajor").GetDecimal() - balance.GetProperty("pendingOutgoingMajor").GetDecimal(), balance.GetProperty("availableBalanceMajor").GetDecimal());
        Assert.Equal(("Credit", "FeePayment", 120m), (entry.GetProperty("direction").GetString(), entry.GetProperty("reason").GetString(), entry.GetProperty("amountMajor").GetDecimal()));
        // The newest entry's running balance matches the current booked balance.
        Assert.Equal(balance.GetProperty("balanceMajor").GetDecimal(), entry.GetProperty("balanceAfterMajor").GetDecimal());
        Assert.Equal(("Credit", "FeePayment", "Completed", 120m),
            (activity.GetProperty("direction").GetString(), activity.GetProperty("category").GetString(), activity.GetProperty("status").GetString(), activity.GetProperty("amountMajor").GetDecimal()));
    }

    [Fact]
    public async Task A_withdrawal_waits_for_review_with_its_line_and_paystacks_transfer_success_takes_it_from_the_wallet()
    {
        // Tops the wallet up first so the withdrawal below has funds.
        await app.PaidOnlineAsync(60m);
        var balance = await app.BalanceAsync();
        var available = (await ReadAsync(_admin.GetAsync(app.School("wallet/balance")))).GetProperty("availableBalanceMajor").GetDecimal();
        // Sending the same body twice exercises the duplicate check.
        var withdrawal = new
        {
            AmountMajor = 20m, RecipientType = "mobile_money", RecipientAccountNumber = "0241234567", RecipientBankOrMomoCode = "MTN",
            RecipientName = "Hillside School", Description = "Office float",
        };

        var requested = await ReadAsync(_admin.PostAsJsonAsync(app.School("transfers/withdraw"), withdrawal));
        // Sent without ReadAsync because a refusal is expected.
        var again = await _admin.PostAsJsonAsync(app.School("transfers/withdraw"), withdrawal);

        // The request total is 21 for an amount of 20, and that 21 is the figure later held and
        // debited.
        Assert.Equal(21m, requested.GetProperty("totalAmountMajor").GetDecimal());
        Assert.Contains("already pending", await again.Content.ReadAsStringAsync());
        var history = (await ReadAsync(_admin.GetAsync(app.School("transfers")))).GetProperty("items")[0];
        // The school's newest transfer is this request, with a single line for its single
        // recipient.
        Assert.Equal((requested.GetProperty("id").GetGuid(), 1), (history.GetProperty("id").GetGuid(), history.GetProperty("lineCount").GetInt32()));
        var queued = (await ReadAsync(app.Platform.GetAsync("/platform/transfers?pageSize=100"))).GetProperty("items").EnumerateArray()
            .Single(r => r.GetProperty("id").GetGuid() == requested.GetProperty("id").GetGuid());
        Assert.Equal(1, queued.GetProperty("lineCount").GetInt32());
        // The hold applies at once: available drops by 21 while the booked balance stays put until
        // Paystack confirms.
        Assert.Equal(available - 21m, (await ReadAsync(_admin.GetAsync(app.School("wallet/balance")))).GetProperty("availableBalanceMajor").GetDecimal());

        // The platform's execution (owner, password and two-factor code) sends the line to Paystack under its
        // reference, read here from the store; Paystack then reports the transfer under that reference.
        var reference = await app.DbAsync(db => db.SchoolTransferRequestLines
            .Where(l => l.SchoolTransferRequestId == requested.GetProperty("id").GetGuid()).Select(l => l.PaystackReference).SingleAsync());
        (await Outside.PaystackWebhookAsync(app.NewClient(), new { @event = "transfer.success", data = new { reference, amount = 2100, status = "success" } })).EnsureSuccessStatusCode();

        // Waits because the webhook is handled in the background; the newest transfer must turn
        // Completed.
        var done = await SchoolApp.EventuallyAsync(async () => (await ReadAsync(_admin.GetAsync(app.School("transfers")))).GetProperty("items")[0],
            r => r.GetProperty("status").GetString() == "Completed");
        Assert.Equal("Completed", done.GetProperty("status").GetString());
        // The booked balance falls by the full 21 only after transfer.success, and the webhook
        // amount of 2100 is that 21 in minor units.
        Assert.Equal(balance - 21m, await app.BalanceAsync());
        var debit = (await ReadAsync(_admin.GetAsync(app.School("wallet/entries")))).GetProperty("items")[0];
        Assert.Equal(("Debit", "WalletWithdrawal", 21m), (debit.GetProperty("direction").GetString(), debit.GetProperty("reason").GetString(), debit.GetProperty("amountMajor").GetDecimal()));
    }

    [Fact]
    public async Task An_approved_payroll_run_is_sent_for_payout_review_with_a_line_for_each_staff_member_with_a_payout_account()
    {
        // Adds 40 to the wallet, the same as the staff member's salary set below.
        await app.PaidOnlineAsync(40m);
        var staff = SchoolApp.Id(await app.AddStaffAsync("Abena", "Asante"));
        // A mobile money payout channel gives this staff member a payout account, so the run gets
        // a line for them.
        await ReadAsync(_admin.PutAsJsonAsync(app.School($"payroll/staff/{staff}/profile"), new
        {
            BasicSalaryMajor = 40m, PayoutChannel = "MobileMoney", MomoNetwork = "MTN", MomoNumber = "0241234567", ResolvedAccountName = "Abena Asante",
        }));
        // One PAYE band from zero with no upper limit at 0 percent leaves only the 5.5 percent
        // employee contribution; the table takes effect in 2020, so it covers the current run.
        await ReadAsync(app.Platform.PostAsJsonAsync("/platform/statutory-rate-tables", new
        {
            SsnitEmployeeTier1RatePercent = 5.5m, Tier2EmployeeRatePercent = 0m, SsnitEmployerRatePercent = 13m,
            PayeBands = new[] { new { FromMajor = 0m, ToMajor = (decimal?)null, RatePercent = 0m } }, EffectiveFrom = new DateOnly(2020, 1, 1),
        }));
        // The anonymous object takes its property names, Year and Month, from the DateTime
        // members.
        var run = await ReadAsync(_admin.PostAsJsonAsync(app.School("payroll/runs"), new { DateTime.UtcNow.Year, DateTime.UtcNow.Month }));
        // The run is approved before it is sent for payout.
        await ReadAsync(_admin.PostAsync(app.School($"payroll/runs/{run.GetProperty("id")}/approve"), null));

        var requested = await ReadAsync(_admin.PostAsJsonAsync(app.School($"transfers/payroll-runs/{run.GetProperty("id")}"), new { }));

        Assert.Equal(("PayrollDisbursement", "PendingReview", 1), (requested.GetProperty("kind").GetString(), requested.GetProperty("status").GetString(), requested.GetProperty("lineCount").GetInt32()));
        // Net pay is 40 less 5.5 percent (2.20) with no tax and no tier 2, giving 37.80.
        Assert.Equal(37.80m, requested.GetProperty("totalAmountMajor").GetDecimal());
        var again = await _admin.PostAsJsonAsync(app.School($"transfers/payroll-runs/{run.GetProperty("id")}"), new { });
        // A second request for the same run is refused while the first is still in progress.
        Assert.Contains("already in progress", await again.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Transfer_banks_are_listed_and_an_account_name_is_looked_up()
    {
        var banks = await ReadAsync(_admin.GetAsync(app.School("transfers/lookup/banks?type=ghipss")));
        // The resolved name ends with the last four digits of the account number, 5678.
        var resolved = await ReadAsync(_admin.GetAsync(app.School("transfers/lookup/resolve?bankCode=300301&accountNumber=0012345678")));
        // An unknown bank code is answered with 400 rather than a name.
        var unknown = await _admin.GetAsync(app.School("transfers/lookup/resolve?bankCode=999999&accountNumber=0012345678"));

        Assert.Contains(banks.EnumerateArray(), b => b.GetProperty("name").GetString() == "Local Bank One" && b.GetProperty("code").GetString() == "300301");
        Assert.Equal("Account Holder 5678", resolved.GetProperty("accountName").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
    }

    [Fact]
    public async Task The_hubtel_directory_lists_bank_and_wallet_channels_and_checks_payout_accounts_with_the_schools_hubtel_account()
    {
        // The Hubtel lookups below use the school's verified Hubtel account, so it is registered
        // first.
        await app.HubtelAccountAsync();

        var banks = await ReadAsync(_admin.GetAsync(app.School("hubtel/banks?type=bank")));
        var wallets = await ReadAsync(_admin.GetAsync(app.School("hubtel/banks?type=mobilemoney")));
        var account = await ReadAsync(_admin.GetAsync(app.School("hubtel/resolve/bank?bankCode=300302&accountNumber=0012345678")));
        var momo = await ReadAsync(_admin.GetAsync(app.School("hubtel/resolve/momo?channel=mtn-gh&phoneNumber=0241234567")));

        Assert.Contains(banks.EnumerateArray(), c => c.GetProperty("name").GetString() == "Standard Chartered Bank" && c.GetProperty("bankCode").GetString() == "300302");
        Assert.Contains(wallets.EnumerateArray(), c => c.GetProperty("name").GetString() == "MTN Mobile Money");
        // The mobile money list keeps bank channels out.
        Assert.DoesNotContain(wallets.EnumerateArray(), c => c.GetProperty("name").GetString() == "Standard Chartered Bank");
        Assert.Equal("Account Holder 5678", account.GetProperty("accountName").GetString());
        // The wallet name ends with the last four digits of the phone number, 4567.
        Assert.Equal("Wallet Holder 4567", momo.GetProperty("accountName").GetString());
        // A type other than bank or mobilemoney is answered with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await _admin.GetAsync(app.School("hubtel/banks?type=cash"))).StatusCode);
    }

    [Fact]
    public async Task A_hubtel_account_is_submitted_with_its_documents_and_once_verified_the_school_can_switch_to_hubtel()
    {
        // Shares the fixture's single registration, so this test sees the same results as any
        // other caller.
        var (submitted, refused) = await app.HubtelAccountAsync();

        Assert.Equal("Pending", submitted.GetProperty("status").GetString());
        Assert.Contains("isn't verified yet", refused);
        var account = await ReadAsync(_admin.GetAsync(app.School("hubtel-account")));
        // Reading the account now shows the verification and the merchant account given when
        // verifying.
        Assert.Equal(("Verified", "2017000"), (account.GetProperty("status").GetString(), account.GetProperty("merchantAccount").GetString()));
        // The stored document comes back byte for byte as it was uploaded.
        Assert.Equal(WalletApp.Certificate, await _admin.GetByteArrayAsync(app.School("hubtel-account/documents/school-certificate")));
        // No route reads the school's provider back, so it is read from the store.
        Task<PaymentProvider> StoredProviderAsync() => app.DbAsync(db => db.Schools.Where(s => s.Id == app.SchoolId).Select(s => s.PaymentProvider).SingleAsync());
        // Now that the account is verified, the switch that was refused earlier succeeds.
        await ReadAsync(_admin.PutAsJsonAsync(app.School("payment-provider"), new { Provider = "Hubtel" }));
        Assert.Equal(PaymentProvider.Hubtel, await StoredProviderAsync());
        // Ends with the provider back on Paystack, the provider the online-payment tests here pay
        // through.
        await ReadAsync(_admin.PutAsJsonAsync(app.School("payment-provider"), new { Provider = "Paystack" }));
        Assert.Equal(PaymentProvider.Paystack, await StoredProviderAsync());
    }
}

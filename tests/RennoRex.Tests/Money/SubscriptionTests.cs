/*
 * Exercises what the school owes the platform, using the fixture's admin client for school-side
 * calls and its Platform client for the platform console. Plan payments and SMS top-ups start as a
 * reference on the school side, the fixture then reports them paid through Paystack, and the tests
 * wait until the subscription, balance or usage reflects it. Invoice tests create platform
 * invoices, find each in the school's list by whole reference, and for renewals push Paystack
 * webhook events and wait for the matching background job to succeed. The plan-switch test ends by
 * restoring the fixture's plan, since every test here shares one school.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Hangfire;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using RennoRex.Jobs;
using static RennoRex.Tests.SchoolApp;

namespace RennoRex.Tests.Money;

/// <summary>
/// What the school pays the platform: its plan (card payment, then Paystack's signed charge.success),
/// plan switches, the platform's invoices with their public pay link and their renewal payments, and
/// SMS credit.
/// </summary>
public class SubscriptionTests(MoneyApp app) : IClassFixture<MoneyApp>
{
    /// <summary>
    /// Same admin client as the fixture's, so all school-side calls act on the one fixture school.
    /// </summary>
    private readonly HttpClient _admin = app.Admin;

    private async Task<(string Status, DateTimeOffset EndsAt)> SubscriptionAsync()
    {
        // Status and end date are read from the platform console, not from the school's own
        // profile.
        var school = await ReadAsync(app.Platform.GetAsync($"/platform/schools/{app.SchoolId}"));
        return (school.GetProperty("subscriptionStatus").GetString()!, school.GetProperty("subscriptionEndsAt").GetDateTimeOffset());
    }

    /// <summary>
    /// The base an extension counts from: the later of the current end and now, so a lapsed
    /// subscription is renewed from today rather than from its old end date.
    /// </summary>
    private static DateTimeOffset Later(DateTimeOffset end) => end > DateTimeOffset.UtcNow ? end : DateTimeOffset.UtcNow;

    /// <summary>The school pays its plan by card: the payment starts unpaid at Paystack, then Paystack reports it paid.</summary>
    private async Task<JsonElement> PayPlanAsync()
    {
        // Starting the payment returns only a reference; nothing is extended until the reported
        // charge is handled.
        var payment = await ReadAsync(_admin.PostAsync(app.School("subscription/pay"), null));
        return await app.PaystackPaidAsync(payment.GetProperty("reference").GetString()!);
    }

    /// <summary>A Manual platform invoice for the school, made as a Paystack payment request.</summary>
    private Task<JsonElement> InvoiceAsync(decimal amount) =>
        ReadAsync(app.Platform.PostAsJsonAsync("/platform/invoices", new { app.SchoolId, AmountMajor = amount, Description = "Setup fee", DueAt = DateTimeOffset.UtcNow.AddDays(7) }));

    /// <summary>The invoice as the school lists it; the search matches within references ("45" finds "14585" too), so the reference is matched whole.</summary>
    private async Task<JsonElement> SchoolInvoiceAsync(JsonElement invoice) =>
        Assert.Single((await ReadAsync(_admin.GetAsync(app.School($"invoices?q={invoice.GetProperty("reference")}")))).GetProperty("items").EnumerateArray(),
            i => i.GetProperty("reference").GetString() == invoice.GetProperty("reference").GetString());

    [Fact]
    public async Task The_school_pays_its_plan_and_its_subscription_runs_a_month_longer()
    {
        var before = await SubscriptionAsync();

        var charged = await PayPlanAsync();

        // Amount in minor units: 10000 is the plan's 100.00.
        Assert.Equal(10000, charged.GetProperty("amount").GetInt64());
        Assert.Equal("subscription", charged.GetProperty("metadata").GetProperty("paymentType").GetString());
        // Waits until the end date moves, then expects it one month after Later(before) within a
        // minute either way, allowing for the time the test takes.
        var after = await SchoolApp.EventuallyAsync(SubscriptionAsync, s => s.EndsAt != before.EndsAt);
        Assert.Equal("Active", after.Status);
        Assert.InRange(after.EndsAt, Later(before.EndsAt).AddMonths(1).AddMinutes(-1), Later(before.EndsAt).AddMonths(1).AddMinutes(1));
    }

    [Fact]
    public async Task Plan_usage_counts_the_roll_and_a_paying_school_switches_only_to_a_plan_its_roll_fits()
    {
        var usage = await ReadAsync(_admin.GetAsync(app.School("subscription/usage")));
        // The roll is the fixture's two students, and the fixture's plan allows 1000.
        Assert.Equal(2, usage.GetProperty("studentsOnRoll").GetInt32());
        Assert.Equal(1000, usage.GetProperty("maxActiveStudents").GetInt32());
        // Paying first makes this an Active, paying school before it tries to switch.
        await PayPlanAsync();
        await SchoolApp.EventuallyAsync(SubscriptionAsync, s => s.Status == "Active");
        // Each plan's code gets the fixture's Tag appended so repeated runs don't collide on
        // codes.
        Guid Plan(string code, int students) => ReadAsync(app.Platform.PostAsJsonAsync("/platform/plans", new
        {
            Code = code + app.Tag, Name = code, AmountMajor = 50m, StudentCount = students, StaffCount = 10, RecordYears = 5, ParentPortalEnabled = true,
            FeeBillingEnabled = true, ExpenseTrackingEnabled = true, InventoryManagementEnabled = true,
        })).Result.GetProperty("id").GetGuid();

        // A one-student plan is refused because the roll of 2 exceeds it; a 50-student plan fits
        // and is accepted with 204.
        var tooSmall = await _admin.PutAsJsonAsync(app.School("subscription/plan"), new { PlanId = Plan("Tiny", 1) });
        var fits = await _admin.PutAsJsonAsync(app.School("subscription/plan"), new { PlanId = Plan("Medium", 50) });

        Assert.Contains("You have 2 students on your roll", await tooSmall.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NoContent, fits.StatusCode);
        usage = await ReadAsync(_admin.GetAsync(app.School("subscription/usage")));
        Assert.Equal("Medium", usage.GetProperty("plan").GetString());
        Assert.Equal(50, usage.GetProperty("maxActiveStudents").GetInt32());
        // Switching back to the fixture's PlanId restores the 1000-student limit that the usage
        // check at the start of this test expects on any run.
        Assert.Equal(HttpStatusCode.NoContent, (await _admin.PutAsJsonAsync(app.School("subscription/plan"), new { app.PlanId })).StatusCode);
    }

    [Fact]
    public async Task The_school_lists_its_invoices_by_status_and_reference()
    {
        var invoice = await InvoiceAsync(250m);

        var listed = await SchoolInvoiceAsync(invoice);
        var unpaid = await ReadAsync(_admin.GetAsync(app.School("invoices?status=unpaid&pageSize=100")));
        var paid = await ReadAsync(_admin.GetAsync(app.School("invoices?status=paid&pageSize=100")));

        // 250.00 appears as 25000 minor units.
        Assert.Equal(25000, listed.GetProperty("amount").GetInt64());
        // The invoice is backed by a Paystack payment request, whose code starts with PRQ_.
        Assert.StartsWith("PRQ_", listed.GetProperty("requestCode").GetString());
        // A fresh invoice appears under the unpaid filter and not under paid.
        Assert.Contains(unpaid.GetProperty("items").EnumerateArray(), i => i.GetProperty("id").GetGuid() == invoice.GetProperty("id").GetGuid());
        Assert.DoesNotContain(paid.GetProperty("items").EnumerateArray(), i => i.GetProperty("id").GetGuid() == invoice.GetProperty("id").GetGuid());
    }

    [Fact]
    public async Task An_invoices_public_link_leads_anyone_to_its_payment_page()
    {
        var invoice = await InvoiceAsync(120m);
        // Auto-redirect is off so the 302 and its Location can be checked; the client has no
        // sign-in, standing for anyone holding the link.
        var anyone = app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, BaseAddress = new Uri("https://localhost") });

        var response = await anyone.GetAsync($"/invoices/{invoice.GetProperty("id")}/pay");

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        // The redirect goes to the pay page for the invoice's request code, as the school's list
        // shows it.
        Assert.Equal($"http://127.0.0.1:5999/paystack/pay/{(await SchoolInvoiceAsync(invoice)).GetProperty("requestCode").GetString()}", response.Headers.Location!.ToString());
        // A random invoice id gets 404 rather than a redirect.
        Assert.Equal(HttpStatusCode.NotFound, (await anyone.GetAsync($"/invoices/{Guid.NewGuid()}/pay")).StatusCode);
    }

    [Fact]
    public async Task A_paid_renewal_invoice_extends_the_subscription_as_a_payment_request_or_an_invoice_and_a_manual_invoice_does_not()
    {
        // The webhook queues a PaystackWebhookJob with the signed body; Hangfire marks that job Succeeded once all its work is done.
        var jobs = app.Services.GetRequiredService<JobStorage>().GetMonitoringApi();
        // Builds a Paystack-style event for an invoice: the numeric reference becomes
        // invoice_number, the request code and minor-unit amount are copied, and only the pending
        // event carries status pending.
        async Task SendAsync(string evt, JsonElement invoice)
        {
            var payload = new
            {
                @event = evt,
                data = new
                {
                    invoice_number = long.Parse(invoice.GetProperty("reference").GetString()!), request_code = invoice.GetProperty("requestCode").GetString(),
                    amount = invoice.GetProperty("amount").GetInt64(), status = evt == "paymentrequest.pending" ? "pending" : "success", paid_at = DateTimeOffset.UtcNow.ToString("O"),
                },
            };
            (await Outside.PaystackWebhookAsync(app.NewClient(), payload)).EnsureSuccessStatusCode();
            // The same payload serialized again is matched against the queued job's first
            // argument, so the wait ends on the job for this event and not an earlier one.
            var body = JsonSerializer.Serialize(payload);
            // Scans up to 1000 succeeded jobs for a PaystackWebhookJob with this body; the second
            // argument labels the wait.
            await SchoolApp.EventuallyAsync(() => Task.FromResult(jobs.SucceededJobs(0, 1000).Any(j => j.Value.Job?.Type == typeof(PaystackWebhookJob) && j.Value.Job.Args[0] as string == body)), evt + " handled");
        }
        async Task<bool> PaidAsync(JsonElement invoice) => (await SchoolInvoiceAsync(invoice)).GetProperty("paidAt").ValueKind != JsonValueKind.Null;
        // The subscription ends in two days, and the renewal job, run from the console, raises its Subscription invoice (the plan's 100.00).
        async Task<JsonElement> RenewalInvoiceAsync()
        {
            // The end is reset on every call, so each loop pass starts from a known end two days
            // out.
            await ReadAsync(app.Platform.PutAsJsonAsync($"/platform/schools/{app.SchoolId}/subscription", new { SubscriptionStatus = "Active", SubscriptionEndsAt = DateTimeOffset.UtcNow.AddDays(2) }));
            await ReadAsync(app.Platform.PostAsJsonAsync("/platform/jobs/run", new { JobIds = new[] { "subscription-invoice-job" } }));
            // Renewal invoices are told apart by their 10000 minor-unit amount; the manual
            // invoices in these tests are 45.50, 250.00 and 120.00.
            static IEnumerable<JsonElement> Renewals(JsonElement page) => page.GetProperty("items").EnumerateArray().Where(i => i.GetProperty("amount").GetInt64() == 10000);
            // Single expects exactly one unpaid renewal, which holds because the previous pass's
            // renewal is paid before the next one is raised.
            return Renewals(await SchoolApp.EventuallyAsync(() => ReadAsync(_admin.GetAsync(app.School("invoices?status=unpaid&pageSize=100"))), page => Renewals(page).Any())).Single();
        }

        // Two separate 45.50 manual invoices, one for each event type, each read back as the
        // school lists it so the request code is present.
        var manual = new[] { await SchoolInvoiceAsync(await InvoiceAsync(45.50m)), await SchoolInvoiceAsync(await InvoiceAsync(45.50m)) };
        // A pending payment request leaves the invoice unpaid, but the school's activity log shows
        // the invoice's creation, matched by reference in the summary.
        await SendAsync("paymentrequest.pending", manual[0]);
        Assert.Contains((await ReadAsync(_admin.GetAsync(app.School("activity?pageSize=50")))).GetProperty("items").EnumerateArray(), i =>
            i.GetProperty("action").GetString() == "subscription.invoice_created" && i.GetProperty("summary").GetString()!.Contains(manual[0].GetProperty("reference").GetString()!));
        Assert.False(await PaidAsync(manual[0]));

        // A Manual invoice (a setup fee) paid either way is only marked paid.
        var start = await SubscriptionAsync();
        await SendAsync("paymentrequest.success", manual[0]);
        await SendAsync("invoice.paid", manual[1]);
        Assert.True(await PaidAsync(manual[0]) && await PaidAsync(manual[1]));
        // The whole (status, end) pair is unchanged after both manual payments.
        Assert.Equal(start, await SubscriptionAsync());

        // A renewal paid either way runs 30 days on and tells the platform, once for each payment.
        var extended = new List<string>();
        // The same renewal flow runs once per event type, each on a newly raised invoice.
        foreach (var evt in new[] { "paymentrequest.success", "invoice.paid" })
        {
            var renewal = await RenewalInvoiceAsync();
            var due = await SubscriptionAsync();
            await SendAsync(evt, renewal);
            // Each paid renewal moves the end exactly 30 days past the end it had when raised, and
            // leaves the status Active.
            Assert.Equal(("Active", due.EndsAt.AddDays(30)), await SubscriptionAsync());
            Assert.True(await PaidAsync(renewal));
            // The expected notice text gives the new end in dd MMM yyyy form, one per payment.
            extended.Add($"Subscription extended to {due.EndsAt.AddDays(30):dd MMM yyyy}.");
        }
        var notices = (await ReadAsync(app.Platform.GetAsync("/platform/notifications?pageSize=100&kinds=subscription.renewed"))).GetProperty("items").EnumerateArray();
        // Both lists are sorted before comparing and notices for other schools are dropped, so
        // this school must have exactly one renewal notice per payment.
        Assert.Equal(extended.Order(), notices.Where(n => n.GetProperty("relatedEntityId").GetGuid() == app.SchoolId).Select(n => n.GetProperty("message").GetString()).Order());
    }

    [Fact]
    public async Task Sms_credit_is_bought_in_tiers_added_once_paystack_reports_the_payment_and_spent_on_texts()
    {
        var tiers = (await ReadAsync(_admin.GetAsync(app.School("sms-topup/pricing")))).GetProperty("tiers").EnumerateArray()
            .Select(t => (t.GetProperty("multiplier").GetInt32(), t.GetProperty("quantity").GetInt32(), t.GetProperty("amount").GetDecimal())).ToList();
        // Multiplier 1 buys 100 texts for 10.00, multiplier 2 buys 200 for 20.00.
        Assert.Equal([(1, 100, 10m), (2, 200, 20m)], tiers);
        async Task<int> BalanceAsync() => (await ReadAsync(_admin.GetAsync(app.School("profile")))).GetProperty("schoolSMSBalance").GetInt32();
        var before = await BalanceAsync();

        var purchase = await ReadAsync(_admin.PostAsJsonAsync(app.School("sms-topup/purchase"), new { Multiplier = 2 }));
        // Starting a purchase adds nothing; credit waits for the payment report.
        Assert.Equal(before, await BalanceAsync());
        var charged = await app.PaystackPaidAsync(purchase.GetProperty("reference").GetString()!);

        // 20.00 charged as 2000 minor units for the 2× tier.
        Assert.Equal(2000, charged.GetProperty("amount").GetInt64());
        Assert.Equal(before + 200, await SchoolApp.EventuallyAsync(BalanceAsync, b => b != before));
        // 3 is not an offered multiplier, so the purchase is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await _admin.PostAsJsonAsync(app.School("sms-topup/purchase"), new { Multiplier = 3 })).StatusCode);

        // An SMS announcement to Ama's and Kofi's emergency contact (0241234567, as SchoolApp enters it) spends two credits, logged as billed to the school.
        var title = "Sports day " + app.Tag;
        await ReadAsync(_admin.PostAsJsonAsync(app.School("announcements"), new
        {
            Title = title, Body = "Sports day is on Friday.", TargetType = "SpecificStudents", StudentIds = new[] { app.AmaId, app.KofiId }, NotifyBySms = true, NotifyByPortal = false,
        }));
        // Waits until the breakdown has exactly one row under the announcement title, with a count
        // of 2.
        var breakdown = await SchoolApp.EventuallyAsync(async () => (await ReadAsync(_admin.GetAsync(app.School("sms-topup/usage-breakdown")))).EnumerateArray()
            .Where(r => r.GetProperty("messageType").GetString() == title).Select(r => (r.GetProperty("count").GetInt32(), r.GetProperty("isBilledToSchool").GetBoolean())).ToList(), rows => rows is [(2, _)]);
        Assert.Equal([(2, true)], breakdown);
        var history = (await ReadAsync(_admin.GetAsync(app.School("sms-topup/usage-history?billed=true&pageSize=100")))).GetProperty("items").EnumerateArray();
        Assert.Equal(["0241234567", "0241234567"], history.Where(e => e.GetProperty("messageType").GetString() == title).Select(e => e.GetProperty("recipient").GetString()));
        // 200 credits added, 2 spent: before + 198.
        Assert.Equal(before + 198, await BalanceAsync());
    }
}

using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using static RennoRex.Tests.SchoolApp;

namespace RennoRex.Tests.Money;

/// <summary>
/// What the school pays the platform: its plan (card payment, then Paystack's signed charge.success),
/// plan switches, the platform's invoices with their public pay link and their renewal payments, and
/// SMS credit.
/// </summary>
public class SubscriptionTests(MoneyApp app) : IClassFixture<MoneyApp>
{
    private readonly HttpClient _admin = app.Admin;

    private async Task<(string Status, DateTimeOffset EndsAt)> SubscriptionAsync()
    {
        var school = await ReadAsync(app.Platform.GetAsync($"/platform/schools/{app.SchoolId}"));
        return (school.GetProperty("subscriptionStatus").GetString()!, school.GetProperty("subscriptionEndsAt").GetDateTimeOffset());
    }

    private static DateTimeOffset Later(DateTimeOffset end) => end > DateTimeOffset.UtcNow ? end : DateTimeOffset.UtcNow;

    /// <summary>The school pays its plan by card: the payment starts unpaid at Paystack, then Paystack reports it paid.</summary>
    private async Task<JsonElement> PayPlanAsync()
    {
        var payment = await ReadAsync(_admin.PostAsync(app.School("subscription/pay"), null));
        return await app.PaystackPaidAsync(payment.GetProperty("reference").GetString()!);
    }

    /// <summary>A platform invoice for the school, made as a Paystack payment request.</summary>
    private Task<JsonElement> InvoiceAsync(decimal amount) =>
        ReadAsync(app.Platform.PostAsJsonAsync("/platform/invoices", new { app.SchoolId, AmountMajor = amount, Description = "Renewal", DueAt = DateTimeOffset.UtcNow.AddDays(7) }));

    private async Task<JsonElement> SchoolInvoiceAsync(JsonElement invoice) =>
        Assert.Single((await ReadAsync(_admin.GetAsync(app.School($"invoices?q={invoice.GetProperty("reference")}")))).GetProperty("items").EnumerateArray());

    [Fact]
    public async Task The_school_pays_its_plan_and_its_subscription_runs_a_month_longer()
    {
        var before = await SubscriptionAsync();

        var charged = await PayPlanAsync();

        Assert.Equal(10000, charged.GetProperty("amount").GetInt64());
        Assert.Equal("subscription", charged.GetProperty("metadata").GetProperty("paymentType").GetString());
        var after = await SchoolApp.EventuallyAsync(SubscriptionAsync, s => s.EndsAt != before.EndsAt);
        Assert.Equal("Active", after.Status);
        Assert.InRange(after.EndsAt, Later(before.EndsAt).AddMonths(1).AddMinutes(-1), Later(before.EndsAt).AddMonths(1).AddMinutes(1));
    }

    [Fact]
    public async Task Plan_usage_counts_the_roll_and_a_paying_school_switches_only_to_a_plan_its_roll_fits()
    {
        var usage = await ReadAsync(_admin.GetAsync(app.School("subscription/usage")));
        Assert.Equal(2, usage.GetProperty("studentsOnRoll").GetInt32());
        Assert.Equal(1000, usage.GetProperty("maxActiveStudents").GetInt32());
        await PayPlanAsync();
        await SchoolApp.EventuallyAsync(SubscriptionAsync, s => s.Status == "Active");
        Guid Plan(string code, int students) => ReadAsync(app.Platform.PostAsJsonAsync("/platform/plans", new
        {
            Code = code + app.Tag, Name = code, AmountMajor = 50m, StudentCount = students, StaffCount = 10, RecordYears = 5, ParentPortalEnabled = true,
            FeeBillingEnabled = true, ExpenseTrackingEnabled = true, InventoryManagementEnabled = true,
        })).Result.GetProperty("id").GetGuid();

        var tooSmall = await _admin.PutAsJsonAsync(app.School("subscription/plan"), new { PlanId = Plan("Tiny", 1) });
        var fits = await _admin.PutAsJsonAsync(app.School("subscription/plan"), new { PlanId = Plan("Medium", 50) });

        Assert.Contains("You have 2 students on your roll", await tooSmall.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NoContent, fits.StatusCode);
        usage = await ReadAsync(_admin.GetAsync(app.School("subscription/usage")));
        Assert.Equal("Medium", usage.GetProperty("plan").GetString());
        Assert.Equal(50, usage.GetProperty("maxActiveStudents").GetInt32());
        Assert.Equal(HttpStatusCode.NoContent, (await _admin.PutAsJsonAsync(app.School("subscription/plan"), new { app.PlanId })).StatusCode);
    }

    [Fact]
    public async Task The_school_lists_its_invoices_by_status_and_reference()
    {
        var invoice = await InvoiceAsync(250m);

        var listed = await SchoolInvoiceAsync(invoice);
        var unpaid = await ReadAsync(_admin.GetAsync(app.School("invoices?status=unpaid&pageSize=100")));
        var paid = await ReadAsync(_admin.GetAsync(app.School("invoices?status=paid&pageSize=100")));

        Assert.Equal(25000, listed.GetProperty("amount").GetInt64());
        Assert.StartsWith("PRQ_", listed.GetProperty("requestCode").GetString());
        Assert.Contains(unpaid.GetProperty("items").EnumerateArray(), i => i.GetProperty("id").GetGuid() == invoice.GetProperty("id").GetGuid());
        Assert.DoesNotContain(paid.GetProperty("items").EnumerateArray(), i => i.GetProperty("id").GetGuid() == invoice.GetProperty("id").GetGuid());
    }

    [Fact]
    public async Task An_invoices_public_link_leads_anyone_to_its_payment_page()
    {
        var invoice = await InvoiceAsync(120m);
        var anyone = app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, BaseAddress = new Uri("https://localhost") });

        var response = await anyone.GetAsync($"/invoices/{invoice.GetProperty("id")}/pay");

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal($"http://127.0.0.1:5999/paystack/pay/{(await SchoolInvoiceAsync(invoice)).GetProperty("requestCode").GetString()}", response.Headers.Location!.ToString());
        Assert.Equal(HttpStatusCode.NotFound, (await anyone.GetAsync($"/invoices/{Guid.NewGuid()}/pay")).StatusCode);
    }

    [Fact]
    public async Task A_paid_renewal_invoice_extends_the_subscription_whether_paid_as_a_payment_request_or_as_an_invoice()
    {
        var first = await SchoolInvoiceAsync(await InvoiceAsync(100m));
        var second = await SchoolInvoiceAsync(await InvoiceAsync(100m));
        async Task SendAsync(string evt, JsonElement invoice) => (await Outside.PaystackWebhookAsync(app.NewClient(), new
        {
            @event = evt,
            data = new
            {
                invoice_number = long.Parse(invoice.GetProperty("reference").GetString()!), request_code = invoice.GetProperty("requestCode").GetString(),
                amount = invoice.GetProperty("amount").GetInt64(), status = evt == "paymentrequest.pending" ? "pending" : "success", paid_at = DateTimeOffset.UtcNow.ToString("O"),
            },
        })).EnsureSuccessStatusCode();
        async Task<bool> PaidAsync(JsonElement invoice) => (await SchoolInvoiceAsync(invoice)).GetProperty("paidAt").ValueKind != JsonValueKind.Null;

        await SendAsync("paymentrequest.pending", first);
        var activity = await SchoolApp.EventuallyAsync(() => ReadAsync(_admin.GetAsync(app.School("activity?pageSize=50"))),
            a => a.GetProperty("items").EnumerateArray().Any(i => i.GetProperty("action").GetString() == "subscription.invoice_created"));
        Assert.Contains(activity.GetProperty("items").EnumerateArray(), i => i.GetProperty("summary").GetString()!.Contains(first.GetProperty("reference").GetString()!));
        Assert.False(await PaidAsync(first));

        var start = await SubscriptionAsync();
        await SendAsync("paymentrequest.success", first);
        var renewed = await SchoolApp.EventuallyAsync(SubscriptionAsync, s => s.EndsAt != start.EndsAt);
        await SendAsync("invoice.paid", second);
        var renewedAgain = await SchoolApp.EventuallyAsync(SubscriptionAsync, s => s.EndsAt != renewed.EndsAt);

        Assert.True(await PaidAsync(first) && await PaidAsync(second));
        Assert.Equal("Active", renewed.Status);
        Assert.InRange(renewed.EndsAt, Later(start.EndsAt).AddDays(30).AddMinutes(-1), Later(start.EndsAt).AddDays(30).AddMinutes(1));
        Assert.Equal(renewed.EndsAt.AddDays(30), renewedAgain.EndsAt);
    }

    [Fact]
    public async Task Sms_credit_is_bought_in_tiers_and_added_once_paystack_reports_the_payment()
    {
        var tiers = (await ReadAsync(_admin.GetAsync(app.School("sms-topup/pricing")))).GetProperty("tiers").EnumerateArray()
            .Select(t => (t.GetProperty("multiplier").GetInt32(), t.GetProperty("quantity").GetInt32(), t.GetProperty("amount").GetDecimal())).ToList();
        Assert.Equal([(1, 100, 10m), (2, 200, 20m)], tiers);
        async Task<int> BalanceAsync() => (await ReadAsync(_admin.GetAsync(app.School("profile")))).GetProperty("schoolSMSBalance").GetInt32();
        var before = await BalanceAsync();

        var purchase = await ReadAsync(_admin.PostAsJsonAsync(app.School("sms-topup/purchase"), new { Multiplier = 2 }));
        Assert.Equal(before, await BalanceAsync());
        var charged = await app.PaystackPaidAsync(purchase.GetProperty("reference").GetString()!);

        Assert.Equal(2000, charged.GetProperty("amount").GetInt64());
        Assert.Equal(before + 200, await SchoolApp.EventuallyAsync(BalanceAsync, b => b != before));
        Assert.Equal(HttpStatusCode.BadRequest, (await _admin.PostAsJsonAsync(app.School("sms-topup/purchase"), new { Multiplier = 3 })).StatusCode);
        var history = await ReadAsync(_admin.GetAsync(app.School("sms-topup/usage-history")));
        var breakdown = (await ReadAsync(_admin.GetAsync(app.School("sms-topup/usage-breakdown")))).EnumerateArray().ToList();
        Assert.Equal(history.GetProperty("totalCount").GetInt32(), breakdown.Sum(r => r.GetProperty("count").GetInt32()));
    }
}

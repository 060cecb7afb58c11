using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;
using static RennoRex.Tests.SchoolApp;

namespace RennoRex.Tests.Assess;

/// <summary>
/// Four of the five Assess background jobs (the sitting bin's is in <see cref="AssessExamTests"/>), each run as
/// the console runs it, on data made through the routes; a date is moved into the past only where time alone
/// would bring it there.
/// </summary>
[Collection(AssessCollection.Name)]
public class AssessJobTests(AssessApp app)
{
    [Fact]
    public async Task Billing_job_reminds_once_then_lapses_an_organisation_whose_first_invoice_went_unpaid()
    {
        var (slug, email) = ($"maple-{app.Tag}", $"maple-{app.Tag}@assess.test");
        var org = await ReadAsync(await app.Platform.PostAsJsonAsync("/platform/assess/organizations", new
        {
            OrganisationName = "Maple School " + app.Tag, Slug = slug, ContactName = "Ama Contact", Email = email, Phone = Outside.NewPhone(),
            Mode = "Invoice", app.PlanCode, Cycle = "Monthly",
        }));
        Assert.Equal("AwaitingPayment", org.GetProperty("status").GetString());
        var id = Id(org);
        // The invoice falls due three days after it is issued: first it is due within the day, then it is past due.
        Task DueAsync(TimeSpan from) => app.DbAsync(db => db.Invoices.Where(i => i.AssessOrganizationId == id).ExecuteUpdateAsync(i => i.SetProperty(x => x.DueAt, DateTimeOffset.UtcNow + from)));
        await DueAsync(TimeSpan.FromHours(12));

        await app.RunJobsAsync("assess-billing");
        await app.RunJobsAsync("assess-billing");

        Assert.Equal(1, await app.DbAsync(db => db.Invoices.Where(i => i.AssessOrganizationId == id).Select(i => i.ReminderCount).SingleAsync()));
        await DueAsync(TimeSpan.FromMinutes(-1));

        await app.RunJobsAsync("assess-billing");

        var lapsed = await ReadAsync(await app.Platform.GetAsync($"/platform/assess/organizations/{id}"));
        Assert.Equal(("Rejected", "Invoice not paid in time."), (lapsed.GetProperty("status").GetString(), lapsed.GetProperty("reviewNote").GetString()));
        Assert.Contains("Maple School " + app.Tag, Outside.Text(await Outside.MailAsync(email, "Your Renvovex Assess invoice lapsed")));
        Assert.True((await ReadAsync(await app.NewClient().GetAsync($"/assess/applications/check-slug?slug={slug}"))).GetProperty("available").GetBoolean());
    }

    [Fact]
    public async Task Payment_job_lapses_a_payment_whose_link_ran_out()
    {
        (await app.Owner.PostAsync("/assess/wallet/terms", null)).EnsureSuccessStatusCode();
        var (_, token, _) = await app.SentInvoiceAsync(app.Owner);
        var reference = (await ReadAsync(await app.NewClient().PostAsJsonAsync($"/assess/invoice/public/{token}/pay", new { })))
            .GetProperty("paymentUrl").GetString()!.Split('/')[^1];
        async Task<string?> StatusAsync() => Assert.Single((await ReadAsync(await app.Owner.GetAsync($"/assess/payments?search={reference}"))).GetProperty("items").EnumerateArray())
            .GetProperty("status").GetString();
        Assert.Equal("Pending", await StatusAsync());
        // The payment link runs out after a while.
        await app.DbAsync(db => db.AssessPayments.Where(p => p.Reference == reference).ExecuteUpdateAsync(p => p.SetProperty(x => x.ExpiresAt, DateTimeOffset.UtcNow.AddHours(-1))));

        await app.RunJobsAsync("assess-payments");

        Assert.Equal("Expired", await StatusAsync());
    }

    [Fact]
    public async Task Booking_job_reminds_a_client_of_an_appointment_within_a_day()
    {
        var offer = await ReadAsync(await app.Owner.PostAsJsonAsync("/assess/bookings/offers", new { Name = "Exam review", DurationMinutes = 60, PriceMinor = 0L }));
        await ReadAsync(await app.Owner.PutAsJsonAsync("/assess/bookings/hours", new
        {
            Windows = Enumerable.Range(0, 7).Select(d => new { DayOfWeek = d, StartMinute = 9 * 60, EndMinute = 17 * 60 }),
        }));
        await ReadAsync(await app.Owner.PutAsJsonAsync("/assess/bookings/settings", new { IsOpen = true, MinNoticeHours = 1 }));
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        var slots = await ReadAsync(await app.NewClient().GetAsync($"/assess/book/public/{app.OrgSlug}/slots?offers={Id(offer)}&from={today:yyyy-MM-dd}&to={today.AddDays(1):yyyy-MM-dd}"));
        // The first free hour, at most a day away (reminders go out a day before).
        var first = slots.GetProperty("days").EnumerateArray().SelectMany(d => d.GetProperty("times").EnumerateArray()).Select(t => t.GetDateTimeOffset()).Min();
        var email = $"reminded-{app.Tag}@assess.test";
        await ReadAsync(await app.NewClient().PostAsJsonAsync($"/assess/book/public/{app.OrgSlug}/book", new
        {
            OfferIds = new[] { Id(offer) }, Name = "Adwoa Client", Email = email, StartsAt = first, TurnstileToken,
        }));
        // Booked days ahead: a booking made inside the reminder window gets only its confirmation.
        await app.DbAsync(db => db.AssessBookings.Where(b => b.Email == email).ExecuteUpdateAsync(b => b.SetProperty(x => x.CreatedAt, DateTimeOffset.UtcNow.AddDays(-3))));

        await app.RunJobsAsync("assess-bookings");

        var reminder = Outside.Text(await Outside.MailAsync(email, "Reminder: your appointment with"));
        Assert.Contains("Exam review", reminder);
        Assert.Contains($"Lakeside Academy {app.Tag}", reminder);
    }

    [Fact]
    public async Task Invoice_job_reminds_a_client_three_days_before_the_due_date()
    {
        var (invoice, _, email) = await app.SentInvoiceAsync(app.Owner, dueInDays: 3);
        var id = Id(invoice);
        // Sent the day before: no reminder goes out on the day an invoice is sent.
        await app.DbAsync(db => db.AssessInvoices.Where(i => i.Id == id).ExecuteUpdateAsync(i => i.SetProperty(x => x.SentAt, DateTimeOffset.UtcNow.AddDays(-1))));

        await app.RunJobsAsync("assess-invoices");

        var reminder = Outside.Text((await Outside.MailAsync(email, 2))[^1]);
        Assert.Contains("Your invoice is due soon", reminder);
        Assert.Contains("GHS 340.00", reminder);
        Assert.Equal(1, (await ReadAsync(await app.Owner.GetAsync($"/assess/invoices/{id}"))).GetProperty("reminderCount").GetInt32());
    }
}

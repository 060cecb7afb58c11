/*
 * Drives the platform console's HTTP API end to end through the shared PlatformApp fixture, one
 * test per console area. Each test seeds what it needs, either through console or school-admin
 * calls or by writing entities straight into the database with app.DbAsync. It then checks the
 * console's JSON replies, the mail collected by Outside and, where asked, database rows. Names,
 * slugs and emails carry app.Tag, so searches and Single filters pick out the rows a test made
 * from any others in the shared database. Chart and count tests read a value first and assert on
 * the difference afterwards, so rows made by other tests do not matter.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing.Handlers;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using static RennoRex.Tests.SchoolApp;

namespace RennoRex.Tests.Platform;

/// <summary>
/// The console's other pages: Lite licences, settings, alerts, templates, the status page, the
/// dashboard, the waitlist, practice questions, testimonials, AI usage, money (invoices, finance,
/// payouts, transfers, Hubtel accounts) and Assess plans and organisations.
/// </summary>
public class ConsoleCatalogTests(PlatformApp app) : IClassFixture<PlatformApp>
{
    /// <summary>
    /// The console client from the fixture; each console call in this class goes through it, while
    /// school-side calls use app.Admin and anonymous calls use app.NewClient().
    /// </summary>
    private HttpClient Platform => app.Platform;

    /// <summary>
    /// Paged console replies wrap their rows in an "items" array; this unwraps it so callers can
    /// enumerate the rows directly.
    /// </summary>
    private static IEnumerable<JsonElement> Items(JsonElement page) => page.GetProperty("items").EnumerateArray();

    /// <summary>
    /// Issues a one-year Lite licence with SendEmail set, then returns the new licence's id and its
    /// full key, which the reply carries separately from the licence object.
    /// </summary>
    private async Task<(Guid Id, string Key)> IssueLiteLicenceAsync(string email)
    {
        // The school name carries app.Tag so licences from different runs stay apart.
        var issued = await ReadAsync(await Platform.PostAsJsonAsync("/platform/lite-licences/issue",
            new { BuyerName = "Kofi Buyer", SchoolName = "Lite School " + app.Tag, Email = email, Phone = Outside.NewPhone(), ValidDays = 365, Note = "Paid by cheque", SendEmail = true }));
        // The unmasked key is taken from "licenceKey", the only place the test sees it; the list
        // view later shows it masked.
        return (issued.GetProperty("licence").GetProperty("id").GetGuid(), issued.GetProperty("licenceKey").GetString()!);
    }

    [Fact]
    public async Task Lite_licences_are_issued_listed_resent_revoked_and_reinstated()
    {
        // The email is tagged, so the search below yields exactly this licence and Single holds.
        var email = $"lite-{app.Tag}@lite.test";
        var (id, key) = await IssueLiteLicenceAsync(email);
        // SendEmail was true, so the key must reach the buyer by mail as soon as it is issued.
        Assert.Contains(key, Outside.Text(await Outside.MailAsync(email, "Your Renvovex Lite licence key")));

        var listed = Items(await ReadAsync(await Platform.GetAsync("/platform/lite-licences?search=" + email))).Single();
        // The list masks all but the last five characters of the key: a key ending in "ABCDE"
        // shows as the fixed masked prefix followed by "-ABCDE".
        Assert.Equal(("Active", "PXLT-*****-*****-*****-" + key[^5..]), (listed.GetProperty("status").GetString(), listed.GetProperty("maskedKey").GetString()));
        // Resend answers 204 and mails the key again, so the buyer's inbox must then hold two
        // messages: the first from issuing and the second from the resend.
        Assert.Equal(HttpStatusCode.NoContent, (await Platform.PostAsync($"/platform/lite-licences/{id}/resend", null)).StatusCode);
        Assert.Equal(2, (await Outside.MailAsync(email, 2)).Count);

        // Revoke takes a reason in its body, while resend and reinstate post no body at all.
        Assert.Equal(HttpStatusCode.NoContent, (await Platform.PostAsJsonAsync($"/platform/lite-licences/{id}/revoke", new { Reason = "Refunded" })).StatusCode);
        Assert.Equal("Revoked", (await ReadAsync(await Platform.GetAsync($"/platform/lite-licences/{id}"))).GetProperty("licence").GetProperty("status").GetString());
        // Reinstating a revoked licence returns it to Active, as the following read of the single
        // licence confirms.
        Assert.Equal(HttpStatusCode.NoContent, (await Platform.PostAsync($"/platform/lite-licences/{id}/reinstate", null)).StatusCode);
        Assert.Equal("Active", (await ReadAsync(await Platform.GetAsync($"/platform/lite-licences/{id}"))).GetProperty("licence").GetProperty("status").GetString());
    }

    [Fact]
    public async Task Lite_licence_activation_is_refused_here_as_the_code_intends()
    {
        // A freshly issued, valid key is used first, so the refusal cannot be blamed on a bad key.
        var (id, key) = await IssueLiteLicenceAsync($"lite-activate-{app.Tag}@lite.test");
        // Builds an activation body with a fresh installation id on each call, so the two requests
        // below differ only in their key.
        object Activation(string licenceKey) => new { LicenceKey = licenceKey, InstallationId = Guid.NewGuid(), FingerprintHash = "fingerprint", AppVersion = "1.0.0" };

        // The activation endpoint is public, so it is called on a new client without console
        // credentials.
        var sold = await app.NewClient().PostAsJsonAsync("/public/renvovex-lite/activate", Activation(key));
        // A genuine key is answered with 503 and the code "unavailable" rather than being
        // activated.
        Assert.Equal(HttpStatusCode.ServiceUnavailable, sold.StatusCode);
        Assert.Equal("unavailable", (await sold.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("code").GetString());
        // A key the platform never issued is told apart from the sold one by the code
        // "invalid_key".
        var unknown = await app.NewClient().PostAsJsonAsync("/public/renvovex-lite/activate", Activation("PXLT-AAAAA-BBBBB-CCCCC-DDDDD"));
        Assert.Equal("invalid_key", (await unknown.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("code").GetString());
        // Neither attempt may leave an activation behind, so the licence still counts zero active
        // activations.
        Assert.Equal(0, (await ReadAsync(await Platform.GetAsync($"/platform/lite-licences/{id}"))).GetProperty("licence").GetProperty("activeActivations").GetInt32());
    }

    [Fact]
    public async Task App_settings_are_read_and_set()
    {
        // The key is sent with spaces around it and read back below without them, so the setting
        // is stored under the trimmed key.
        Assert.Equal(HttpStatusCode.NoContent, (await Platform.PutAsJsonAsync("/platform/app-information", new { Key = " GracePeriodDays ", Value = "9" })).StatusCode);

        var settings = await ReadAsync(await Platform.GetAsync("/platform/app-information"));
        // Settings come back as one JSON object keyed by setting name, with string values, so "9"
        // is compared as text.
        Assert.Equal("9", settings.GetProperty("GracePeriodDays").GetString());
        // This test does not set PlatformPaymentProvider, yet the settings object must report
        // Paystack for it.
        Assert.Equal("Paystack", settings.GetProperty("PlatformPaymentProvider").GetString());
    }

    [Fact]
    public async Task Platform_alert_is_mailed_to_school_admins()
    {
        // The alert targets school admins with SendEmail set, so the fixture school's admin should
        // get it by mail.
        var alert = await ReadAsync(await Platform.PostAsJsonAsync("/platform/alerts",
            new { Title = "Planned maintenance " + app.Tag, Message = "The desk is down from 02:00 to 03:00.", TargetType = "SchoolAdmin", SendEmail = true }));

        // The mail is found by the tagged title, which becomes its subject, and its text must
        // carry the message body.
        var mail = Outside.Text(await Outside.MailAsync(app.AdminEmail, "Planned maintenance " + app.Tag));
        Assert.Contains("02:00 to 03:00", mail);
        // Dispatch is checked by polling: the list is read again until this alert shows as Sent to
        // at least one recipient, since the POST reply alone does not prove the sending finished.
        await SchoolApp.EventuallyAsync(async () => Items(await ReadAsync(await Platform.GetAsync("/platform/alerts")))
            .Any(a => a.GetProperty("id").GetGuid() == alert.GetProperty("id").GetGuid() && a.GetProperty("dispatchStatus").GetString() == "Sent" && a.GetProperty("recipientCount").GetInt32() >= 1), "alert sent");
    }

    [Fact]
    public async Task Subject_templates_are_created_read_updated_and_deleted()
    {
        // The code is tagged so the list check below finds this template among any others.
        var created = await ReadAsync(await Platform.PostAsJsonAsync("/platform/subject-templates", new { Name = "Integrated Science", Code = "SCI" + app.Tag, IsCore = true }));
        // The id element is put into the route unquoted; one route string serves the read, update
        // and delete below.
        var route = $"/platform/subject-templates/{created.GetProperty("id")}";

        // The template list is a plain JSON array, not a paged object, so it is enumerated without
        // Items.
        Assert.Contains((await ReadAsync(await Platform.GetAsync("/platform/subject-templates"))).EnumerateArray(), t => t.GetProperty("code").GetString() == "SCI" + app.Tag);
        // The update keeps the same code and changes only the name and the core flag, which are
        // the two values read back next.
        await ReadAsync(await Platform.PutAsJsonAsync(route, new { Name = "Science", Code = "SCI" + app.Tag, IsCore = false }));
        var read = await ReadAsync(await Platform.GetAsync(route));
        Assert.Equal(("Science", false), (read.GetProperty("name").GetString(), read.GetProperty("isCore").GetBoolean()));
        // After a 204 delete the same route must answer 404, so the template is gone and not just
        // hidden from the list.
        Assert.Equal(HttpStatusCode.NoContent, (await Platform.DeleteAsync(route)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Platform.GetAsync(route)).StatusCode);
    }

    /// <summary>
    /// Turns (grade, min, max) tuples into scale bodies, numbering Order from 1 by position and
    /// deriving each remark from its grade: ("A", 80, 100) given first becomes Order 1 with remark
    /// "A remark".
    /// </summary>
    private static object[] Scales(params (string Grade, decimal Min, decimal Max)[] scales) =>
        scales.Select((s, i) => (object)new { s.Grade, MinScore = s.Min, MaxScore = s.Max, Remark = s.Grade + " remark", Order = i + 1 }).ToArray();

    [Fact]
    public async Task Grading_templates_are_created_read_and_deleted()
    {
        // Two bands split at 50, with F ending at 49.99 so it does not overlap P's lower bound.
        var created = await ReadAsync(await Platform.PostAsJsonAsync("/platform/grading-system-templates",
            new { Name = "Pass/Fail " + app.Tag, Type = "Percentage", Scales = Scales(("P", 50, 100), ("F", 0, 49.99m)) }));
        var route = $"/platform/grading-system-templates/{created.GetProperty("id")}";

        var read = await ReadAsync(await Platform.GetAsync(route));
        // The grades must come back as P then F, the order in which they were sent.
        Assert.Equal(["P", "F"], read.GetProperty("scales").EnumerateArray().Select(s => s.GetProperty("grade").GetString()));
        Assert.Equal(HttpStatusCode.NoContent, (await Platform.DeleteAsync(route)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Platform.GetAsync(route)).StatusCode);
    }

    [Fact]
    public async Task Grading_template_update_replaces_its_scales()
    {
        // The template starts with two bands, so the three-band update below can show that the old
        // bands are replaced and not kept.
        var created = await ReadAsync(await Platform.PostAsJsonAsync("/platform/grading-system-templates",
            new { Name = "Letters " + app.Tag, Type = "Percentage", Scales = Scales(("A", 70, 100), ("B", 0, 69.99m)) }));
        var route = $"/platform/grading-system-templates/{created.GetProperty("id")}";

        // The update sends a new name, a description and three bands whose bounds all differ from
        // the originals.
        await ReadAsync(await Platform.PutAsJsonAsync(route,
            new { Name = "Letter bands " + app.Tag, Type = "Percentage", Description = "Three bands", Scales = Scales(("A", 80, 100), ("B", 50, 79.99m), ("C", 0, 49.99m)) }));

        var read = await ReadAsync(await Platform.GetAsync(route));
        Assert.Equal(("Letter bands " + app.Tag, "Three bands"), (read.GetProperty("name").GetString(), read.GetProperty("description").GetString()));
        // Scales are sorted by their order field before comparing, and each min score checked (80,
        // 50, 0) is one the update sent, so none of the original bands survives.
        Assert.Equal([("A", 80m), ("B", 50m), ("C", 0m)], read.GetProperty("scales").EnumerateArray()
            .OrderBy(s => s.GetProperty("order").GetInt32()).Select(s => (s.GetProperty("grade").GetString(), s.GetProperty("minScore").GetDecimal())));
    }

    [Fact]
    public async Task Status_page_components_overrides_and_incidents()
    {
        // The component id drives both the override routes and the incident's component list
        // below.
        var component = await ReadAsync(await Platform.PostAsJsonAsync("/platform/status-page/components", new { Name = "Desk " + app.Tag, DisplayOrder = 3 }));
        var id = component.GetProperty("id").GetGuid();

        // The override runs for an hour, so it is still in force when the reply's effective status
        // is read.
        var overridden = await ReadAsync(await Platform.PutAsJsonAsync($"/platform/status-page/components/{id}/override", new { Status = "MajorOutage", ExpiresAt = DateTimeOffset.UtcNow.AddHours(1) }));
        Assert.Equal("MajorOutage", overridden.GetProperty("effectiveStatus").GetString());
        // Deleting the override returns the component, whose effective status falls back to
        // Operational.
        Assert.Equal("Operational", (await ReadAsync(await Platform.DeleteAsync($"/platform/status-page/components/{id}/override"))).GetProperty("effectiveStatus").GetString());

        // The incident opens as Investigating and is tied to the new component.
        var incident = await ReadAsync(await Platform.PostAsJsonAsync("/platform/status-page/incidents",
            new { Title = "Slow desk " + app.Tag, Impact = "Minor", InitialMessage = "Looking into it", InitialStatus = "Investigating", ComponentIds = new[] { id } }));
        // A single update with status Resolved is enough to close the incident.
        await ReadAsync(await Platform.PostAsJsonAsync($"/platform/status-page/incidents/{incident.GetProperty("id")}/updates", new { Body = "Fixed", Status = "Resolved" }));

        var open = await ReadAsync(await Platform.GetAsync("/platform/status-page/incidents"));
        // The incident list leaves out the resolved incident even though it still exists, as the
        // read by id that follows shows.
        Assert.DoesNotContain(Items(open), i => i.GetProperty("title").GetString() == "Slow desk " + app.Tag);
        var read = await ReadAsync(await Platform.GetAsync($"/platform/status-page/incidents/{incident.GetProperty("id")}"));
        Assert.Equal("Resolved", read.GetProperty("status").GetString());
    }

    /// <summary>
    /// Reads one dashboard chart; the chart name may carry a query string such as a bucket size.
    /// </summary>
    private async Task<JsonElement> ChartAsync(string chart) => await ReadAsync(await Platform.GetAsync("/platform/dashboard/charts/" + chart));

    /// <summary>A growth chart's newest bucket: everything counted up to the end of this month or week.</summary>
    private static int Newest(JsonElement points) => points.EnumerateArray().Last().GetProperty("value").GetInt32();

    /// <summary>A breakdown chart's count under one key, 0 when the key is not listed.</summary>
    private static int CountOf(JsonElement rows, string key, string keyName = "key", string countName = "count") =>
        rows.EnumerateArray().Where(r => r.GetProperty(keyName).GetString() == key).Sum(r => r.GetProperty(countName).GetInt32());

    [Fact]
    public async Task Dashboard_charts_notch_and_notifications()
    {
        // All four charts are read before anything is added, so each assertion below compares
        // against these readings.
        var (students, staff, plans, payments) = (await ChartAsync("students?bucket=Month"), await ChartAsync("staff?bucket=Week"), await ChartAsync("plans"), await ChartAsync("payments?bucket=Month"));
        // Reads the count of schools whose onboarding is pending; it is called before and after
        // the school below is added.
        async Task<int> PendingAsync() => (await ReadAsync(await Platform.GetAsync("/platform/notch-summary"))).GetProperty("pendingOnboardingCount").GetInt32();
        var pending = await PendingAsync();
        // Another school on the ALL plan; in the fixture's school a teacher, and a student billed 400.00 who pays 150.00 in cash.
        await app.AddSchoolAsync("Charted");
        // A school added as Active waits on its first invoice: its onboarding is pending.
        await ReadAsync(await Platform.PostAsJsonAsync("/platform/schools", new
        {
            Name = "Pending " + app.Tag, Slug = "pending-" + app.Tag, Address = "3 Hill Road, Ho", AdminEmail = $"head.pending-{app.Tag}@school.test", AdminPhone = Outside.NewPhone(), app.PlanId, SubscriptionStatus = "Active",
        }));
        // One new staff member, which the weekly staff chart must count below.
        await app.AddStaffAsync("Kojo");
        // The class exists so the fee template can target it and the student can join it.
        var classId = await app.AddClassAsync("Basic 5");
        var student = Id(await app.AddStudentAsync(classId, "Esi"));
        // The tuition category is created through the school admin, as fee categories belong to
        // the school.
        var tuition = Id(await ReadAsync(await app.Admin.PostAsJsonAsync(app.School("fee-categories"), new { Name = "Charted tuition" })));
        // A 400.00 template for the first term on the new class makes a bill for the student in
        // that class.
        await ReadAsync(await app.Admin.PostAsJsonAsync(app.School("fee-templates"), new { FeeCategoryId = tuition, app.AcademicYearId, TermId = app.TermIds[0], Amount = 400m, ClassRoomIds = new[] { classId } }));
        // The bill is found by the new student's id among up to 100 bills of the school.
        var bill = Id(Items(await ReadAsync(await app.Admin.GetAsync(app.School("bills?pageSize=100")))).Single(b => b.GetProperty("studentId").GetGuid() == student));
        // Paying 150.00 of the 400.00 bill in cash is the amount the payments chart must gain.
        await ReadAsync(await app.Admin.PostAsJsonAsync(app.School("payments"), new { StudentBillId = bill, AmountPaid = 150m, Method = "Cash" }));
        // The school's admin has the desk open (a SignalR connection) when the active-users count is sampled.
        var cookies = new CookieContainer();
        // Logging in through a client that stores cookies in this container lets the hub
        // connection below reuse the admin's session.
        await ReadAsync(await app.CreateDefaultClient(new Uri("https://localhost"), new CookieContainerHandler(cookies))
            .PostAsJsonAsync("/auth/login", new { Email = app.AdminEmail, Password = AdminPassword, TurnstileToken }));
        // The hub's handler wraps the same cookie container around the in-memory server handler,
        // and long polling keeps every hub call a plain HTTP request that handler can carry.
        await using var desk = new HubConnectionBuilder().WithUrl(new Uri("https://localhost/hubs/school"), HttpTransportType.LongPolling,
            options => options.HttpMessageHandlerFactory = _ => new CookieContainerHandler(cookies) { InnerHandler = app.Server.CreateHandler() }).Build();
        await desk.StartAsync();
        // The heartbeat comes before the recalculation job runs, so the sampled count includes
        // this open connection.
        await desk.InvokeAsync("Heartbeat");
        await app.RunJobsAsync("active-users-recalc");

        // Only the newest bucket is compared, so students or staff added in earlier months or
        // weeks do not affect the check.
        Assert.Equal(Newest(students) + 1, Newest(await ChartAsync("students?bucket=Month")));
        Assert.Equal(Newest(staff) + 1, Newest(await ChartAsync("staff?bucket=Week")));
        // The plans chart lists school counts per plan code; its ALL row must grow by one.
        Assert.Equal(CountOf(plans, "ALL", "planCode", "schoolCount") + 1, CountOf(await ChartAsync("plans"), "ALL", "planCode", "schoolCount"));
        var paid = await ChartAsync("payments?bucket=Month");
        // The monthly payments chart has six buckets, and index 5 is the newest one; it must be
        // exactly 150.00 higher than before.
        Assert.Equal((6, payments[5].GetProperty("value").GetDecimal() + 150m), (paid.GetArrayLength(), paid[5].GetProperty("value").GetDecimal()));
        var active = await ChartAsync("active-users");
        // Both the current count and the newest history sample must show the single open desk
        // connection.
        Assert.Equal((1, 1), (active.GetProperty("currentCount").GetInt32(), active.GetProperty("history").EnumerateArray().Last().GetProperty("count").GetInt32()));

        // The refresh reply and a plain read afterwards must both report the school count held in
        // the database.
        var dashboard = await ReadAsync(await Platform.PostAsync("/platform/dashboard/refresh", null));
        var schools = await app.DbAsync(db => db.Schools.CountAsync());
        Assert.Equal(schools, dashboard.GetProperty("schoolCount").GetInt32());
        Assert.Equal(schools, (await ReadAsync(await Platform.GetAsync("/platform/dashboard"))).GetProperty("schoolCount").GetInt32());
        // The school added as Active with no invoice raises the pending onboarding count by one.
        Assert.Equal(pending + 1, await PendingAsync());
        // The steps above leave at least one unread console notification; marking all as read
        // brings the count to zero.
        Assert.True((await ReadAsync(await Platform.GetAsync("/platform/notifications/summary"))).GetProperty("unreadCount").GetInt32() > 0);
        Assert.Equal(HttpStatusCode.NoContent, (await Platform.PostAsync("/platform/notifications/mark-read", null)).StatusCode);
        Assert.Equal(0, (await ReadAsync(await Platform.GetAsync("/platform/notifications/summary"))).GetProperty("unreadCount").GetInt32());
    }

    [Fact]
    public async Task Dashboard_Assess_charts_count_organisations_events_candidates_papers_and_sittings()
    {
        // Reads the six Assess charts in a fixed order, so index 0 to 5 mean the same chart before
        // and after.
        async Task<List<JsonElement>> ChartsAsync()
        {
            var read = new List<JsonElement>();
            foreach (var chart in new[] { "assess/organisations?bucket=Month", "assess/events?bucket=Month", "assess/candidates?bucket=Week", "assess/plans", "assess/forms", "assess/sittings" })
                read.Add(await ChartAsync(chart));
            return read;
        }
        var before = await ChartsAsync();
        // An organisation onboarded on trial (the Free Trial plan); its owner publishes an event and sets a one-question quiz to three candidates.
        var planCode = await AssessPlanAsync("CHART");
        // The organisation goes on trial with a fresh plan, and onboarding mails its owner a
        // temporary password.
        await ReadAsync(await Platform.PostAsJsonAsync("/platform/assess/organizations", Organisation("Chartorg", "Trial", planCode)));
        var (email, owner) = ($"chartorg-{app.Tag}@assess.test", app.NewClient());
        // The password is read from the approval mail, from the text after "Temporary password:".
        var temporary = Outside.ValueAfter(await Outside.MailAsync(email, "is approved on Renvovex Assess"), "Temporary password:");
        await ReadAsync(await owner.PostAsJsonAsync("/assess/auth/login", new { Email = email, Password = temporary, TurnstileToken }));
        // The owner changes the temporary password before creating any content.
        await ReadAsync(await owner.PostAsJsonAsync("/assess/auth/change-password", new { CurrentPassword = temporary, NewPassword = "Ch4rt!Owner" }));
        var evt = await ReadAsync(await owner.PostAsJsonAsync("/assess/events", new
        {
            Title = "Open day", StartsAt = DateTimeOffset.UtcNow.AddDays(7), VenueName = "Main hall", TicketTypes = new[] { new { Name = "General", PriceMinor = 0L } },
        }));
        // The event is published after it is created, so it counts on the events chart.
        await ReadAsync(await owner.PostAsync($"/assess/events/{evt.GetProperty("id")}/publish", null));
        var paper = await ReadAsync(await owner.PostAsJsonAsync("/assess/papers", new
        {
            Title = "Quick quiz", Questions = new[] { new { Type = "TrueFalse", Text = "The sun is a star.", Marks = 1, Options = new[] { "True", "False" }, CorrectOptionIndex = 0 } },
        }));
        // The paper is published before a sitting refers to it.
        await ReadAsync(await owner.PostAsync($"/assess/papers/{paper.GetProperty("id")}/publish", null));
        var sitting = await ReadAsync(await owner.PostAsJsonAsync("/assess/sittings", new { Title = "Quick quiz", PaperId = paper.GetProperty("id"), DurationMinutes = 10 }));
        // Three named candidates are added to the sitting, which the weekly candidates chart must
        // count as three.
        await ReadAsync(await owner.PostAsJsonAsync($"/assess/sittings/{sitting.GetProperty("id")}/candidates",
            new { Candidates = new[] { new { Name = "Kofi Mensah" }, new { Name = "Abena Asante" }, new { Name = "Yaw Boateng" } } }));

        var after = await ChartsAsync();
        // The growth charts gain one organisation, one event and three candidates in their newest
        // buckets.
        Assert.Equal([Newest(before[0]) + 1, Newest(before[1]) + 1, Newest(before[2]) + 3], after.Take(3).Select(Newest));
        // CountOf sums per key and gives 0 for a missing key, so a key first appearing after the
        // setup still reads as 0 plus 1: one more trial plan, one more quiz form and one more
        // draft sitting.
        Assert.Equal((CountOf(before[3], "trial") + 1, CountOf(before[4], "quiz") + 1, CountOf(before[5], "draft") + 1), (CountOf(after[3], "trial"), CountOf(after[4], "quiz"), CountOf(after[5], "draft")));
    }

    [Fact]
    public async Task Statutory_rate_tables_are_listed_and_added()
    {
        // Any first table returned is taken as seeded and must hold at least one PAYE band with a
        // positive rate.
        var seeded = (await ReadAsync(await Platform.GetAsync("/platform/statutory-rate-tables"))).EnumerateArray().First();
        Assert.Contains(seeded.GetProperty("payeBands").EnumerateArray(), b => b.GetProperty("ratePercent").GetDecimal() > 0);

        // The new table has two PAYE bands: 0 to 490 at 0%, and 490 upward with no upper bound (a
        // null ToMajor) at 10%.
        var created = await ReadAsync(await Platform.PostAsJsonAsync("/platform/statutory-rate-tables", new
        {
            SsnitEmployeeTier1RatePercent = 5.5m, Tier2EmployeeRatePercent = 5m, SsnitEmployerRatePercent = 13m, EffectiveFrom = "2027-01-01", SourceNote = "Test " + app.Tag,
            PayeBands = new object[] { new { FromMajor = 0m, ToMajor = 490m, RatePercent = 0m }, new { FromMajor = 490m, ToMajor = (decimal?)null, RatePercent = 10m } },
        }));

        var tables = (await ReadAsync(await Platform.GetAsync("/platform/statutory-rate-tables"))).EnumerateArray();
        var read = tables.Single(t => t.GetProperty("id").GetGuid() == created.GetProperty("id").GetGuid());
        // The effective date comes back as the same date string, with both bands kept.
        Assert.Equal(("2027-01-01", 2), (read.GetProperty("effectiveFrom").GetString(), read.GetProperty("payeBands").GetArrayLength()));
    }

    [Fact]
    public async Task Hubtel_bank_channels_are_created_updated_and_read()
    {
        // Random.Next excludes its upper bound, so the code is "9" and five digits from 10000 to
        // 99998, for example 912345.
        var code = "9" + Random.Shared.Next(10_000, 99_999);
        var created = await ReadAsync(await Platform.PostAsJsonAsync("/platform/hubtel-bank-channels", new { Name = "Test Bank " + app.Tag, BankCode = code, Type = "Bank" }));
        var route = $"/platform/hubtel-bank-channels/{created.GetProperty("id")}";

        // The update renames the channel and sets it inactive, keeping the same bank code.
        await ReadAsync(await Platform.PutAsJsonAsync(route, new { Name = "Test Bank Ltd " + app.Tag, BankCode = code, Type = "Bank", IsActive = false }));

        var read = await ReadAsync(await Platform.GetAsync(route));
        Assert.Equal(("Test Bank Ltd " + app.Tag, false), (read.GetProperty("name").GetString(), read.GetProperty("isActive").GetBoolean()));
        // The inactive channel still appears in the channel list, found by its bank code.
        Assert.Contains((await ReadAsync(await Platform.GetAsync("/platform/hubtel-bank-channels"))).EnumerateArray(), c => c.GetProperty("bankCode").GetString() == code);
    }

    [Fact]
    public async Task Waitlist_join_feeds_the_console_list_summary_and_update()
    {
        // The landing page token is stored first, and the join request below sends the same tagged
        // value in its header.
        await ReadAsync(await Platform.PutAsJsonAsync("/platform/app-information", new { Key = "LandingPageToken", Value = "landing-" + app.Tag }));
        var email = $"joiner-{app.Tag}@waitlist.test";
        var join = new HttpRequestMessage(HttpMethod.Post, "/public/waitlist") { Content = JsonContent.Create(new { Name = "Abena Joiner", Email = email, Country = "NG", Organisation = "Bright Future School" }) };
        join.Headers.Add("x-landing-page", "landing-" + app.Tag);

        // A first join with a new email reports alreadyJoined as false.
        Assert.False((await ReadAsync(await app.NewClient().SendAsync(join))).GetProperty("alreadyJoined").GetBoolean());

        // The entry is found by the tagged email within a page of up to 100 waitlist rows.
        var entry = Items(await ReadAsync(await Platform.GetAsync("/platform/waitlist?pageSize=100"))).Single(e => e.GetProperty("email").GetString() == email);
        Assert.Equal(("NG", "Bright Future School"), (entry.GetProperty("country").GetString(), entry.GetProperty("organisation").GetString()));
        var summary = await ReadAsync(await Platform.GetAsync("/platform/waitlist/summary"));
        // The summary groups entries by country, and NG must count at least this entry.
        Assert.Contains(summary.GetProperty("byCountry").EnumerateArray(), c => c.GetProperty("country").GetString() == "NG" && c.GetProperty("count").GetInt32() >= 1);
        var updated = await ReadAsync(await Platform.PutAsJsonAsync($"/platform/waitlist/{entry.GetProperty("id")}", new { Contacted = true, InternalNote = "Called back" }));
        Assert.Equal("Called back", updated.GetProperty("internalNote").GetString());
        // Setting Contacted to true gives the entry a contactedAt time, so that field is no longer
        // null.
        Assert.NotEqual(JsonValueKind.Null, updated.GetProperty("contactedAt").ValueKind);
    }

    /// <summary>
    /// Enables the question bank setting and leaves a ready AI reply keyed by "Topic: " and the
    /// topic; then asks the console to generate that many questions and returns the created
    /// questions.
    /// </summary>
    private async Task<List<JsonElement>> GenerateQuestionsAsync(string topic, int count)
    {
        await ReadAsync(await Platform.PutAsJsonAsync("/platform/app-information", new { Key = "BeceQuestionBankEnabled", Value = "true" }));
        // For i = 2 the question is "What is 2 + 2?" with options "4", "2", "6" and "0", and "4"
        // is correct.
        var questions = Enumerable.Range(1, count).Select(i => new { questionText = $"What is {i} + {i}?", options = new[] { $"{2 * i}", $"{i}", $"{3 * i}", "0" }, correctAnswer = $"{2 * i}", markingGuide = (string?)null });
        await Outside.LeaveAiReplyAsync("Topic: " + topic, JsonSerializer.Serialize(questions));
        return (await ReadAsync(await Platform.PostAsJsonAsync("/platform/practice-questions/generate",
            new { Subject = "Mathematics", Level = "Jhs2", Topic = topic, Type = "MultipleChoice", Count = count }))).EnumerateArray().ToList();
    }

    [Fact]
    public async Task Practice_questions_are_edited_published_retired_and_deleted()
    {
        // Four questions are made, and each index below plays a different part: ids[0] is edited
        // and published, ids[1] and ids[2] are bulk-published, ids[1] is then retired, and ids[3]
        // is deleted.
        var ids = (await GenerateQuestionsAsync("Doubling " + app.Tag, 4)).Select(q => q.GetProperty("id").GetGuid()).ToList();

        var edit = new
        {
            Subject = "Mathematics", Level = "Jhs2", Topic = "Doubling " + app.Tag, Type = "MultipleChoice",
            QuestionText = "Double 5?", Options = new[] { "10", "5", "15", "0" }, CorrectAnswer = "10",
        };
        // A draft may be edited freely; the four options keep it valid for publishing next.
        var edited = await ReadAsync(await Platform.PutAsJsonAsync($"/platform/practice-questions/{ids[0]}", edit));
        Assert.Equal("Double 5?", edited.GetProperty("questionText").GetString());
        Assert.Equal("Published", (await ReadAsync(await Platform.PostAsync($"/platform/practice-questions/{ids[0]}/publish", null))).GetProperty("status").GetString());
        // Once published, an edit must still meet the publish rules.
        Assert.Equal(HttpStatusCode.BadRequest, (await Platform.PutAsJsonAsync($"/platform/practice-questions/{ids[0]}", edit with { Options = new[] { "10", "5", "15" } })).StatusCode);
        // Bulk publish takes ids[1] and ids[2], skipping the question already published.
        await ReadAsync(await Platform.PostAsJsonAsync("/platform/practice-questions/bulk-publish", new { Ids = ids.Skip(1).Take(2) }));
        Assert.Equal("Retired", (await ReadAsync(await Platform.PostAsync($"/platform/practice-questions/{ids[1]}/retire", null))).GetProperty("status").GetString());
        Assert.Equal(HttpStatusCode.NoContent, (await Platform.DeleteAsync($"/platform/practice-questions/{ids[3]}")).StatusCode);

        var statuses = Items(await ReadAsync(await Platform.GetAsync($"/platform/practice-questions?topic=Doubling {app.Tag}")))
            .ToDictionary(q => q.GetProperty("id").GetGuid(), q => q.GetProperty("status").GetString());
        // The topic filter returns the three remaining questions; the deleted one is not listed.
        Assert.Equal(3, statuses.Count);
        Assert.Equal(["Published", "Retired", "Published"], ids.Take(3).Select(id => statuses[id]));
    }

    [Fact]
    public async Task Testimonials_from_schools_are_activated_rejected_and_deleted()
    {
        var ids = new List<Guid>();
        // Each testimonial is submitted by the school admin and its id is then read from the
        // console list by its tagged name.
        foreach (var name in new[] { "Mrs Mensah", "Mr Boateng", "Ms Adjei" })
        {
            await ReadAsync(await app.Admin.PostAsJsonAsync(app.School("testimonials"), new { Name = name + " " + app.Tag, Position = "Head", Message = "The desk saves us hours." }));
            ids.Add(Items(await ReadAsync(await Platform.GetAsync("/platform/testimonials?pageSize=100"))).Single(t => t.GetProperty("name").GetString() == name + " " + app.Tag).GetProperty("id").GetGuid());
        }

        // The first testimonial is activated, the second rejected and the third deleted.
        Assert.Equal("Active", (await ReadAsync(await Platform.PostAsync($"/platform/testimonials/{ids[0]}/activate", null))).GetProperty("status").GetString());
        Assert.Equal("Rejected", (await ReadAsync(await Platform.PostAsync($"/platform/testimonials/{ids[1]}/reject", null))).GetProperty("status").GetString());
        Assert.Equal(HttpStatusCode.NoContent, (await Platform.DeleteAsync($"/platform/testimonials/{ids[2]}")).StatusCode);

        var left = Items(await ReadAsync(await Platform.GetAsync("/platform/testimonials?pageSize=100"))).Select(t => t.GetProperty("id").GetGuid()).ToList();
        Assert.DoesNotContain(ids[2], left);
        // Where keeps the list's order, so the first two ids must appear in creation order, and
        // both stay listed whether active or rejected.
        Assert.Equal(ids.Take(2), left.Where(ids.Contains));
    }

    [Fact]
    public async Task AI_usage_shows_calls_by_school_and_their_logs()
    {
        // One generated question leaves a logged AI call whose prompt carries the tagged topic.
        await GenerateQuestionsAsync("Usage " + app.Tag, 1);

        var schools = await ReadAsync(await Platform.GetAsync("/platform/ai-usage/schools"));
        // The call came from the console, not a school, so its usage row has a null schoolId.
        Assert.Contains(schools.EnumerateArray(), s => s.GetProperty("schoolId").ValueKind == JsonValueKind.Null && s.GetProperty("totalCalls").GetInt32() >= 1);
        var logs = Items(await ReadAsync(await Platform.GetAsync("/platform/ai-usage/logs?pageSize=100")));
        // The log is picked by the tagged topic in its user prompt, so calls from other tests are
        // skipped.
        var log = logs.First(l => l.GetProperty("userPrompt").GetString()!.Contains("Topic: Usage " + app.Tag));
        Assert.Equal(("practice-questions", true), (log.GetProperty("feature").GetString(), log.GetProperty("succeeded").GetBoolean()));
    }

    [Fact]
    public async Task Manual_invoice_for_a_school_is_raised_with_Paystack()
    {
        // The fixture school gets a 250.50 setup invoice due in a week.
        var invoice = await ReadAsync(await Platform.PostAsJsonAsync("/platform/invoices",
            new { app.SchoolId, AmountMajor = 250.5m, Description = "Setup fee", DueAt = DateTimeOffset.UtcNow.AddDays(7) }));

        // The amount comes back in minor units: 250.5 × 100 = 25050.
        Assert.Equal((25050L, "Paystack"), (invoice.GetProperty("amount").GetInt64(), invoice.GetProperty("provider").GetString()));
        // The payment URL must start with the Paystack payment-request path and its PRQ_ code
        // prefix.
        Assert.StartsWith("http://127.0.0.1:5999/paystack/pay/PRQ_", invoice.GetProperty("paymentUrl").GetString());
        // Raising the invoice also stores a Paystack customer code on the school, read straight
        // from the database.
        var school = await app.DbAsync(db => db.Schools.SingleAsync(s => s.Id == app.SchoolId));
        Assert.StartsWith("CUS_", school.PaystackCustomerCode);
    }

    [Fact]
    public async Task Invoice_lists_and_school_finance()
    {
        // A separate school keeps this test's invoices and wallet apart from the fixture school's.
        var id = await app.AddSchoolAsync("Finance");
        // Due yesterday, the 75.00 invoice is overdue at once.
        await ReadAsync(await Platform.PostAsJsonAsync("/platform/invoices", new { SchoolId = id, AmountMajor = 75m, Description = "Training", DueAt = DateTimeOffset.UtcNow.AddDays(-1) }));
        await app.DbAsync(async db =>
        {
            // The wallet and one credit entry are written directly, 12_500 minor units each, with
            // the balance after matching the credit.
            db.SchoolWallets.Add(new SchoolWallet { SchoolId = id, BalanceMinor = 12_500, LastEntryAt = DateTimeOffset.UtcNow });
            db.SchoolWalletEntries.Add(new SchoolWalletEntry
            {
                SchoolId = id, Direction = WalletEntryDirection.Credit, Reason = WalletEntryReason.FeePayment, AmountMinor = 12_500, BalanceAfterMinor = 12_500,
                IdempotencyKey = "fee-" + app.Tag, Description = "School fees from a parent",
            });
            await db.SaveChangesAsync();
        });

        // The overdue filter plus the tagged school name yields this one invoice: 75 × 100 = 7500
        // minor units.
        var overdue = Items(await ReadAsync(await Platform.GetAsync($"/platform/invoices?status=overdue&search=Finance {app.Tag}"))).Single();
        Assert.Equal((7500L, id), (overdue.GetProperty("amount").GetInt64(), overdue.GetProperty("schoolId").GetGuid()));
        // The overdue invoice also counts under the unpaid filter.
        Assert.Equal(1, (await ReadAsync(await Platform.GetAsync($"/platform/schools/{id}/invoices?status=unpaid"))).GetProperty("total").GetInt32());
        // The balance is shown in major units: 12_500 ÷ 100 = 125.
        Assert.Equal(125m, (await ReadAsync(await Platform.GetAsync($"/platform/schools/{id}/finance/wallet-balance"))).GetProperty("balanceMajor").GetDecimal());
        // The one credit entry shows as incoming, and with no debits the outgoing list is empty.
        Assert.Single(Items(await ReadAsync(await Platform.GetAsync($"/platform/schools/{id}/finance/incoming"))));
        Assert.Empty(Items(await ReadAsync(await Platform.GetAsync($"/platform/schools/{id}/finance/outgoing"))));
    }

    [Fact]
    public async Task Payout_accounts_are_read_from_Paystack_with_their_school()
    {
        using var paystack = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:5999/") };
        // The subaccount is created on Paystack first, so the console has a real code to look up.
        var subaccount = await paystack.PostAsJsonAsync("subaccount", new { business_name = "Hillside " + app.Tag, settlement_bank = "300301", account_number = "0011223344", percentage_charge = 2.5 });
        var code = (await subaccount.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("data").GetProperty("subaccount_code").GetString()!;
        // The subaccount row links the Paystack code to the fixture school.
        await app.DbAsync(db =>
        {
            db.SchoolPaystackSubaccounts.Add(new SchoolPaystackSubaccount
            {
                SchoolId = app.SchoolId, SubaccountCode = code, AccountType = "bank", BankCode = "300301", BankName = "Local Bank One",
                AccountNumber = "0011223344", AccountName = "Hillside School", AddedBy = "test",
            });
            return db.SaveChangesAsync();
        });

        // The payout list is matched by the subaccount code within up to 100 rows.
        var listed = Items(await ReadAsync(await Platform.GetAsync("/platform/payout-accounts?pageSize=100"))).Single(a => a.GetProperty("subaccountCode").GetString() == code);
        Assert.Equal(app.SchoolId, listed.GetProperty("schoolId").GetGuid());
        var one = await ReadAsync(await Platform.GetAsync($"/platform/payout-accounts/{code}"));
        // businessName comes from Paystack, and schoolName is the fixture school's tagged name,
        // not the untagged AccountName stored on the row.
        Assert.Equal(("Hillside " + app.Tag, "Hillside School " + app.Tag), (one.GetProperty("businessName").GetString(), one.GetProperty("schoolName").GetString()));
    }

    [Fact]
    public async Task School_withdrawal_is_listed_and_executed_by_the_owner_through_Paystack()
    {
        var id = app.SchoolId;
        await app.DbAsync(db =>
        {
            // 50_000 minor units (500.00) covers the 200.00 withdrawal and its fee.
            db.SchoolWallets.Add(new SchoolWallet { SchoolId = id, BalanceMinor = 50_000, LastEntryAt = DateTimeOffset.UtcNow });
            return db.SaveChangesAsync();
        });
        // The school admin requests the withdrawal, and it then waits in the console's transfer
        // list.
        await ReadAsync(await app.Admin.PostAsJsonAsync(app.School("transfers/withdraw"), new
        {
            AmountMajor = 200m, RecipientType = "mobile_money", RecipientAccountNumber = "0244000111", RecipientBankOrMomoCode = "MTN", RecipientName = "Hillside Bursar", Description = "Term float",
        }));

        var pending = Items(await ReadAsync(await Platform.GetAsync("/platform/transfers?pageSize=100"))).Single(r => r.GetProperty("schoolId").GetGuid() == id);
        // The request total is the amount plus the fee: 200 + 1 = 201, which the single line
        // splits below.
        Assert.Equal(201m, pending.GetProperty("totalAmountMajor").GetDecimal());
        var route = $"/platform/transfers/{pending.GetProperty("id")}";
        var line = (await ReadAsync(await Platform.GetAsync(route))).GetProperty("lines").EnumerateArray().Single();
        Assert.Equal((200m, 1m), (line.GetProperty("amountMajor").GetDecimal(), line.GetProperty("feeMajor").GetDecimal()));

        // Execution needs the owner's re-authentication with a note, and it answers while the
        // transfer is still Executing.
        var executed = await ReadAsync(await Platform.PostAsJsonAsync(route + "/execute", app.OwnerReauth("Bursar confirmed on a call back.")));
        Assert.Equal("Executing", executed.GetProperty("status").GetString());
        // The line read from the database must hold both the Paystack recipient code and transfer
        // code.
        var sent = await app.DbAsync(db => db.SchoolTransferRequestLines.SingleAsync(l => l.Id == line.GetProperty("id").GetGuid()));
        Assert.StartsWith("RCP_", sent.PaystackRecipientCode);
        Assert.StartsWith("TRF_", sent.PaystackTransferCode);
    }

    [Fact]
    public async Task Hubtel_account_is_rejected_resubmitted_verified_and_reset()
    {
        var id = app.SchoolId;
        // The school's email is where the rejection and approval mails are sent.
        var schoolEmail = (await app.DbAsync(db => db.Schools.SingleAsync(s => s.Id == id))).Email!;
        // Posts the three PDF documents plus the team's email and phone as one multipart form, as
        // the school admin; it is called twice.
        async Task SubmitAsync()
        {
            using var form = new MultipartFormDataContent();
            foreach (var name in new[] { "SchoolCertificate", "GraCertificate", "Logo" })
            {
                var file = new ByteArrayContent("%PDF-1.4 certificate"u8.ToArray());
                file.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
                // The form field name and a .pdf file name are set for each file, and the field
                // names are what the console later serves documents by.
                form.Add(file, name, name + ".pdf");
            }
            form.Add(new StringContent($"team-{app.Tag}@school.test"), "HubtelTeamEmail");
            form.Add(new StringContent(Outside.NewPhone()), "HubtelTeamPhone");
            await ReadAsync(await app.Admin.PostAsync(app.School("hubtel-account"), form));
        }

        await SubmitAsync();
        // The pending application is found by the fixture school's id.
        var account = Items(await ReadAsync(await Platform.GetAsync("/platform/hubtel-accounts?status=Pending&pageSize=100"))).Single(a => a.GetProperty("schoolId").GetGuid() == id);
        var route = $"/platform/hubtel-accounts/{account.GetProperty("id")}";
        // The rejection reason must reach the school by mail.
        Assert.Equal("Rejected", (await ReadAsync(await Platform.PostAsJsonAsync(route + "/reject", new { Reason = "The GRA certificate is unreadable." }))).GetProperty("status").GetString());
        Assert.Contains("unreadable", Outside.Text(await Outside.MailAsync(schoolEmail, "Consolidated Payment application rejected")));

        // Resubmitting reuses the same route, so the application keeps its id.
        await SubmitAsync();
        // Verifying stores the Hubtel credentials and accounts, and the reply shows the merchant
        // account.
        var verified = await ReadAsync(await Platform.PostAsJsonAsync(route + "/verify", new { ApiKey = "key", ApiSecret = "secret", MerchantAccount = "2020202", DisbursementAccountNumber = "3030303" }));
        Assert.Equal(("Verified", "2020202"), (verified.GetProperty("status").GetString(), verified.GetProperty("merchantAccount").GetString()));
        await Outside.MailAsync(schoolEmail, "Consolidated Payment approved");

        // The uploaded logo can be downloaded from the console.
        Assert.Equal(HttpStatusCode.OK, (await Platform.GetAsync(route + "/documents/logo")).StatusCode);

        // Resetting verification returns the application to Rejected.
        var reset = await ReadAsync(await Platform.PostAsJsonAsync(route + "/reset-verification", new { Reason = "Wrong merchant account." }));
        Assert.Equal("Rejected", reset.GetProperty("status").GetString());
    }

    [Fact]
    public async Task Assess_plans_seat_packs_and_AI_packs()
    {
        // Creating a plan answers 201 Created, which is checked before the body is read.
        var created = await Platform.PostAsJsonAsync("/platform/assess/plans", new { Code = "PRO" + app.Tag, Name = "Pro", Kind = "Paid", AmountMajor = 50m, IncludedSeatsPerMonth = 100, AiEnabled = true, AiMonthlyCredits = 20 });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var plan = await ReadAsync(created);
        // The update raises the monthly price to 65, adds a 650 annual price and raises the seats
        // to 150.
        await ReadAsync(await Platform.PutAsJsonAsync($"/platform/assess/plans/{plan.GetProperty("id")}", new { Code = "PRO" + app.Tag, Name = "Pro Plus", Kind = "Paid", AmountMajor = 65m, AnnualAmountMajor = 650m, IncludedSeatsPerMonth = 150 }));
        var seatsCreated = await Platform.PostAsJsonAsync("/platform/assess/seat-packs", new { Name = "Seats " + app.Tag, Seats = 50, PriceMajor = 40m });
        Assert.Equal(HttpStatusCode.Created, seatsCreated.StatusCode);
        var seats = await ReadAsync(seatsCreated);
        // The price per seat is derived: 40 ÷ 50 = 0.8.
        Assert.Equal(0.8m, seats.GetProperty("pricePerSeatMajor").GetDecimal());
        // Only the seat count changes, so the per-seat price read later falls to 40 ÷ 80 = 0.5.
        await ReadAsync(await Platform.PutAsJsonAsync($"/platform/assess/seat-packs/{seats.GetProperty("id")}", new { Name = "Seats " + app.Tag, Seats = 80, PriceMajor = 40m }));
        var ai = await ReadAsync(await Platform.PostAsJsonAsync("/platform/assess/ai-packs", new { Name = "AI " + app.Tag, Credits = 100, PriceMajor = 15m }));
        // The price per credit is derived: 15 ÷ 100 = 0.15.
        Assert.Equal(0.15m, ai.GetProperty("pricePerCreditMajor").GetDecimal());
        // Doubling the credits and setting the pack inactive is read back from the AI pack list
        // below.
        await ReadAsync(await Platform.PutAsJsonAsync($"/platform/assess/ai-packs/{ai.GetProperty("id")}", new { Name = "AI " + app.Tag, Credits = 200, PriceMajor = 15m, IsActive = false }));

        var readPlan = await ReadAsync(await Platform.GetAsync($"/platform/assess/plans/{plan.GetProperty("id")}"));
        Assert.Equal(("Pro Plus", 65m, 150), (readPlan.GetProperty("name").GetString(), readPlan.GetProperty("amountMajor").GetDecimal(), readPlan.GetProperty("includedSeatsPerMonth").GetInt32()));
        var pack = (await ReadAsync(await Platform.GetAsync("/platform/assess/seat-packs"))).EnumerateArray().Single(p => p.GetProperty("id").GetGuid() == seats.GetProperty("id").GetGuid());
        Assert.Equal(0.5m, pack.GetProperty("pricePerSeatMajor").GetDecimal());
        var aiPack = (await ReadAsync(await Platform.GetAsync("/platform/assess/ai-packs"))).EnumerateArray().Single(p => p.GetProperty("id").GetGuid() == ai.GetProperty("id").GetGuid());
        Assert.Equal((200, false), (aiPack.GetProperty("credits").GetInt32(), aiPack.GetProperty("isActive").GetBoolean()));

        // The public pricing follows the edits: 650 a year against 12 x 65 saves 16.67%, shown as 17.
        var pricing = await ReadAsync(await app.NewClient().GetAsync("/public/assess-pricing/signup"));
        var pro = pricing.GetProperty("plans").EnumerateArray().Single(p => p.GetProperty("code").GetString() == plan.GetProperty("code").GetString());
        Assert.Equal((65m, 17), (pro.GetProperty("amountMajor").GetDecimal(), pro.GetProperty("annualSavingPercent").GetInt32()));
        // The public seat packs show the updated 80 seats.
        Assert.Equal(80, pricing.GetProperty("seatPacks").EnumerateArray().Single(p => p.GetProperty("name").GetString() == "Seats " + app.Tag).GetProperty("seats").GetInt32());
    }

    /// <summary>
    /// Creates a paid Assess plan with the tagged code and returns the code the reply holds.
    /// </summary>
    private async Task<string> AssessPlanAsync(string code) =>
        (await ReadAsync(await Platform.PostAsJsonAsync("/platform/assess/plans", new { Code = code + app.Tag, Name = "Org plan " + code, Kind = "Paid", AmountMajor = 50m, IncludedSeatsPerMonth = 100, AiEnabled = true, AiMonthlyCredits = 20 })))
            .GetProperty("code").GetString()!;

    private object Organisation(string name, string mode, string planCode) => new
    {
        OrganisationName = $"{name} {app.Tag}", Slug = $"{name.ToLowerInvariant()}-{app.Tag}", ContactName = "Ama Contact", Email = $"{name.ToLowerInvariant()}-{app.Tag}@assess.test",
        Phone = Outside.NewPhone(), Mode = mode, PlanCode = planCode, Cycle = "Monthly",
    };

    [Fact]
    public async Task Assess_organisation_is_onboarded_on_trial_then_edited_and_suspended()
    {
        var planCode = await AssessPlanAsync("ORG");
        var org = await ReadAsync(await Platform.PostAsJsonAsync("/platform/assess/organizations", Organisation("Trialorg", "Trial", planCode)));
        // Trial onboarding approves the organisation at once, with a Trial subscription.
        Assert.Equal(("Approved", "Trial"), (org.GetProperty("status").GetString(), org.GetProperty("subscriptionStatus").GetString()));
        await Outside.MailAsync($"trialorg-{app.Tag}@assess.test", "is approved on Renvovex Assess");
        var route = $"/platform/assess/organizations/{org.GetProperty("id")}";

        // Feature overrides are set first: a logo and at most 7 papers.
        await ReadAsync(await Platform.PutAsJsonAsync(route + "/features", new { Logo = true, MaxPapers = 7 }));
        await ReadAsync(await Platform.PutAsJsonAsync(route + "/ai", new { Enabled = true, MonthlyCredits = 30, GrantCredits = 5 }));
        await ReadAsync(await Platform.PutAsJsonAsync(route, new { Name = "Trial Org Ltd " + app.Tag, ContactName = "Ama Contact", Email = $"trialorg-{app.Tag}@assess.test", Phone = Outside.NewPhone() }));
        // The plan call moves the subscription from Trial to Active.
        await ReadAsync(await Platform.PutAsJsonAsync(route + "/plan", new { SubscriptionStatus = "Active", PlanCode = planCode, Cycle = "Monthly" }));
        // Suspending and then reactivating must leave the organisation Approved again, as the
        // final read checks.
        Assert.Equal(HttpStatusCode.NoContent, (await Platform.PostAsJsonAsync(route + "/suspend", new { Note = "Unpaid" })).StatusCode);
        Assert.Equal("Suspended", (await ReadAsync(await Platform.GetAsync(route))).GetProperty("status").GetString());
        Assert.Equal(HttpStatusCode.NoContent, (await Platform.PostAsJsonAsync(route + "/reactivate", new { Note = "Paid" })).StatusCode);

        var read = await ReadAsync(await Platform.GetAsync(route));
        Assert.Equal(("Approved", "Trial Org Ltd " + app.Tag, planCode, "Active"), (read.GetProperty("status").GetString(), read.GetProperty("name").GetString(), read.GetProperty("planCode").GetString(), read.GetProperty("subscriptionStatus").GetString()));
        // The overrides and the monthly AI credits set above are read back together.
        Assert.Equal((true, 7, 30), (read.GetProperty("overrides").GetProperty("logo").GetBoolean(), read.GetProperty("overrides").GetProperty("maxPapers").GetInt32(), read.GetProperty("aiMonthlyCredits").GetInt32()));
    }

    [Fact]
    public async Task Assess_organisation_onboarded_in_invoice_mode_waits_for_payment()
    {
        var planCode = await AssessPlanAsync("INV");

        // Invoice mode withholds approval until payment.
        var org = await ReadAsync(await Platform.PostAsJsonAsync("/platform/assess/organizations", Organisation("Invoiceorg", "Invoice", planCode)));

        Assert.Equal("AwaitingPayment", org.GetProperty("status").GetString());
        await Outside.MailAsync($"invoiceorg-{app.Tag}@assess.test", "Renvovex Assess invoice for");
        // The organisation's invoice is found by its tagged name.
        var invoice = Items(await ReadAsync(await Platform.GetAsync($"/platform/invoices?search=Invoiceorg {app.Tag}"))).Single();
        // The invoice is the plan price in minor units, 50 × 100 = 5000, and is linked to the
        // organisation.
        Assert.Equal((5000L, org.GetProperty("id").GetGuid()), (invoice.GetProperty("amount").GetInt64(), invoice.GetProperty("assessOrganizationId").GetGuid()));
    }
}

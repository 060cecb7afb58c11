/*
 * Exercises the platform console's school endpoints end to end through the signed-in `Platform`
 * client of one shared `PlatformApp` fixture. Because every test in the class uses the same
 * fixture, names, slugs, emails and plan codes carry `app.Tag`, and list queries filter or search
 * on it. `NewSchool` builds the onboarding body, `PlanAsync` creates a plan and returns its id,
 * and `SchoolAsync` reads a school's detail. Results are checked four ways: the HTTP reply, rows
 * read through `app.DbAsync`, mail found through `Outside`, and console notifications or Hangfire
 * job storage.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RennoRex.Jobs;
using static RennoRex.Tests.SchoolApp;

namespace RennoRex.Tests.Platform;

/// <summary>
/// Schools from the console: plans, onboarding, the school list and detail, plan, domains and
/// subscription, the owner-only actions (ban, admin contact, purge, impersonation) and the bulk-import
/// test files (the hard delete of a purged school is in BackgroundJobTests, with its job; school groups
/// are in PublicPagesTests, with their owner's dashboard).
/// </summary>
public class ConsoleSchoolTests(PlatformApp app) : IClassFixture<PlatformApp>
{
    /// <summary>
    /// One authenticated console client from the fixture; xUnit's `IClassFixture` gives every test
    /// in this class the same instance.
    /// </summary>
    private HttpClient Platform => app.Platform;

    private object NewSchool(string name, object status, string domain = "", bool? customDomains = null, bool schoolEmail = true, Guid? planId = null) => new
    {
        Name = $"{name} {app.Tag}", Slug = $"{name.ToLowerInvariant().Replace(' ', '-')}-{app.Tag}", Email = schoolEmail ? $"{name.Replace(' ', '.')}-{app.Tag}@school.test".ToLowerInvariant() : null,
        Phone = Outside.NewPhone(), Address = "5 Market Street, Tamale", Motto = "Together", AdminEmail = $"head.{name.Replace(' ', '.')}-{app.Tag}@school.test".ToLowerInvariant(),
        AdminPhone = Outside.NewPhone(), PlanId = planId ?? app.PlanId, SubscriptionStatus = status, Domain = domain, CustomDomainEnabledOverride = customDomains,
    };

    /// <summary>
    /// Reads `/platform/schools/{id}`; `ReadAsync` comes from the statically imported `SchoolApp`.
    /// </summary>
    private async Task<JsonElement> SchoolAsync(Guid id) => await ReadAsync(await Platform.GetAsync($"/platform/schools/{id}"));

    /// <summary>
    /// Creates a plan whose code is `code` plus `app.Tag` and returns its id. Later assertions
    /// expect exactly that form, such as "BASIC" + Tag. Limits are fixed at 50 students, 5 staff
    /// and 1 record year.
    /// </summary>
    private async Task<Guid> PlanAsync(string code, decimal amount, bool customDomains = false) =>
        (await ReadAsync(await Platform.PostAsJsonAsync("/platform/plans", new
        {
            Code = code + app.Tag, Name = code + " plan", AmountMajor = amount, StudentCount = 50, StaffCount = 5, RecordYears = 1,
            ParentPortalEnabled = true, CustomDomainEnabled = customDomains, SmsCredit = 10, FeeBillingEnabled = false,
        }))).GetProperty("id").GetGuid();

    [Fact]
    public async Task Plans_are_created_read_updated_and_deleted()
    {
        // Plan priced at 45.00, so the search below can identify it by amount.
        var id = await PlanAsync("CRUD", 45m);

        // Searching by the tagged code must find this one plan only.
        var listed = await ReadAsync(await Platform.GetAsync("/platform/plans?search=CRUD" + app.Tag));
        Assert.Equal(45m, Assert.Single(listed.GetProperty("items").EnumerateArray()).GetProperty("amountMajor").GetDecimal());
        // PUT sends the whole plan again with the price raised to 60 and students to 80; the other
        // fields repeat the create body.
        var updated = await ReadAsync(await Platform.PutAsJsonAsync($"/platform/plans/{id}", new
        {
            Code = "CRUD" + app.Tag, Name = "CRUD plan", AmountMajor = 60m, StudentCount = 80, StaffCount = 5, RecordYears = 1, ParentPortalEnabled = true, SmsCredit = 10,
        }));
        // The reply already carries the new values.
        Assert.Equal((60m, 80), (updated.GetProperty("amountMajor").GetDecimal(), updated.GetProperty("studentCount").GetInt32()));
        // Re-reading by id shows the update was stored, not only echoed.
        Assert.Equal(80, (await ReadAsync(await Platform.GetAsync($"/platform/plans/{id}"))).GetProperty("studentCount").GetInt32());

        // Delete replies 204, and a later read by the same id gives 404.
        Assert.Equal(HttpStatusCode.NoContent, (await Platform.DeleteAsync($"/platform/plans/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Platform.GetAsync($"/platform/plans/{id}")).StatusCode);
    }

    [Fact]
    public async Task School_with_a_custom_domain_is_refused_when_the_plan_has_custom_domains_off()
    {
        // The body sends a domain while the plan is the fixture's default, which the test expects
        // to have custom domains off.
        var refused = await Platform.PostAsJsonAsync("/platform/schools", NewSchool("Domain Refused", "Trial", domain: "portal.refused.test"));

        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Contains("Custom domains are not enabled", await refused.Content.ReadAsStringAsync());
        // No school row was written under the refused name.
        Assert.False(await app.DbAsync(db => db.Schools.AnyAsync(s => s.Name == "Domain Refused " + app.Tag)));
    }

    [Fact]
    public async Task School_without_a_custom_domain_is_created_when_the_plan_has_custom_domains_off()
    {
        // As the console form sends it when the optional fields are left empty.
        var created = await ReadAsync(await Platform.PostAsJsonAsync("/platform/schools", new
        {
            Name = "No Domain " + app.Tag, Slug = "no-domain-" + app.Tag, Address = "7 Lake Road, Ho",
            AdminEmail = $"head.nodomain-{app.Tag}@school.test", AdminPhone = Outside.NewPhone(), app.PlanId, SubscriptionStatus = "Trial",
        }));

        var reply = created.GetProperty("school");
        // The fixture's default plan is "Everything", with 1000 students, 100 staff and 5 record
        // years. The school takes those limits with no overrides.
        Assert.Equal(("No Domain " + app.Tag, "Everything", 1000, 100, 5), (reply.GetProperty("name").GetString(), reply.GetProperty("plan").GetString(),
            reply.GetProperty("maxActiveStudents").GetInt32(), reply.GetProperty("maxStaff").GetInt32(), reply.GetProperty("recordRetentionYears").GetInt32()));
        Assert.True(reply.GetProperty("parentPortalEnabled").GetBoolean() && reply.GetProperty("assessEnabled").GetBoolean() && !reply.GetProperty("customDomainEnabled").GetBoolean());
        var school = await SchoolAsync(reply.GetProperty("id").GetGuid());
        // An omitted domain is stored as null rather than an empty string.
        Assert.Null(school.GetProperty("domain").GetString());
        // A Trial school is made at once, and its admin gets the "is Live" mail.
        await Outside.MailAsync($"head.nodomain-{app.Tag}@school.test", "is Live");
    }

    [Fact]
    public async Task Active_school_waits_on_its_first_invoice_then_is_marked_paid_or_deleted()
    {
        // Onboarding request ids for the two Active requests, in the order "Paid Later", "Never
        // Paid".
        var pending = new List<Guid>();
        foreach (var name in new[] { "Paid Later", "Never Paid" })
        {
            // Paid Later gives no school email: its invoice is billed to the admin.
            var request = NewSchool(name, "Active", schoolEmail: name == "Never Paid");
            // An Active request replies with an onboarding request id, not a school; the school
            // waits on its first invoice.
            var started = await ReadAsync(await Platform.PostAsJsonAsync("/platform/schools", request));
            pending.Add(started.GetProperty("onboardingRequestId").GetGuid());
            // The admin receives the invoice in both cases, billed at the default plan's 100.00.
            var mail = Outside.Text(await Outside.MailAsync($"head.{name.Replace(' ', '.')}-{app.Tag}@school.test".ToLowerInvariant(), "Subscription invoice for"));
            Assert.Contains("100.00", mail);
        }
        // `pageSize=100` keeps both new requests on one page even when other tests add pending
        // ones.
        var list = await ReadAsync(await Platform.GetAsync("/platform/schools/pending?pageSize=100"));
        // Exactly the two requests made above are among the pending ones.
        Assert.Equal(2, list.GetProperty("items").EnumerateArray().Count(p => pending.Contains(p.GetProperty("id").GetGuid())));

        // Marking pending[0] ("Paid Later") paid replies with the school it creates, on the
        // default plan.
        var school = await ReadAsync(await Platform.PostAsync($"/platform/schools/pending/{pending[0]}/mark-paid", null));
        Assert.Equal(("Paid Later " + app.Tag, "Everything", 1000), (school.GetProperty("name").GetString(), school.GetProperty("plan").GetString(), school.GetProperty("maxActiveStudents").GetInt32()));
        Assert.Equal("Active", (await SchoolAsync(school.GetProperty("id").GetGuid())).GetProperty("subscriptionStatus").GetString());
        // pending[1] ("Never Paid") is deleted without a school being made.
        Assert.Equal(HttpStatusCode.NoContent, (await Platform.DeleteAsync($"/platform/schools/pending/{pending[1]}")).StatusCode);

        var left = await ReadAsync(await Platform.GetAsync("/platform/schools/pending?pageSize=100"));
        // Neither request stays pending: one became a school and the other was removed.
        Assert.DoesNotContain(left.GetProperty("items").EnumerateArray(), p => pending.Contains(p.GetProperty("id").GetGuid()));

        // A third pays online while its plan is withdrawn, so its school cannot be made then (Paystack reports the payment
        // request paid, then the charge); Paystack's charge.success, sent again once the plan is back, makes it.
        var plan = await PlanAsync("ONLINE", 100m);
        // A third Active request, this time on its own 100.00 plan so that plan can be withdrawn
        // and restored.
        var online = (await ReadAsync(await Platform.PostAsJsonAsync("/platform/schools", NewSchool("Paid Online", "Active", planId: plan)))).GetProperty("onboardingRequestId").GetGuid();
        // The single invoice for this request supplies the amount, request code and payment URL
        // the webhooks below need.
        var invoice = await app.DbAsync(db => db.Invoices.SingleAsync(i => i.OnboardingRequestId == online));
        // Toggles the plan's `IsActive`; the PUT restates the other fields because it sends the
        // full plan.
        async Task PlanActiveAsync(bool active) => await ReadAsync(await Platform.PutAsJsonAsync($"/platform/plans/{plan}", new
        {
            Code = "ONLINE" + app.Tag, Name = "ONLINE plan", AmountMajor = 100m, StudentCount = 50, StaffCount = 5, RecordYears = 1, ParentPortalEnabled = true, SmsCredit = 10, IsActive = active,
        }));
        // Hangfire's monitoring API, used to see which webhook jobs have succeeded.
        var jobs = app.Services.GetRequiredService<JobStorage>().GetMonitoringApi();
        // Posts a webhook payload, then polls until exactly `handled` succeeded
        // `PaystackWebhookJob` runs have the same serialized payload as their first argument. Only
        // the first 1000 succeeded jobs are scanned.
        async Task PaystackAsync(object payload, int handled)
        {
            (await Outside.PaystackWebhookAsync(app.NewClient(), payload)).EnsureSuccessStatusCode();
            var body = JsonSerializer.Serialize(payload);
            await EventuallyAsync(() => Task.FromResult(jobs.SucceededJobs(0, 1000).Count(j => j.Value.Job?.Type == typeof(PaystackWebhookJob) && j.Value.Job.Args[0] as string == body) == handled), "Paystack event handled");
        }
        // One object is reused for both sends, so its serialization is identical and the second
        // send raises that payload's count from 1 to 2. The reference is "ob-" + Tag, and the
        // referrer is the invoice's payment URL.
        var charge = new { @event = "charge.success", data = new { reference = "ob-" + app.Tag, status = "success", amount = invoice.Amount, currency = "GHS", metadata = new { referrer = invoice.PaymentUrl } } };
        await PlanActiveAsync(false);
        // With the plan withdrawn, the payment request and the charge are each handled once
        // without failing.
        await PaystackAsync(new { @event = "paymentrequest.success", data = new { request_code = invoice.RequestCode } }, 1);
        await PaystackAsync(charge, 1);
        await PlanActiveAsync(true);
        // After the plan is restored, resending the same charge makes the count 2, and this run
        // creates the school.
        await PaystackAsync(charge, 2);
        Assert.True(await app.DbAsync(db => db.Schools.AnyAsync(s => s.Name == "Paid Online " + app.Tag)));
    }

    [Fact]
    public async Task Onboarding_verification_refuses_a_code_that_was_not_issued()
    {
        var started = await ReadAsync(await Platform.PostAsJsonAsync("/platform/schools", NewSchool("Verify Code", "Active")));
        var id = started.GetProperty("onboardingRequestId").GetGuid();

        // A code that was never issued for this request.
        var verify = await Platform.PostAsJsonAsync("/platform/schools/verify", new { OnboardingRequestId = id, Code = "123456" });

        Assert.Equal(HttpStatusCode.BadRequest, verify.StatusCode);
        Assert.Contains("Invalid or expired onboarding", await verify.Content.ReadAsStringAsync());
        // A refused code leaves the onboarding request in place.
        Assert.True(await app.DbAsync(db => db.SchoolOnboardingRequests.AnyAsync(r => r.Id == id)));
    }

    [Fact]
    public async Task Schools_are_listed_searched_filtered_and_shown_with_stats()
    {
        // A plan with no schools, used to check that filtering on it returns nothing.
        var otherPlan = await PlanAsync("LIST", 10m);
        var (riverside, _, admin) = await app.AddSchoolWithAdminAsync("Riverside");

        // Searching the Name field for the fixture school's tagged name returns only the fixture
        // school.
        var byName = await ReadAsync(await Platform.GetAsync($"/platform/schools?searchField=Name&search=Hillside School {app.Tag}"));
        Assert.Equal(app.SchoolId, Assert.Single(byName.GetProperty("items").EnumerateArray()).GetProperty("id").GetGuid());
        // Filtering on the default plan includes the new Riverside school.
        var byPlan = await ReadAsync(await Platform.GetAsync($"/platform/schools?planId={app.PlanId}&pageSize=100"));
        Assert.Contains(byPlan.GetProperty("items").EnumerateArray(), s => s.GetProperty("name").GetString() == "Riverside " + app.Tag);
        // `totalCount` is 0 for a plan no school is on.
        Assert.Equal(0, (await ReadAsync(await Platform.GetAsync($"/platform/schools?planId={otherPlan}"))).GetProperty("totalCount").GetInt32());

        var detail = await SchoolAsync(app.SchoolId);
        // The fixture school's detail shows plan code "ALL" and the fixture admin's email.
        Assert.Equal(("ALL", app.AdminEmail), (detail.GetProperty("planCode").GetString(), detail.GetProperty("adminEmail").GetString()));

        // Riverside's stats: a class of two, each billed 400.00 for the term, and 150.00 paid in cash for one.
        await SchoolApp.SetUpSchoolAsync(admin, riverside);
        var classId = await app.AddClassAsync("Basic 2", at: (admin, riverside));
        foreach (var name in new[] { "Abena", "Yaw" })
            await app.AddStudentAsync(classId, name, at: (admin, riverside));
        // Takes the first academic year and term the school's selectors offer.
        var year = Id((await ReadAsync(await admin.GetAsync($"/school/{riverside}/academic-years/select")))[0]);
        var term = Id((await ReadAsync(await admin.GetAsync($"/school/{riverside}/terms/select")))[0]);
        var tuition = Id(await ReadAsync(await admin.PostAsJsonAsync($"/school/{riverside}/fee-categories", new { Name = "Tuition" })));
        // A 400.00 tuition template for the class; the stats below expect one bill per student
        // from it.
        await ReadAsync(await admin.PostAsJsonAsync($"/school/{riverside}/fee-templates", new { FeeCategoryId = tuition, AcademicYearId = year, TermId = term, Amount = 400m, ClassRoomIds = new[] { classId } }));
        var bill = Id((await ReadAsync(await admin.GetAsync($"/school/{riverside}/bills"))).GetProperty("items")[0]);
        // One cash payment of 150.00 against the first bill.
        await ReadAsync(await admin.PostAsJsonAsync($"/school/{riverside}/payments", new { StudentBillId = bill, AmountPaid = 150m, Method = "Cash" }));

        var stats = await ReadAsync(await Platform.GetAsync($"/platform/schools/{riverside}/stats"));
        int Count(string name) => stats.GetProperty(name).GetInt32();
        decimal Major(string name) => stats.GetProperty(name).GetDecimal();
        Assert.Equal("CollectingManually", stats.GetProperty("activationStage").GetString());
        // Two students, both active and both added within seven days, one class, one fee template,
        // and one school user (the admin).
        Assert.Equal((2, 2, 2, 1, 1, 1), (Count("totalStudents"), Count("activeStudents"), Count("studentsAddedLast7Days"), Count("classes"), Count("feeTemplates"), Count("schoolUsers")));
        // 2 bills × 400 = 800 billed, 150 collected, and 800 − 150 = 650 outstanding. 150 / 800 is
        // 18.75%, reported as 19, so the rate is rounded rather than truncated.
        Assert.Equal((2, 2, 800m, 150m, 650m, 19), (Count("bills"), Count("studentsWithBills"), Major("billedMajor"), Major("collectedMajor"), Major("outstandingMajor"), Count("collectionRatePercent")));
        // The one payment is cash, so it counts as manual, none as online, and all of it falls in
        // the last 30 days.
        Assert.Equal((1, 150m, 0m, 150m), (Count("payments"), Major("manualMajor"), Major("onlineMajor"), Major("collectedLast30DaysMajor")));
        // The last weekly entry is taken as the current week, holding this test's additions.
        var week = stats.GetProperty("weekly").EnumerateArray().Last();
        Assert.Equal((2, 2, 150m), (week.GetProperty("studentsAdded").GetInt32(), week.GetProperty("billsCreated").GetInt32(), week.GetProperty("collectedMajor").GetDecimal()));
    }

    [Fact]
    public async Task Plan_change_with_overrides_is_replied_and_noticed_with_the_plan_codes()
    {
        var basic = await PlanAsync("BASIC", 20m);
        var id = await app.AddSchoolAsync("Plan Change");

        // Moves the school to BASIC, overriding only the student cap (75) and payroll.
        var changed = await ReadAsync(await Platform.PutAsJsonAsync($"/platform/schools/{id}/plan", new { PlanId = basic, MaxActiveStudentsOverride = 75, PayrollEnabledOverride = true }));

        Assert.Equal("BASIC" + app.Tag, changed.GetProperty("planCode").GetString());
        Assert.Equal((75, true), (changed.GetProperty("maxActiveStudents").GetInt32(), changed.GetProperty("payrollEnabled").GetBoolean()));
        // Staff limits come from the BASIC plan's 5 because no staff override was sent.
        Assert.Equal(5, changed.GetProperty("maxStaff").GetInt32());
        // Picks this school's "school.updated" notice whose title mentions the plan.
        var notice = (await app.NotificationsAsync("school.updated")).First(n => n.GetProperty("relatedEntityId").GetGuid() == id && n.GetProperty("title").GetString()!.Contains("plan"));
        // The message names the old and new plan codes, from "ALL" to the tagged BASIC code.
        Assert.Equal($"Plan changed from ALL to BASIC{app.Tag}.", notice.GetProperty("message").GetString());
    }

    [Fact]
    public async Task Custom_and_parent_domains_are_set_and_removed()
    {
        var id = await app.AddSchoolAsync("Domains");
        // The school starts on the fixture plan, so setting a domain is refused until the plan
        // changes.
        Assert.Equal(HttpStatusCode.BadRequest, (await Platform.PutAsJsonAsync($"/platform/schools/{id}/domain", new { Domain = "portal.nope.test" })).StatusCode);
        // Moves the school to a plan with custom domains on.
        await ReadAsync(await Platform.PutAsJsonAsync($"/platform/schools/{id}/plan", new { PlanId = await PlanAsync("DOMAINS", 30m, customDomains: true) }));

        // Sent with surrounding spaces and a capital letter.
        var set = await ReadAsync(await Platform.PutAsJsonAsync($"/platform/schools/{id}/domain", new { Domain = $" Portal.{app.Tag}.test " }));
        // Stored trimmed and lowercased, and the reply carries the new plan code.
        Assert.Equal(($"portal.{app.Tag}.test", "DOMAINS" + app.Tag), (set.GetProperty("domain").GetString(), set.GetProperty("planCode").GetString()));
        var parent = await ReadAsync(await Platform.PutAsJsonAsync($"/platform/schools/{id}/parent-domain", new { Domain = $"family.{app.Tag}.test" }));
        Assert.Equal($"family.{app.Tag}.test", parent.GetProperty("parentDomain").GetString());
        // An anonymous client resolves the school's brand by the custom domain.
        var brand = await ReadAsync(await app.NewClient().GetAsync($"/public/by-domain/portal.{app.Tag}.test/brand"));
        Assert.Equal("Domains " + app.Tag, brand.GetProperty("name").GetString());

        // Removing the domain or parent domain replies with the school, with that field now null.
        Assert.Null((await ReadAsync(await Platform.DeleteAsync($"/platform/schools/{id}/domain"))).GetProperty("domain").GetString());
        Assert.Null((await ReadAsync(await Platform.DeleteAsync($"/platform/schools/{id}/parent-domain"))).GetProperty("parentDomain").GetString());
    }

    [Fact]
    public async Task Subscription_is_set_and_the_school_suspended_and_reactivated()
    {
        var id = await app.AddSchoolAsync("Subscription");
        // Subscription end 40 days ahead.
        var endsAt = DateTimeOffset.UtcNow.AddDays(40);

        var subscription = await ReadAsync(await Platform.PutAsJsonAsync($"/platform/schools/{id}/subscription",
            new { SubscriptionStatus = "Active", SubscriptionEndsAt = endsAt, ManageSubscriptionManually = true, SubscriptionPriceOverrideMajor = 80m }));
        // The price override and manual flag are stored; the plan code stays "ALL".
        Assert.Equal(("Active", 80m, "ALL"), (subscription.GetProperty("subscriptionStatus").GetString(), subscription.GetProperty("subscriptionPriceOverrideMajor").GetDecimal(), subscription.GetProperty("planCode").GetString()));
        Assert.True(subscription.GetProperty("manageSubscriptionManually").GetBoolean());

        // Setting `IsActive` false suspends the school and raises a "suspended" notice titled with
        // the school's name.
        Assert.False((await ReadAsync(await Platform.PutAsJsonAsync($"/platform/schools/{id}/status", new { IsActive = false }))).GetProperty("isActive").GetBoolean());
        Assert.Contains(await app.NotificationsAsync("school.updated"), n => n.GetProperty("title").GetString() == $"Subscription {app.Tag}: suspended");
        Assert.True((await ReadAsync(await Platform.PutAsJsonAsync($"/platform/schools/{id}/status", new { IsActive = true }))).GetProperty("isActive").GetBoolean());
    }

    [Fact]
    public async Task Console_adds_a_school_admin_who_can_sign_in()
    {
        var email = $"second.head-{app.Tag}@school.test";

        // The console creates a second admin for the fixture school with a chosen password.
        await ReadAsync(await Platform.PostAsJsonAsync($"/platform/schools/{app.SchoolId}/admins",
            new { Name = "Second Head", Email = email, PhoneNumber = Outside.NewPhone(), Password = "Sec0nd!Head" }));

        // The new admin signs in with that password, and `/auth/me` names the fixture school.
        var admin = await app.SignInAsync(email, "Sec0nd!Head");
        var me = await ReadAsync(await admin.GetAsync("/auth/me"));
        Assert.Contains(app.SchoolId.ToString(), me.GetRawText());
    }

    [Fact]
    public async Task Caller_identity_is_verified_with_a_code_sent_to_the_school_admin()
    {
        // Asks for a code, which is mailed to the fixture school's admin.
        Assert.Equal(HttpStatusCode.OK, (await Platform.PostAsync($"/platform/schools/{app.SchoolId}/verify-identity/request-code", null)).StatusCode);
        var code = Outside.SixDigitCode(await Outside.MailAsync(app.AdminEmail, "Confirm changing this school's admin contact"));

        // A wrong code is refused first, and the mailed code is then accepted.
        Assert.Equal(HttpStatusCode.BadRequest, (await Platform.PostAsJsonAsync($"/platform/schools/{app.SchoolId}/verify-identity/verify-code", new { Code = "000000", Reason = "Caller on phone" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Platform.PostAsJsonAsync($"/platform/schools/{app.SchoolId}/verify-identity/verify-code", new { Code = code, Reason = "Caller on phone" })).StatusCode);

        // Both the failed and the successful attempt raise "identity-verification.used" notices.
        var titles = (await app.NotificationsAsync("identity-verification.used")).Select(n => n.GetProperty("title").GetString()).ToList();
        Assert.Contains($"Identity verified for Hillside School {app.Tag}", titles);
        Assert.Contains($"Identity verification FAILED for Hillside School {app.Tag}", titles);
    }

    [Fact]
    public async Task Owner_bans_and_unbans_a_school()
    {
        var id = await app.AddSchoolAsync("Banned");

        // The right password with a wrong code is refused.
        var wrongCode = await Platform.PostAsJsonAsync($"/platform/schools/{id}/ban", new { Password = SchoolApp.OwnerPassword, Code = "000000", VerificationNote = "Called the head on the number on file." });
        Assert.Equal(HttpStatusCode.BadRequest, wrongCode.StatusCode);
        // `OwnerReauth` sends the password, the current authenticator code and its default note.
        var banned = await ReadAsync(await Platform.PostAsJsonAsync($"/platform/schools/{id}/ban", app.OwnerReauth()));
        Assert.False(banned.GetProperty("isActive").GetBoolean());
        // The ban notice carries the verification note.
        Assert.Contains(await app.NotificationsAsync("school.banned"), n => n.GetProperty("message").GetString()!.Contains("Called the head"));

        // Unban takes no body and reactivates the school.
        Assert.True((await ReadAsync(await Platform.PostAsync($"/platform/schools/{id}/unban", null))).GetProperty("isActive").GetBoolean());
    }

    [Fact]
    public async Task Owner_force_sets_the_school_admin_contact()
    {
        var id = await app.AddSchoolAsync("Contact");
        // The current admin email, kept so the notice to it can be checked.
        var old = (await SchoolAsync(id)).GetProperty("adminEmail").GetString()!;
        var newEmail = $"new.head-{app.Tag}@school.test";

        // The owner reauthentication fields are sent inline together with the new email.
        Assert.Equal(HttpStatusCode.OK, (await Platform.PutAsJsonAsync($"/platform/schools/{id}/admin-contact",
            new { Password = SchoolApp.OwnerPassword, Code = app.OwnerCode(), NewEmail = newEmail, VerificationNote = "Met the proprietor at the office." })).StatusCode);

        Assert.Equal(newEmail, (await SchoolAsync(id)).GetProperty("adminEmail").GetString());
        // Both the old and the new address are told of the change.
        await Outside.MailAsync(old, "Your school's admin contact was changed");
        await Outside.MailAsync(newEmail, "Your school's admin contact was changed");
    }

    [Fact]
    public async Task Owner_approves_a_purge_and_the_school_is_suspended_until_it_runs()
    {
        var (id, _, admin) = await app.AddSchoolWithAdminAsync("Purged");
        // The Purged school's admin session works before the approval.
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/auth/me")).StatusCode);

        // Approval needs the owner's reauthentication body.
        var approved = await ReadAsync(await Platform.PostAsJsonAsync($"/platform/schools/{id}/approve-purge", app.OwnerReauth()));

        Assert.False((await SchoolAsync(id)).GetProperty("isActive").GetBoolean());
        // After approval the school is inactive, and the same admin client is now refused.
        Assert.Equal(HttpStatusCode.Unauthorized, (await admin.GetAsync("/auth/me")).StatusCode);
        var current = await ReadAsync(await Platform.GetAsync($"/platform/schools/{id}/deletion-requests/current"));
        // The current deletion request is the approved one, still "Pending", with origin
        // "PlatformDirect".
        Assert.Equal((approved.GetProperty("id").GetGuid(), "Pending", "PlatformDirect"), (current.GetProperty("id").GetGuid(), current.GetProperty("status").GetString(), current.GetProperty("origin").GetString()));
        // Its purge approval time is set.
        Assert.NotEqual(JsonValueKind.Null, current.GetProperty("approvedForPurgeAt").ValueKind);
        // The request also appears in the console-wide deletion list.
        var requests = await ReadAsync(await Platform.GetAsync("/platform/schools/deletion-requests?pageSize=100"));
        Assert.Contains(requests.GetProperty("items").EnumerateArray(), r => r.GetProperty("schoolId").GetGuid() == id);
    }

    [Fact]
    public async Task Owner_impersonates_the_school_admin_and_the_session_is_audited()
    {
        // A fresh console client for the owner, answering the second factor with the current code.
        var owner = await app.ConsoleSignInAsync(app.OwnerEmail, SchoolApp.OwnerPassword, app.OwnerCode);

        // Starts impersonating the fixture school's admin on that client.
        var started = await ReadAsync(await owner.PostAsync($"/platform/schools/{app.SchoolId}/impersonate", null));

        Assert.Equal(app.AdminEmail, started.GetProperty("impersonatedUserEmail").GetString());
        // The same client's `/auth/me` now shows the admin's email.
        Assert.Contains(app.AdminEmail, (await ReadAsync(await owner.GetAsync("/auth/me"))).GetRawText());
        var audit = await ReadAsync(await owner.GetAsync("/platform/impersonations"));
        // The impersonation audit lists this school with the owner's email.
        Assert.Contains(audit.GetProperty("items").EnumerateArray(), a => a.GetProperty("schoolId").GetGuid() == app.SchoolId && a.GetProperty("platformAdminEmail").GetString() == app.OwnerEmail);
    }

    [Fact]
    public async Task Bulk_import_test_files_are_made_for_a_school_and_pass_or_fail_its_importers()
    {
        // Adds a "Basic 7" class with the fixture's subjects before the files are made.
        await ReadAsync(await app.Admin.PostAsJsonAsync(app.School("classes"), new { ClassName = "Basic 7", SubjectIds = app.SubjectIds }));

        // The reply maps each file name to an object holding its `downloadUrl`.
        var files = await ReadAsync(await Platform.PostAsync($"/platform/test-data/schools/{app.SchoolId}/bulk-import-test-files", null));

        // Each file as the school's admin uploads it: the imported count, the failed count and the sheet rows reported.
        async Task<(int, int, string)> ImportAsync(string file, string importer)
        {
            var form = new MultipartFormDataContent { { new ByteArrayContent(await app.DownloadAsync(files.GetProperty(file).GetProperty("downloadUrl").GetString()!)), "file", file + ".xlsx" } };
            var result = await ReadAsync(await app.Admin.PostAsync(app.School(importer + "/bulk-import"), form));
            // Failed row numbers are joined with commas, for example "2,3", or "" when none
            // failed.
            return (result.GetProperty("successCount").GetInt32(), result.GetProperty("failureCount").GetInt32(),
                string.Join(",", result.GetProperty("rowErrors").EnumerateArray().Select(e => e.GetProperty("rowNumber").GetInt32())));
        }
        // All 90 rows of the passing student file are imported.
        Assert.Equal((90, 0, ""), await ImportAsync("studentsPassing", "students"));
        // Rows 5 (Gender "Unknown") and 11 (a guardian) break none of the importer's rules; the eight others each break one.
        Assert.Equal((0, 8, "2,3,4,6,7,8,9,10"), await ImportAsync("studentsFailing", "students"));
        // All 9 rows of the passing staff file are imported.
        Assert.Equal((9, 0, ""), await ImportAsync("staffPassing", "staff"));
        // The failing staff file's last row is sound; the seven above it each break one rule.
        Assert.Equal((0, 7, "2,3,4,5,6,7,8"), await ImportAsync("staffFailing", "staff"));
    }
}

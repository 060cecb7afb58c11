using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Channels;
using Hangfire;
using Hangfire.Storage;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing.Handlers;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using static RennoRex.Tests.SchoolApp;

namespace RennoRex.Tests.Platform;

/// <summary>
/// The Hangfire jobs, each run as the console runs it (POST /platform/jobs/run as the owner), as the
/// dashboard's trigger does for those the console does not list, or as its own trigger (a request or a
/// provider's webhook) does, on data the test prepares; each checks what the job did.
/// </summary>
public class BackgroundJobTests(PlatformApp app) : IClassFixture<PlatformApp>
{
    /// <summary>
    /// The fixture's console client, which the tests use as the platform owner; the members below
    /// send their calls through it.
    /// </summary>
    private HttpClient Platform => app.Platform;

    /// <summary>
    /// Returns the school as the console reports it; tests read subscriptionStatus and isPurged
    /// from this JSON.
    /// </summary>
    private async Task<JsonElement> SchoolAsync(Guid id) => await ReadAsync(await Platform.GetAsync($"/platform/schools/{id}"));

    /// <summary>
    /// Sets status and end date relative to now; a negative endsInDays puts the end in the past,
    /// for example -3 means it ended three days ago.
    /// </summary>
    private async Task SubscriptionAsync(Guid id, string status, double endsInDays) =>
        await ReadAsync(await Platform.PutAsJsonAsync($"/platform/schools/{id}/subscription", new { SubscriptionStatus = status, SubscriptionEndsAt = DateTimeOffset.UtcNow.AddDays(endsInDays) }));

    /// <summary>
    /// Builds the school address from the slug of a school added by name; mail for that school is
    /// read from this address.
    /// </summary>
    private static string Email(string name, PlatformApp app) => $"{app.SlugOf(name)}@school.test";

    /// <summary>Changes some of the school's notification settings, keeping the rest, as the settings page saves them.</summary>
    private async Task NotificationSettingsAsync(params (string Name, object Value)[] changes)
    {
        // Reads the current settings into a dictionary first so the PUT resends every existing key
        // and only the named ones change; keys must be spelled as the GET returns them, such as
        // "smsLowBalanceAlertThreshold".
        var settings = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>((await ReadAsync(app.Admin.GetAsync(app.School("notification-settings")))).GetRawText())!;
        foreach (var (name, value) in changes)
            settings[name] = JsonSerializer.SerializeToElement(value);
        await ReadAsync(app.Admin.PutAsJsonAsync(app.School("notification-settings"), settings));
    }

    [Fact]
    public async Task Console_lists_jobs_and_runs_them_for_the_owner_only()
    {
        // An activated console admin who is not the owner, used to show that running jobs is
        // refused to anyone else.
        var (email, password) = ($"member-{app.Tag}@console.test", "Memb3r!Pass");
        var created = await ReadAsync(await Platform.PostAsJsonAsync("/platform/auth/admins", new { Email = email, Name = "Not Owner", Password = password }));
        await ReadAsync(await Platform.PatchAsync($"/platform/auth/admins/{created.GetProperty("id")}/activate", null));
        var notOwner = await app.ConsoleSignInAsync(email, password);
        // The member's request is refused with 403 before any job starts.
        Assert.Equal(HttpStatusCode.Forbidden, (await notOwner.PostAsJsonAsync("/platform/jobs/run", new { JobIds = new[] { "file-cleanup" } })).StatusCode);

        // The duplicate id and an unknown id are sent together to show how the endpoint sorts its
        // input.
        var run = await ReadAsync(await Platform.PostAsJsonAsync("/platform/jobs/run", new { JobIds = new[] { "file-cleanup", "file-cleanup", "no-such-job" } }));
        // The duplicate "file-cleanup" appears once among the started jobs, so repeated ids are
        // collapsed.
        Assert.Equal(["file-cleanup"], run.GetProperty("started").EnumerateArray().Select(j => j.GetString()));
        Assert.Equal(["no-such-job"], run.GetProperty("unknown").EnumerateArray().Select(j => j.GetString()));

        // The run is asynchronous, so the job list is polled until file-cleanup records a
        // successful last run.
        await SchoolApp.EventuallyAsync(async () => (await ReadAsync(await Platform.GetAsync("/platform/jobs"))).EnumerateArray()
            .Single(j => j.GetProperty("id").GetString() == "file-cleanup").GetProperty("lastRunSucceeded").ValueKind == JsonValueKind.True, "file cleanup recorded");
    }

    [Fact]
    public async Task Every_recurring_job_runs_on_a_fresh_school()
    {
        List<string> ids;
        // Reads every recurring job id straight from Hangfire's storage, so newly registered jobs
        // are covered without editing this test; the using block disposes the storage connection.
        using (var connection = app.Services.GetRequiredService<JobStorage>().GetConnection())
            ids = connection.GetRecurringJobs().Select(j => j.Id).ToList();

        await app.RunJobsAsync([.. ids]);

        var jobs = (await ReadAsync(await Platform.GetAsync("/platform/jobs"))).EnumerateArray().ToList();
        // Every listed job except onboarding-invoice-reminders must report success; a failure
        // message names the job and its lastError.
        Assert.All(jobs.Where(j => j.GetProperty("id").GetString() != "onboarding-invoice-reminders"),
            j => Assert.True(j.GetProperty("lastRunSucceeded").GetBoolean(), j.GetProperty("id").GetString() + ": " + j.GetProperty("lastError")));
    }

    [Fact]
    public async Task Subscription_renewal_invoice_is_raised_and_mailed()
    {
        var id = await app.AddSchoolAsync("Renewal");
        // An active subscription ending in two days is the case the invoice job is expected to
        // pick up.
        await SubscriptionAsync(id, "Active", 2);

        await app.RunJobsAsync("subscription-invoice-job");

        var invoice = (await ReadAsync(await Platform.GetAsync($"/platform/schools/{id}/invoices"))).GetProperty("items").EnumerateArray().Single();
        // Amounts are held in minor units: 10000 is the 100.00 the mail shows below.
        Assert.Equal(10000L, invoice.GetProperty("amount").GetInt64());
        var mail = await Outside.MailAsync(Email("Renewal", app), "Subscription invoice for Renewal");
        // The mail must carry the invoice's own payment link, tying the mail to the invoice row.
        Assert.Contains(invoice.GetProperty("paymentUrl").GetString()!, mail.GetProperty("html").GetString());
        Assert.Contains("100.00", Outside.Text(mail));
    }

    [Fact]
    public async Task Subscription_status_enforcer_moves_schools_through_grace_to_ended()
    {
        var grace = await app.AddSchoolAsync("Enforced Grace");
        var ended = await app.AddSchoolAsync("Enforced Ended");
        var renewed = await app.AddSchoolAsync("Enforced Renewed");
        var trial = await app.AddSchoolAsync("Enforced Trial");
        // Ended three days ago while Active: expected to move into GracePeriod.
        await SubscriptionAsync(grace, "Active", -3);
        // Ended ten days ago: expected to be past grace and marked Ended.
        await SubscriptionAsync(ended, "Active", -10);
        // A grace school whose end date is now five days ahead, as after a renewal, is expected
        // back in Active.
        await SubscriptionAsync(renewed, "GracePeriod", 5);
        // A Trial school is expected to keep its status.
        await SubscriptionAsync(trial, "Trial", 10);

        await app.RunJobsAsync("subscription-status-enforcer");

        // WhenAll returns results in input order, so the array lines up with grace, ended, renewed
        // and trial.
        Assert.Equal(["GracePeriod", "Ended", "Active", "Trial"],
            await Task.WhenAll(new[] { grace, ended, renewed, trial }.Select(async s => (await SchoolAsync(s)).GetProperty("subscriptionStatus").GetString())));
    }

    [Fact]
    public async Task Subscription_invoice_reminders_go_to_active_grace_and_ended_schools()
    {
        var names = new[] { "Remind Active", "Remind Grace", "Remind Ended" };
        var ids = new List<Guid>();
        // All three schools begin active and near renewal so the first run raises one invoice for
        // each.
        foreach (var name in names)
        {
            ids.Add(await app.AddSchoolAsync(name));
            await SubscriptionAsync(ids[^1], "Active", 2);
        }
        await app.RunJobsAsync("subscription-invoice-job");
        // Moves the three invoices two days into the past, so the reminder run sees them as
        // already issued rather than just raised.
        await app.DbAsync(db => db.Invoices.Where(i => ids.Contains(i.SchoolId!.Value)).ExecuteUpdateAsync(i => i.SetProperty(x => x.CreatedAt, DateTimeOffset.UtcNow.AddDays(-2))));
        // Two schools are then moved to grace and ended, so one run of the reminder job covers all
        // three states.
        await SubscriptionAsync(ids[1], "GracePeriod", -4);
        await SubscriptionAsync(ids[2], "Ended", -10);

        await app.RunJobsAsync("subscription-invoice-reminders");

        // Each state gets its own subject: a reminder, an overdue notice or an ended notice.
        await Outside.MailAsync(Email(names[0], app), "Reminder: Subscription invoice for Remind Active");
        await Outside.MailAsync(Email(names[1], app), "Subscription overdue for Remind Grace");
        await Outside.MailAsync(Email(names[2], app), "Subscription ended for Remind Ended");
        var invoices = await app.DbAsync(db => db.Invoices.Where(i => ids.Contains(i.SchoolId!.Value)).ToDictionaryAsync(i => i.SchoolId!.Value));
        // Each state records its notice in a different invoice field: ReminderCount for active,
        // CancelReminderCount for grace and EndedNoticeSentAt for ended.
        Assert.Equal((1, 1), (invoices[ids[0]].ReminderCount, invoices[ids[1]].CancelReminderCount));
        Assert.NotNull(invoices[ids[2]].EndedNoticeSentAt);
    }

    [Fact]
    public async Task Platform_health_check_notices_a_lapsed_subscription()
    {
        var id = await app.AddSchoolAsync("Lapsed");
        await SubscriptionAsync(id, "Active", -1);

        await app.RunJobsAsync("platform-health-check");

        // The lapsed notice is found by its relatedEntityId, the school id, since other tests may
        // have raised the same notice kind.
        var notice = (await app.NotificationsAsync("subscription.lapsed")).Single(n => n.GetProperty("relatedEntityId").GetGuid() == id);
        Assert.Equal($"Lapsed {app.Tag}'s subscription lapsed", notice.GetProperty("title").GetString());
    }

    [Fact]
    public async Task School_deletion_reminder_counts_down_to_the_school_admins()
    {
        var (id, adminEmail, admin) = await app.AddSchoolWithAdminAsync("Leaving");
        // Starting deletion returns 204 and mails a six-digit code to the school address, which
        // the confirm step needs.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.PostAsync($"/school/{id}/deletion-requests/start", null)).StatusCode);
        var code = Outside.SixDigitCode(await Outside.MailAsync(Email("Leaving", app), "Confirm account deletion"));
        Assert.Equal("Pending", (await ReadAsync(await admin.PostAsJsonAsync($"/school/{id}/deletion-requests/confirm", new { Code = code }))).GetProperty("status").GetString());
        // Backdates the request so deletion is 15 days and an hour away; the extra hour keeps the
        // remaining time above 15 whole days while the job runs, matching the subject below.
        await app.DbAsync(db => db.SchoolDeletionRequests.Where(d => d.SchoolId == id).ExecuteUpdateAsync(d => d
            .SetProperty(x => x.CreatedAt, DateTimeOffset.UtcNow.AddDays(-15).AddHours(-1))
            .SetProperty(x => x.ScheduledDeletionAt, DateTimeOffset.UtcNow.AddDays(15).AddHours(1))));

        await app.RunJobsAsync("school-deletion-reminders");

        var mail = await Outside.MailAsync(adminEmail, $"15 days left before Leaving {app.Tag} deletion");
        // The mail links to the cancel page by the school's slug.
        Assert.Contains($"/deletion-cancel/leaving-{app.Tag}", mail.GetProperty("html").GetString());
    }

    [Fact]
    public async Task Hard_delete_removes_the_school_with_its_requests_and_AI_logs_and_tells_the_owners()
    {
        var id = await app.AddSchoolAsync("Hard Delete");
        await app.DbAsync(db =>
        {
            // A cancelled deletion request and an AI log are seeded so the test can show that rows
            // the school owns are removed along with it.
            db.SchoolDeletionRequests.Add(new SchoolDeletionRequest { SchoolId = id, Origin = DeletionRequestOrigin.School, Status = DeletionRequestStatus.Cancelled, ScheduledDeletionAt = DateTimeOffset.UtcNow.AddDays(30), CreatedAt = DateTimeOffset.UtcNow.AddDays(-40) });
            db.AiCompletionLogs.Add(new AiCompletionLog { SchoolId = id, Feature = "announcement-draft", SystemPrompt = "s", UserPrompt = "u", Succeeded = true, RequestedBy = "head" });
            return db.SaveChangesAsync();
        });
        // The purge is approved with the owner's re-authentication, then the maintenance job
        // carries it out; the hard delete is sent only after the poll below sees isPurged.
        await ReadAsync(await Platform.PostAsJsonAsync($"/platform/schools/{id}/approve-purge", app.OwnerReauth()));
        await Platform.PostAsync("/platform/schools/maintenance-job/run", null);
        await SchoolApp.EventuallyAsync(async () => (await SchoolAsync(id)).GetProperty("isPurged").GetBoolean(), "school purged");

        Assert.Equal(HttpStatusCode.NoContent, (await Platform.PostAsJsonAsync($"/platform/schools/{id}/delete", app.OwnerReauth())).StatusCode);

        Assert.Contains("Platform Owner", Outside.Text(await Outside.MailAsync(app.OwnerEmail, $"Hard Delete {app.Tag} has been permanently deleted")));
        // Counts the school row, its deletion requests and its AI logs in one call; all three must
        // be zero after the hard delete.
        var left = await app.DbAsync(async db => (await db.Schools.CountAsync(s => s.Id == id), await db.SchoolDeletionRequests.CountAsync(d => d.SchoolId == id), await db.AiCompletionLogs.CountAsync(l => l.SchoolId == id)));
        Assert.Equal((0, 0, 0), left);
        Assert.Contains(await app.NotificationsAsync("school.hard_deleted"), n => n.GetProperty("relatedEntityId").GetGuid() == id);
    }

    [Fact]
    public async Task Expired_record_cleanup_removes_what_expired_a_week_ago()
    {
        // The admin's user id is needed to attach a password reset request to a real user.
        var adminId = await app.DbAsync(db => db.SchoolUsers.Where(u => u.Email == app.AdminEmail).Select(u => u.Id).SingleAsync());
        await app.DbAsync(db =>
        {
            // Made with a 30-minute expiry so that it is live until the update below backdates it.
            db.PasswordResetRequests.Add(new PasswordResetRequest { SchoolUserId = adminId, CodeHash = "hash", ExpiresAt = DateTimeOffset.UtcNow.AddMinutes(30) });
            return db.SaveChangesAsync();
        });
        var onboarding = (await ReadAsync(await Platform.PostAsJsonAsync("/platform/schools", new
        {
            Name = "Expired Onboarding " + app.Tag, Slug = "expired-onboarding-" + app.Tag, Email = $"expired-{app.Tag}@school.test", Address = "9 Old Road", AdminEmail = $"late-{app.Tag}@school.test",
            AdminPhone = Outside.NewPhone(), app.PlanId, SubscriptionStatus = "Active",
        }))).GetProperty("onboardingRequestId").GetGuid();
        // A second console sign-in creates another owner session; the newest session is the one
        // made to expire below.
        var stale = await app.ConsoleSignInAsync(app.OwnerEmail, SchoolApp.OwnerPassword, app.OwnerCode);
        var staleSession = await app.DbAsync(db => db.AuthSessions.Where(s => s.UserId == app.OwnerId).OrderByDescending(s => s.CreatedAt).Select(s => s.Id).FirstAsync());
        // Eight days ago, just past the week the cleanup waits before removing expired records.
        var weekAgo = DateTimeOffset.UtcNow.AddDays(-8);
        await app.DbAsync(async db =>
        {
            // This update has no filter, so every password reset request in the table expires, and
            // the count below can check the whole table for zero.
            await db.PasswordResetRequests.ExecuteUpdateAsync(r => r.SetProperty(x => x.ExpiresAt, weekAgo));
            await db.SchoolOnboardingRequests.Where(r => r.Id == onboarding).ExecuteUpdateAsync(r => r.SetProperty(x => x.ExpiresAt, weekAgo));
            // Both the access and the refresh expiry are backdated so the session counts as fully
            // expired.
            await db.AuthSessions.Where(s => s.Id == staleSession).ExecuteUpdateAsync(s => s.SetProperty(x => x.ExpiresAt, weekAgo).SetProperty(x => x.RefreshExpiresAt, weekAgo));
        });

        await app.RunJobsAsync("expired-record-cleanup");

        var left = await app.DbAsync(async db => (await db.PasswordResetRequests.CountAsync(), await db.SchoolOnboardingRequests.CountAsync(r => r.Id == onboarding), await db.AuthSessions.CountAsync(s => s.Id == staleSession)));
        Assert.Equal((0, 0, 0), left);
        // The fixture's own older session was not touched, so it must still authenticate; the
        // cleanup removes only expired sessions.
        Assert.Equal(HttpStatusCode.OK, (await Platform.GetAsync("/platform/auth/me")).StatusCode);
    }

    [Fact]
    public async Task File_cleanup_deletes_files_past_their_grace_period()
    {
        await ReadAsync(await app.Admin.PostAsJsonAsync(app.School("classes"), new { ClassName = "Basic 8 " + app.Tag, SubjectIds = app.SubjectIds }));
        var files = await ReadAsync(await Platform.PostAsync($"/platform/test-data/schools/{app.SchoolId}/bulk-import-test-files", null));
        // Only the path and query are kept so the download can go through a test client against
        // the in-memory server.
        var url = new Uri(files.GetProperty("staffPassing").GetProperty("downloadUrl").GetString()!).PathAndQuery;
        // Split on '/' and '?', the path gives an empty first piece, then the first path segment,
        // then the file id.
        var fileId = Guid.Parse(url.Split('/', '?')[2]);
        // The file downloads before cleanup, so the later 404 comes from the job and not from a
        // bad URL.
        Assert.Equal(HttpStatusCode.OK, (await app.NewClient().GetAsync(url)).StatusCode);
        // Expired four days ago, which the test treats as past the file's grace period.
        await app.DbAsync(db => db.StoredFiles.Where(f => f.Id == fileId).ExecuteUpdateAsync(f => f.SetProperty(x => x.ExpiresAt, DateTimeOffset.UtcNow.AddDays(-4))));

        await app.RunJobsAsync("file-cleanup");

        Assert.False(await app.DbAsync(db => db.StoredFiles.AnyAsync(f => f.Id == fileId)));
        Assert.Equal(HttpStatusCode.NotFound, (await app.NewClient().GetAsync(url)).StatusCode);
    }

    [Fact]
    public async Task School_SMS_low_balance_alert_is_mailed_once()
    {
        await NotificationSettingsAsync(("smsLowBalanceAlertThreshold", 100_000));

        // Run twice to show that the second run does not send a second alert.
        await app.RunJobsAsync("school-sms-low-balance-check");
        await app.RunJobsAsync("school-sms-low-balance-check");

        // Waits for at least one mail to the office address, then counts only those with the alert
        // subject.
        var alerts = (await Outside.MailAsync($"office-{app.Tag}@school.test", 1)).Count(m => m.GetProperty("subject").GetString() == $"Hillside School {app.Tag}'s SMS balance is low");
        Assert.Equal(1, alerts);
        // The school's SmsLowBalanceAlertSent flag records that the alert went out, which is what
        // stops the second run from sending again.
        Assert.True(await app.DbAsync(db => db.Schools.Where(s => s.Id == app.SchoolId).Select(s => s.SmsLowBalanceAlertSent).SingleAsync()));
    }

    private Task<HttpResponseMessage> HubtelWebhookAsync(string path, object payload)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "/webhooks/" + path) { Content = JsonContent.Create(payload) };
        request.Headers.Add("CF-Connecting-IP", "127.0.0.1");
        return app.NewClient().SendAsync(request);
    }

    [Fact]
    public async Task Hubtel_webhook_jobs_settle_invoices_send_money_and_transfers()
    {
        // The platform provider is switched to Hubtel only while the invoice is created, so the
        // invoice is a Hubtel one.
        await ReadAsync(await Platform.PutAsJsonAsync("/platform/app-information", new { Key = "PlatformPaymentProvider", Value = "Hubtel" }));
        Guid invoiceId;
        try
        {
            invoiceId = (await ReadAsync(await Platform.PostAsJsonAsync("/platform/invoices", new { app.SchoolId, AmountMajor = 40m, Description = "Hubtel setup", DueAt = DateTimeOffset.UtcNow.AddDays(5) }))).GetProperty("id").GetGuid();
        }
        finally
        {
            // Restored in finally so that later tests in this shared fixture see Paystack again
            // even if creation fails.
            await ReadAsync(await Platform.PutAsJsonAsync("/platform/app-information", new { Key = "PlatformPaymentProvider", Value = "Paystack" }));
        }
        // Hubtel's invoice callback names the invoice by its reference, not by its id.
        var reference = await app.DbAsync(db => db.Invoices.Where(i => i.Id == invoiceId).Select(i => i.Reference).SingleAsync());
        var (send, transfer) = ("send-" + app.Tag, "transfer-" + app.Tag);
        await app.DbAsync(db =>
        {
            // Two pending Hubtel transactions, found by their ClientReference values in the
            // callbacks below.
            db.HubtelTransactions.Add(new HubtelTransaction { SchoolId = app.SchoolId, Kind = HubtelTransactionKind.SendMoney, Status = HubtelTransactionStatus.Pending, AmountMinor = 5000, ClientReference = send, Description = "Bursar float", InitiatedByActor = "head" });
            db.HubtelTransactions.Add(new HubtelTransaction { SchoolId = app.SchoolId, Kind = HubtelTransactionKind.BalanceTransfer, Status = HubtelTransactionStatus.Pending, AmountMinor = 9000, ClientReference = transfer, Description = "To disbursement", InitiatedByActor = "head" });
            return db.SaveChangesAsync();
        });

        Assert.Equal(HttpStatusCode.Forbidden, (await app.NewClient().PostAsJsonAsync("/webhooks/hubtel-invoice", new { status = "Successful", data = new { invoiceId = reference } })).StatusCode);
        // The invoice, send-money and transfer callbacks each settle a row; the last names an
        // unknown reference and must still be answered with 200.
        foreach (var (path, payload) in new (string, object)[]
        {
            ("hubtel-invoice", new { status = "Successful", responseCode = "0000", data = new { invoiceId = reference, amountPaid = 40m } }),
            ("hubtel-send-money", new { ResponseCode = "0000", Data = new { ClientReference = send, TransactionId = "hub-" + app.Tag, Description = "Sent" } }),
            ("hubtel-transfer", new { ResponseCode = "0000", Data = new { ClientReference = transfer } }),
            ("hubtel", new { ResponseCode = "0000", Data = new { ClientReference = "unknown-" + app.Tag, Status = "Success" } }),
        })
            Assert.Equal(HttpStatusCode.OK, (await HubtelWebhookAsync(path, payload)).StatusCode);

        // Settlement happens after the callback returns, so the database is polled until the
        // invoice is paid and both transactions show Success.
        await SchoolApp.EventuallyAsync(() => app.DbAsync(async db =>
            await db.Invoices.AnyAsync(i => i.Id == invoiceId && i.PaidAt != null)
            && await db.HubtelTransactions.CountAsync(t => (t.ClientReference == send || t.ClientReference == transfer) && t.Status == HubtelTransactionStatus.Success) == 2), "Hubtel settled");
        // The send-money callback's TransactionId is stored on the transaction.
        Assert.Equal("hub-" + app.Tag, await app.DbAsync(db => db.HubtelTransactions.Where(t => t.ClientReference == send).Select(t => t.HubtelTransactionId).SingleAsync()));
        // The unknown reference produces an unmatched-payment notice that names that reference in
        // its message.
        await SchoolApp.EventuallyAsync(async () => (await app.NotificationsAsync("hubtel.payment.unmatched")).Any(n => n.GetProperty("message").GetString()!.Contains("unknown-" + app.Tag)), "unmatched notice");
    }

    [Fact]
    public async Task School_wallet_reconciliation_notices_a_balance_that_does_not_match_its_ledger()
    {
        var id = await app.AddSchoolAsync("Drift");
        await app.DbAsync(db =>
        {
            // The wallet holds 15_000 minor units (GHS 150.00) while its only ledger entry credits
            // 10_000 (GHS 100.00), so balance and ledger disagree by GHS 50.00.
            db.SchoolWallets.Add(new SchoolWallet { SchoolId = id, BalanceMinor = 15_000 });
            db.SchoolWalletEntries.Add(new SchoolWalletEntry { SchoolId = id, Direction = WalletEntryDirection.Credit, Reason = WalletEntryReason.FeePayment, AmountMinor = 10_000, BalanceAfterMinor = 10_000, IdempotencyKey = "drift-" + app.Tag, Description = "Fees" });
            return db.SaveChangesAsync();
        });

        await app.RunJobsAsync("school-wallet-reconciliation");

        var drift = (await app.NotificationsAsync("wallet.balance_drift")).Single(n => n.GetProperty("relatedEntityId").GetGuid() == id);
        Assert.Contains("GHS 150.00 does not match the ledger's computed total GHS 100.00", drift.GetProperty("message").GetString());
        // The same run also reports a platform-wide drift notice.
        Assert.NotEmpty(await app.NotificationsAsync("wallet.platform_balance_drift"));
    }

    [Fact]
    public async Task Status_checks_give_up_on_payments_disbursements_and_transfers_never_confirmed()
    {
        // Three days ago: old enough that the status checks stop waiting and mark these items
        // failed.
        var old = DateTimeOffset.UtcNow.AddDays(-3);
        var (hubtel, paystack, send) = ("adm-h-" + app.Tag, "adm-p-" + app.Tag, "send-old-" + app.Tag);
        // A withdrawal already Executing, with one line carrying Paystack references for the
        // transfer status check to query.
        var transfer = new SchoolTransferRequest { SchoolId = app.SchoolId, Kind = SchoolTransferRequestKind.WalletWithdrawal, Status = SchoolTransferRequestStatus.Executing, TotalAmountMinor = 2000, RequestedByActor = "head", ExecutedAt = old };
        transfer.Lines.Add(new SchoolTransferRequestLine { RecipientName = "Bursar", RecipientType = "mobile_money", RecipientAccountNumber = "0244000222", RecipientBankOrMomoCode = "MTN", AmountMinor = 1900, FeeMinor = 100, Description = "Float", PaystackReference = "ref-" + app.Tag, PaystackTransferCode = "TRF_" + app.Tag });
        await app.DbAsync(db =>
        {
            // One pending admission payment for each provider, so the Hubtel and Paystack checks
            // each have a payment to give up on.
            foreach (var (reference, provider) in new[] { (hubtel, PaymentProvider.Hubtel), (paystack, PaymentProvider.Paystack) })
                db.AdmissionFormPayments.Add(new AdmissionFormPayment { SchoolId = app.SchoolId, ReferenceNo = reference, PayerEmail = "payer@home.test", PayerPhone = Outside.NewPhone(), AmountPaid = 2000, Status = AdmissionPaymentStatus.Pending, Provider = provider, CreatedAt = old });
            db.HubtelTransactions.Add(new HubtelTransaction { SchoolId = app.SchoolId, Kind = HubtelTransactionKind.SendMoney, Status = HubtelTransactionStatus.Pending, AmountMinor = 700, ClientReference = send, Description = "Old send", InitiatedByActor = "head", CreatedAt = old });
            db.SchoolTransferRequests.Add(transfer);
            return db.SaveChangesAsync();
        });

        // All four checks run together; each handles its own kind of pending item.
        await app.RunJobsAsync("hubtel-status-check", "paystack-fee-status-check", "hubtel-disbursement-status-check", "paystack-transfer-status-check");

        var admissions = await app.DbAsync(db => db.AdmissionFormPayments.Where(p => p.ReferenceNo == hubtel || p.ReferenceNo == paystack).Select(p => p.Status).ToListAsync());
        Assert.Equal([AdmissionPaymentStatus.Failed, AdmissionPaymentStatus.Failed], admissions);
        var sendFailure = await app.DbAsync(db => db.HubtelTransactions.Where(t => t.ClientReference == send).Select(t => new { t.Status, t.FailureReason }).SingleAsync());
        // The failure reason text tells which provider never confirmed.
        Assert.Equal((HubtelTransactionStatus.Failed, "No confirmation received from Hubtel."), (sendFailure.Status, sendFailure.FailureReason));
        var line = await app.DbAsync(db => db.SchoolTransferRequestLines.SingleAsync(l => l.PaystackReference == "ref-" + app.Tag));
        Assert.Equal((SchoolTransferLineStatus.Failed, "No confirmation received from Paystack."), (line.Status, line.FailureReason));
    }

    [Fact]
    public async Task Status_page_evaluator_and_onboarding_invoice_reminders()
    {
        await app.RunJobsAsync("file-cleanup");
        // The worker's last run is forced to fail, so a component keyed to that worker computes
        // PartialOutage while the db-health one stays Operational.
        await app.DbAsync(db => db.WorkerRuns.Where(w => w.WorkerName == "FileCleanup").ExecuteUpdateAsync(w => w.SetProperty(x => x.LastRunSucceeded, false)));
        var worker = await ReadAsync(await Platform.PostAsJsonAsync("/platform/status-page/components", new { Name = "Files " + app.Tag, ComputedStatusKey = "worker:FileCleanup" }));
        var database = await ReadAsync(await Platform.PostAsJsonAsync("/platform/status-page/components", new { Name = "Database " + app.Tag, ComputedStatusKey = "db-health" }));
        var onboarding = (await ReadAsync(await Platform.PostAsJsonAsync("/platform/schools", new
        {
            Name = "Slow Payer " + app.Tag, Slug = "slow-payer-" + app.Tag, Email = $"slow-office-{app.Tag}@school.test", Address = "4 Hill", AdminEmail = $"slow-{app.Tag}@school.test", AdminPhone = Outside.NewPhone(), app.PlanId, SubscriptionStatus = "Active",
        }))).GetProperty("onboardingRequestId").GetGuid();
        // An onboarding request expiring in twelve hours is the case the reminder job mails about.
        await app.DbAsync(db => db.SchoolOnboardingRequests.Where(r => r.Id == onboarding).ExecuteUpdateAsync(r => r.SetProperty(x => x.ExpiresAt, DateTimeOffset.UtcNow.AddHours(12))));

        await app.RunJobsAsync("status-page-evaluator", "onboarding-invoice-reminders");

        // Maps each component id to its computed status so the two created here can be looked up.
        var components = (await ReadAsync(await Platform.GetAsync("/platform/status-page/components"))).EnumerateArray().ToDictionary(c => c.GetProperty("id").GetGuid(), c => c.GetProperty("computedStatus").GetString());
        Assert.Equal(("PartialOutage", "Operational"), (components[worker.GetProperty("id").GetGuid()], components[database.GetProperty("id").GetGuid()]));
        Assert.Contains("Slow Payer", Outside.Text(await Outside.MailAsync($"slow-{app.Tag}@school.test", "Payment reminder for Slow Payer")));
    }

    [Fact]
    public async Task Nightly_maintenance_purges_a_school_with_a_bill_a_payment_a_visit_and_a_store_order()
    {
        var id = await app.AddSchoolAsync("Purge Money");
        await app.DbAsync(db =>
        {
            // Builds a full money graph through navigation properties; adding the payment, visit
            // and order below also brings in the student, bill, enrollment, template, year, term
            // and class reachable from them.
            var year = new AcademicYear { SchoolId = id, Name = "2030/2031", StartYear = 2030, EndYear = 2031, IsCurrent = true };
            var term = new Term { SchoolId = id, AcademicYear = year, Name = "Term 1", Order = 1, IsActive = true };
            var room = new ClassRoom { SchoolId = id, ClassName = "Basic 1" };
            var student = new Student
            {
                SchoolId = id, CurrentClass = room, AdmissionNumber = "PM001", FirstName = "Ama", LastName = "Mensah", DateOfBirth = new DateTime(2018, 1, 1, 0, 0, 0, DateTimeKind.Utc),
                Gender = "Female", Address = "Kumasi", EmergencyName = "Kofi Mensah", EmergencyNumber = "0240000001", EmergencyRelationship = "Father",
            };
            var template = new FeeTemplate { SchoolId = id, FeeCategory = new FeeCategory { SchoolId = id, Name = "Tuition" }, AcademicYear = year, Term = term, Amount = 50000 };
            var bill = new StudentBill
            {
                SchoolId = id, Enrollment = new Enrollment { SchoolId = id, Student = student, ClassRoom = room, AcademicYear = year }, Student = student, FeeTemplate = template,
                Term = term, BillNumber = "PM0001", FeeCategoryName = "Tuition", ClassName = "Basic 1", OriginalAmount = 50000, AmountDue = 30000, AmountPaid = 20000,
            };
            db.FeePayments.Add(new FeePayment { SchoolId = id, StudentBill = bill, Student = student, AmountPaid = 20000, PaymentDate = DateOnly.FromDateTime(DateTime.UtcNow), Method = PaymentMethod.Cash });
            // A subject is added on its own because nothing above refers to one.
            db.Subjects.Add(new Subject { SchoolId = id, SubjectName = "History", SubjectCode = "HIS" });
            db.VisitorLogEntries.Add(new VisitorLogEntry { SchoolId = id, VisitorName = "Kofi Mensah", CheckedInBy = "Front desk", Student = student });
            var item = new InventoryItem { SchoolId = id, Category = new InventoryCategory { SchoolId = id, Name = "Uniform" }, Name = "Sweater", UnitOfMeasure = "piece" };
            db.InventoryOrders.Add(new InventoryOrder
            {
                SchoolId = id, Student = student, Parent = new Parent { Name = "Kofi Mensah", PhoneNumber = Outside.NewPhone(), Actor = "test" },
                Variant = new InventoryItemVariant { Item = item, Label = "Age 6" }, Quantity = 1, ReferenceNo = "PM-ORDER-1", ExpiresAt = DateTimeOffset.UtcNow.AddDays(1),
            });
            return db.SaveChangesAsync();
        });
        // Approving with the owner's re-authentication marks the school for purge; the maintenance
        // run then does it.
        await ReadAsync(await Platform.PostAsJsonAsync($"/platform/schools/{id}/approve-purge", app.OwnerReauth()));

        await Platform.PostAsync("/platform/schools/maintenance-job/run", null);

        await PlatformApp.EventuallyAsync(async () => (await SchoolAsync(id)).GetProperty("isPurged").GetBoolean(), "school purged");
        var left = await app.DbAsync(async db => (await db.StudentBills.CountAsync(b => b.SchoolId == id), await db.FeePayments.CountAsync(p => p.SchoolId == id),
            await db.VisitorLogEntries.CountAsync(e => e.SchoolId == id), await db.InventoryOrders.CountAsync(o => o.SchoolId == id), await db.Students.CountAsync(s => s.SchoolId == id),
            await db.SchoolUsers.CountAsync(u => u.SchoolId == id), await db.Subjects.CountAsync(s => s.SchoolId == id), await db.Schools.CountAsync(s => s.Id == id)));
        // Every school-owned row is gone, but the school row itself remains (count 1), marked
        // purged.
        Assert.Equal((0, 0, 0, 0, 0, 0, 0, 1), left);
    }

    [Fact]
    public async Task Bill_generation_bills_a_student_who_joined_after_the_fee_and_the_balance_audit_flags_the_bill_once_it_drifts()
    {
        var classId = await app.AddClassAsync("Boarders " + app.Tag);
        var category = Id(await ReadAsync(app.Admin.PostAsJsonAsync(app.School("fee-categories"), new { Name = "Boarding " + app.Tag })));
        // The fee is defined before the student exists, so creating the template cannot have
        // billed them.
        await ReadAsync(app.Admin.PostAsJsonAsync(app.School("fee-templates"), new { FeeCategoryId = category, app.AcademicYearId, TermId = app.TermIds[0], Amount = 250m, ClassRoomIds = new[] { classId } }));
        var student = Id(await app.AddStudentAsync(classId, "Yaw"));
        async Task<List<JsonElement>> BillsAsync() => (await ReadAsync(app.Admin.GetAsync(app.School($"bills?pageSize=100&feeCategoryId={category}")))).GetProperty("items").EnumerateArray().ToList();
        // No bill exists before the job, which makes the single bill afterwards the job's work.
        Assert.Empty(await BillsAsync());

        await app.RunJobsAsync("bill-generation");

        var bill = Assert.Single(await BillsAsync());
        // The API gives major units: 250 here is 25_000 minor units in the database.
        Assert.Equal((student, 250m), (bill.GetProperty("studentId").GetGuid(), bill.GetProperty("amountDue").GetDecimal()));
        // AmountPaid is set straight to 10_000 with no payment behind it, so the audit's sum of
        // payments (0) no longer matches.
        await app.DbAsync(db => db.StudentBills.Where(b => b.Id == Id(bill)).ExecuteUpdateAsync(b => b.SetProperty(x => x.AmountPaid, 10_000)));

        await app.RunJobsAsync("fee-balance-audit");

        var problem = await app.DbAsync(db => db.FeeProblems.SingleAsync(p => p.StudentBillId == Id(bill)));
        // The problem records the computed sum 0, the due 25_000 minor units and a message naming
        // both paid values.
        Assert.Equal((0L, 25_000L, "Computed paid 0 differs from stored 10000."), (problem.SumPayments, problem.AmountDue, problem.Details));
    }

    [Fact]
    public async Task Active_users_recalc_records_the_count_and_broadcasts_it_on_the_platform_hub()
    {
        var cookies = new CookieContainer();
        // A separate cookie container lets the hub connection below reuse this console login.
        var console = app.CreateDefaultClient(new Uri("https://localhost"), new CookieContainerHandler(cookies));
        var login = await ReadAsync(console.PostAsJsonAsync("/platform/auth/login", new { Email = app.OwnerEmail, Password = OwnerPassword, TurnstileToken }));
        await ReadAsync(console.PostAsJsonAsync("/platform/auth/2fa/verify", new { ChallengeToken = login.GetProperty("challengeToken").GetString(), Code = app.OwnerCode() }));
        // Long polling through the test server's handler, sharing the login cookies, lets SignalR
        // reach the in-memory server.
        await using var hub = new HubConnectionBuilder().WithUrl(new Uri("https://localhost/hubs/platform"), HttpTransportType.LongPolling,
            options => options.HttpMessageHandlerFactory = _ => new CookieContainerHandler(cookies) { InnerHandler = app.Server.CreateHandler() }).Build();
        // Counts pushed on "activeUsers" are queued in a channel so the test can read them one by
        // one.
        var counts = Channel.CreateUnbounded<int>();
        hub.On<int>("activeUsers", count => counts.Writer.TryWrite(count));
        await hub.StartAsync();
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        // Takes a first count before the job runs, so the count read after the run is a later
        // broadcast.
        await counts.Reader.ReadAsync(timeout.Token);
        // One second early to allow for clock differences between the test and the stored sample
        // timestamp.
        var started = DateTimeOffset.UtcNow.AddSeconds(-1);

        await app.RunJobsAsync("active-users-recalc");

        // Both reads share the same 30-second timeout, after which ReadAsync throws.
        var broadcast = await counts.Reader.ReadAsync(timeout.Token);
        // The newest history sample must be from this run and must equal the broadcast count.
        var sample = (await ReadAsync(Platform.GetAsync("/platform/dashboard/charts/active-users"))).GetProperty("history").EnumerateArray().Last();
        Assert.True(sample.GetProperty("timestamp").GetDateTimeOffset() >= started);
        Assert.Equal(sample.GetProperty("count").GetInt32(), broadcast);
        Assert.True(broadcast >= 1);
    }

    /// <summary>A parent's order of <paramref name="quantity"/> of a new store item (GHS 400.00 each, ten in stock), awaiting payment; its reference, item and variant.</summary>
    private async Task<(string Reference, Guid Item, Guid Variant)> StoreOrderAsync(int quantity)
    {
        // A fresh class per call from six random hex characters, so repeated calls in one fixture
        // do not clash.
        var student = Id(await app.AddStudentAsync(await app.AddClassAsync("Store " + Guid.NewGuid().ToString("N")[..6]), "Esi"));
        var phone = Outside.NewPhone();
        var (_, password) = await app.AddParentAsync(phone, [student]);
        // The office mail and phone are set so the store order has somewhere to send notices;
        // CollectFees is turned on for online payment.
        await NotificationSettingsAsync(("notificationEmail", $"office-{app.Tag}@school.test"), ("notificationPhone", app.AdminPhone));
        await ReadAsync(app.Admin.PutAsJsonAsync(app.School("fee-settings"), new { CollectFees = true }));
        var category = Id(await ReadAsync(app.Admin.PostAsJsonAsync(app.School("inventory/categories"), new { Name = "Books " + phone })));
        var item = Id(await ReadAsync(app.Admin.PostAsJsonAsync(app.School("inventory/items"), new { CategoryId = category, Name = "Atlas " + phone, UnitOfMeasure = "piece" })));
        // Ten on hand; an order takes stock from this quantity until it is paid or cancelled.
        var variant = Id(await ReadAsync(app.Admin.PostAsJsonAsync(app.School($"inventory/items/{item}/variants"), new { Label = "Atlas", QuantityOnHand = 10 })));
        await ReadAsync(app.Admin.PutAsJsonAsync(app.School($"inventory/items/{item}/variants/{variant}/listing"), new { IsListedForSale = true, SalePriceMajor = 400m }));
        var parent = await app.ParentSignInAsync(phone, password);
        var order = await ReadAsync(parent.PostAsJsonAsync($"/parentapp/{student}/inventory/orders", new { VariantId = variant, Quantity = quantity }));
        // The reference is what the parent pays against and what tests use to find the order.
        return (order.GetProperty("reference").GetString()!, item, variant);
    }

    [Fact]
    public async Task Inventory_order_expiry_cancels_an_unpaid_store_order_and_returns_its_stock()
    {
        var (reference, item, variant) = await StoreOrderAsync(3);
        // An expiry one minute in the past makes the order due for the expiry job.
        await app.DbAsync(db => db.InventoryOrders.Where(o => o.ReferenceNo == reference).ExecuteUpdateAsync(o => o.SetProperty(x => x.ExpiresAt, DateTimeOffset.UtcNow.AddMinutes(-1))));

        await app.RunJobsAsync("inventory-order-expiry");

        var order = (await ReadAsync(app.Admin.GetAsync(app.School("inventory/orders?pageSize=100")))).GetProperty("items").EnumerateArray().Single(o => o.GetProperty("referenceNo").GetString() == reference);
        var stock = (await ReadAsync(app.Admin.GetAsync(app.School($"inventory/items/{item}")))).GetProperty("variants").EnumerateArray().Single(v => Id(v) == variant);
        // The cancelled order of three returns its stock, so the variant is back to ten.
        Assert.Equal(("Cancelled", 10), (order.GetProperty("status").GetString(), stock.GetProperty("quantityOnHand").GetInt32()));
    }

    [Fact]
    public async Task Timetable_class_reminder_texts_the_teacher_five_minutes_before_the_class()
    {
        var phone = Outside.NewPhone();
        var teacher = Id(await app.AddStaffAsync("Kwesi", "Arthur", phone));
        // The teacher is invited as a Member with staff.view only, so they are a school user with
        // a phone.
        await ReadAsync(app.Admin.PostAsJsonAsync(app.School($"users/invite/staff/{teacher}"), new { Role = "Member", Permissions = new[] { "staff.view" } }));
        await NotificationSettingsAsync(("classReminderSmsEnabled", true));
        // A lesson starting 7 to 8 minutes from now (UTC, as the job reads times) is due its reminder on the next run; in the
        // last ten minutes of a UTC day the lesson would fall on the next day, so the test waits for that day.
        if (DateTime.UtcNow.TimeOfDay > new TimeSpan(23, 50, 0))
            await Task.Delay(TimeSpan.FromDays(1) - DateTime.UtcNow.TimeOfDay + TimeSpan.FromSeconds(5));
        var now = DateTime.UtcNow;
        // TimeOnly.AddMinutes wraps past midnight, which is what the wait above guards against.
        var start = TimeOnly.FromDateTime(now).AddMinutes(8);
        var group = Id(await ReadAsync(app.Admin.PostAsJsonAsync(app.School("timetable/period-groups"), new { Name = "Reminded day " + app.Tag })));
        var period = Id(await ReadAsync(app.Admin.PostAsJsonAsync(app.School($"timetable/period-groups/{group}/periods"),
            new { Name = "Lesson", StartTime = start.ToString("HH:mm"), EndTime = start.AddMinutes(1).ToString("HH:mm"), Order = 1, IsTeachingPeriod = true })));
        var classId = await app.AddClassAsync("Reminded " + app.Tag, [.. app.SubjectIds]);
        await ReadAsync(app.Admin.PutAsJsonAsync(app.School($"timetable/classes/{classId}/period-group"), new { TimetablePeriodGroupId = group }));
        var maths = (await ReadAsync(app.Admin.GetAsync(app.School($"timetable/classes/{classId}/subjects")))).EnumerateArray()
            .Single(s => s.GetProperty("subjectName").GetString() == "Mathematics").GetProperty("classSubjectId").GetGuid();
        await ReadAsync(app.Admin.PutAsJsonAsync(app.School($"timetable/subjects/{maths}/teacher"), new { TeacherId = teacher }));
        // The slot is placed on today's UTC weekday so the job finds the lesson today.
        await ReadAsync(app.Admin.PutAsJsonAsync(app.School($"timetable/classes/{classId}"),
            new { TermId = app.TermIds[0], Slots = new[] { new { DayOfWeek = (int)now.DayOfWeek, TimetablePeriodId = period, ClassSubjectId = maths } } }));

        await app.RunJobsAsync("timetable-class-reminder");

        // A count of 0 lets each SmsAsync read return at once; the outer EventuallyAsync keeps
        // polling until the exact reminder text arrives.
        await SchoolApp.EventuallyAsync(async () => (await Outside.SmsAsync(phone, 0))
            .Any(m => m.GetProperty("message").GetString() == $"Reminder: your Mathematics class with Reminded {app.Tag} starts in 5 minutes."), "class reminder SMS");
    }

    [Fact]
    public async Task Hubtel_commission_is_invoiced_on_the_Hubtel_admission_and_shop_money_and_mailed()
    {
        // An order of three at GHS 400.00 each is the GHS 1,200.00 of shop money billed below.
        var (reference, _, _) = await StoreOrderAsync(3);
        var (admissionPaid, shopPaid) = (DateTimeOffset.UtcNow.AddDays(-3), DateTimeOffset.UtcNow.AddDays(-1));
        // A school with no email of its own, which Paystack refuses as a customer, so its invoice cannot be made yet.
        var noEmail = await app.AddSchoolAsync("Commission No Email");
        // Admission and shop payments are only ever started through Paystack; Hubtel ones are made here as Hubtel would have confirmed them.
        await app.DbAsync(async db =>
        {
            // 40_000 minor units is the GHS 400.00 admission payment; with the shop order the fees
            // are 2.20 + 10.00, giving GHS 12.20, or 1220 minor units.
            db.AdmissionFormPayments.Add(new AdmissionFormPayment { SchoolId = app.SchoolId, ReferenceNo = "adm-c-" + app.Tag, PayerEmail = "payer@home.test", PayerPhone = Outside.NewPhone(), AmountPaid = 40_000, Status = AdmissionPaymentStatus.Success, Provider = PaymentProvider.Hubtel, PaidAt = admissionPaid });
            // 200_000 minor units is the GHS 2,000.00 that the school without an email owes
            // commission on.
            db.AdmissionFormPayments.Add(new AdmissionFormPayment { SchoolId = noEmail, ReferenceNo = "adm-n-" + app.Tag, PayerEmail = "payer@home.test", PayerPhone = Outside.NewPhone(), AmountPaid = 200_000, Status = AdmissionPaymentStatus.Success, Provider = PaymentProvider.Hubtel, PaidAt = admissionPaid });
            await db.SaveChangesAsync();
            // The email is cleared after saving, so the school starts without one when the first
            // run happens.
            await db.Schools.Where(s => s.Id == noEmail).ExecuteUpdateAsync(s => s.SetProperty(x => x.Email, (string?)null));
            await db.InventoryOrders.Where(o => o.ReferenceNo == reference).ExecuteUpdateAsync(o => o
                .SetProperty(x => x.Status, InventoryOrderStatus.Paid).SetProperty(x => x.Provider, PaymentProvider.Hubtel).SetProperty(x => x.PaidAt, shopPaid));
        });

        await app.RunJobsAsync("hubtel-commission-invoice-job");

        // 2.5% platform fee less Hubtel's 1.95%, capped at GHS 20: GHS 400.00 owes 10.00 - 7.80, GHS 1,200.00 owes 30.00 - 20.00.
        var mail = await Outside.MailAsync(app.AdminEmail, $"Hubtel commission invoice for Hillside School {app.Tag}");
        // The period runs from the earliest to the latest paid date, admission to shop.
        Assert.Contains($"covers {admissionPaid:dd MMM yyyy} to {shopPaid:dd MMM yyyy}", Outside.Text(mail));
        Assert.Contains("GHS 12.20", Outside.Text(mail));
        var invoice = (await ReadAsync(Platform.GetAsync($"/platform/schools/{app.SchoolId}/invoices"))).GetProperty("items").EnumerateArray()
            .Single(i => mail.GetProperty("html").GetString()!.Contains(i.GetProperty("paymentUrl").GetString()!));
        Assert.Equal(1220L, invoice.GetProperty("amount").GetInt64());

        // A Hubtel fee payment recorded after that run, on the same day, is billed on the next run: GHS 1,200.00 owes 30.00 - 20.00.
        var classId = await app.AddClassAsync("Hubtel fees " + app.Tag);
        var student = Id(await app.AddStudentAsync(classId, "Kojo"));
        var category = Id(await ReadAsync(app.Admin.PostAsJsonAsync(app.School("fee-categories"), new { Name = "Hubtel fees " + app.Tag })));
        await ReadAsync(app.Admin.PostAsJsonAsync(app.School("fee-templates"), new { FeeCategoryId = category, app.AcademicYearId, TermId = app.TermIds[0], Amount = 1200m, ClassRoomIds = new[] { classId } }));
        var bill = (await ReadAsync(app.Admin.GetAsync(app.School($"bills?pageSize=100&feeCategoryId={category}")))).GetProperty("items").EnumerateArray().Single(b => b.GetProperty("studentId").GetGuid() == student);
        // A Hubtel fee payment of the full GHS 1,200.00, recorded after the first run, so only the
        // second run can bill it.
        await ReadAsync(app.Admin.PostAsJsonAsync(app.School("payments"), new { StudentBillId = Id(bill), AmountPaid = 1200m, Method = "Online", Provider = "Hubtel" }));
        // Once the school has an email, the next run invoices what it owed all along: GHS 2,000.00 owes 50.00 - 20.00.
        await app.DbAsync(db => db.Schools.Where(s => s.Id == noEmail).ExecuteUpdateAsync(s => s.SetProperty(x => x.Email, app.SlugOf("Commission No Email") + "@school.test")));
        await app.RunJobsAsync("hubtel-commission-invoice-job");
        // Exactly one commission invoice of 3000 minor units (GHS 30.00) once the school has an
        // email.
        Assert.Equal([3000L], await app.DbAsync(db => db.Invoices.Where(i => i.SchoolId == noEmail && i.Type == InvoiceType.HubtelCommission).Select(i => i.Amount).ToListAsync()));
        // Among this school's commission invoices, the second run adds one of 1000 (GHS 10.00) for
        // the fee payment.
        Assert.Contains(1000L, await app.DbAsync(db => db.Invoices.Where(i => i.SchoolId == app.SchoolId && i.Type == InvoiceType.HubtelCommission).Select(i => i.Amount).ToListAsync()));
    }

    [Fact]
    public async Task Hubtel_commission_enforcement_reminds_of_a_due_invoice_and_puts_an_overdue_school_back_on_Paystack()
    {
        var due = await app.AddSchoolAsync("Commission Due");
        var overdue = await app.AddSchoolAsync("Commission Overdue");
        await app.DbAsync(async db =>
        {
            // Commission invoices of 1220 minor units (GHS 12.20), one due a day ago and one due
            // thirty days ago; both schools are then set to Hubtel.
            foreach (var (id, daysAgo) in new[] { (due, 1), (overdue, 30) })
                db.Invoices.Add(new Invoice { SchoolId = id, Type = InvoiceType.HubtelCommission, Amount = 1220, Reference = "hc-" + id, PaymentUrl = "http://127.0.0.1:5999/paystack/pay/hc-" + id, DueAt = DateTimeOffset.UtcNow.AddDays(-daysAgo), Provider = "Paystack" });
            await db.SaveChangesAsync();
            await db.Schools.Where(s => s.Id == due || s.Id == overdue).ExecuteUpdateAsync(s => s.SetProperty(x => x.PaymentProvider, PaymentProvider.Hubtel));
        });

        await app.RunJobsAsync("hubtel-commission-enforcement");

        Assert.Contains("GHS 12.20", Outside.Text(await Outside.MailAsync(Email("Commission Due", app), $"Reminder: Hubtel commission invoice for Commission Due {app.Tag}")));
        Assert.Contains("GHS 12.20", Outside.Text(await Outside.MailAsync(Email("Commission Overdue", app), $"Consolidated Payment paused for Commission Overdue {app.Tag}")));
        var providers = await app.DbAsync(db => db.Schools.Where(s => s.Id == due || s.Id == overdue).ToDictionaryAsync(s => s.Id, s => s.PaymentProvider));
        // The invoice due a day ago only draws a reminder and keeps Hubtel; the one thirty days
        // overdue moves the school back to Paystack.
        Assert.Equal((PaymentProvider.Hubtel, PaymentProvider.Paystack), (providers[due], providers[overdue]));
        // The reminder is counted on the invoice, so ReminderCount becomes 1.
        Assert.Equal(1, await app.DbAsync(db => db.Invoices.Where(i => i.SchoolId == due).Select(i => i.ReminderCount).SingleAsync()));
    }
}

/*
 * Drives the school desk's administration endpoints end to end through the shared SchoolApp
 * fixture. Each test acts as the school admin over HTTP, often sets up platform-side state first
 * through app.Platform, and then reads the results back through the desk API and through Outside,
 * which hands back the SMS, WhatsApp and mail messages the app sent. Values that must not clash
 * with other tests in the shared school carry app.Tag. The deletion test makes a school of its
 * own, and the other tests work on the fixture's school. SmsBalanceAsync and AdminContactAsync are
 * small reads reused by the tests that change those values.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace RennoRex.Tests.People;

/// <summary>
/// The school's administration from the desk: announcements to staff by SMS and WhatsApp and their AI
/// drafts, the activity feed, data exports and the census supplement, the school's deletion request,
/// its profile and settings, a change of its admin contact, the desk's push devices, the help articles
/// and support assistant, the status page, walk-in visitors, admissions and the setup templates.
/// </summary>
public class AdministrationTests(SchoolApp app) : IClassFixture<SchoolApp>
{
    /// <summary>
    /// The fixture's signed-in admin client, shared by the tests against the fixture's school; the
    /// deletion test signs in its own admin instead.
    /// </summary>
    private HttpClient Admin => app.Admin;

    /// <summary>
    /// Reads the school's remaining SMS credit from the profile; the SMS announcement test reads it
    /// before and after sending, e.g. 50 before two texts must read 48 after.
    /// </summary>
    private async Task<int> SmsBalanceAsync() =>
        (await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("profile")))).GetProperty("schoolSMSBalance").GetInt32();

    /// <summary>The school's admin contact as it stands (codes for school-wide actions go there).</summary>
    private async Task<(string Email, string Phone)> AdminContactAsync()
    {
        // Reads the contact fresh on each call, because the contact-change test replaces it and
        // then compares the new pair against this same read.
        var contact = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("admin-contact")));
        return (contact.GetProperty("adminEmail").GetString()!, contact.GetProperty("adminPhone").GetString()!);
    }

    [Fact]
    public async Task Staff_SMS_announcement_texts_each_staff_member_and_spends_the_schools_credit()
    {
        // Fresh phone numbers give each staff member an inbox of its own, so the single-message
        // asserts below see only this test's texts.
        var (firstPhone, secondPhone) = (Outside.NewPhone(), Outside.NewPhone());
        var first = await app.AddStaffAsync("Adwoa", phone: firstPhone);
        var second = await app.AddStaffAsync("Kweku", phone: secondPhone);
        var staffIds = new[] { first.GetProperty("id").GetGuid(), second.GetProperty("id").GetGuid() };

        // The recipient-count preview takes the staff ids as repeated staffIds query values; both
        // members count as recipients and both have a phone.
        var count = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School($"announcements/recipient-count?targetType=SpecificStaff&staffIds={staffIds[0]}&staffIds={staffIds[1]}")));
        Assert.Equal(2, count.GetProperty("recipientCount").GetInt32());
        Assert.Equal(2, count.GetProperty("recipientsWithPhone").GetInt32());

        var before = await SmsBalanceAsync();
        // Builds the same announcement for any id list, so the empty list and the real list differ
        // only in their recipients.
        object Announcement(Guid[] ids) => new
        {
            Title = "Staff meeting", Body = "Friday at 2pm in the hall.", TargetType = "SpecificStaff", StaffIds = ids, NotifyBySms = true, NotifyByPortal = false,
        };
        // With no staff ids the announcement is refused with 400; because the balance is read
        // before this call and must end at before - 2, the refused call may not spend credit.
        Assert.Equal(HttpStatusCode.BadRequest, (await Admin.PostAsJsonAsync(app.School("announcements"), Announcement([]))).StatusCode);
        var created = await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("announcements"), Announcement(staffIds)));
        Assert.Equal(2, created.GetProperty("recipientCount").GetInt32());

        // The text is the school name with the fixture tag, then a greeting with the staff
        // member's first name, then the title and body joined by " - "; Assert.Single also
        // requires exactly one text per phone.
        Assert.Equal("Hillside School " + app.Tag + ": Hello Adwoa, Staff meeting - Friday at 2pm in the hall.", Assert.Single(await Outside.SmsAsync(firstPhone)).GetProperty("message").GetString());
        Assert.Contains("Hello Kweku, Staff meeting", Assert.Single(await Outside.SmsAsync(secondPhone)).GetProperty("message").GetString());
        // One credit per text: two recipients take the balance from before to before - 2, and the
        // read goes through EventuallyAsync with that same condition rather than as a single read.
        Assert.Equal(before - 2, await SchoolApp.EventuallyAsync(SmsBalanceAsync, balance => balance == before - 2));

        // The list is read as one page of up to 50 items; the new announcement must be in it and
        // active.
        var listed = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("announcements?page=1&pageSize=50")));
        Assert.Contains(listed.GetProperty("items").EnumerateArray(), a => a.GetProperty("id").GetGuid() == created.GetProperty("id").GetGuid() && a.GetProperty("isActive").GetBoolean());
        // Switching the status off is checked twice, in the PATCH response and again in a fresh
        // list read, so the change is stored and not only echoed.
        var off = await SchoolApp.ReadAsync(await Admin.PatchAsJsonAsync(app.School($"announcements/{created.GetProperty("id")}/status"), new { IsActive = false }));
        Assert.False(off.GetProperty("isActive").GetBoolean());
        listed = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("announcements?page=1&pageSize=50")));
        Assert.False(listed.GetProperty("items").EnumerateArray().Single(a => a.GetProperty("id").GetGuid() == created.GetProperty("id").GetGuid()).GetProperty("isActive").GetBoolean());
    }

    [Fact]
    public async Task Staff_WhatsApp_announcement_sends_the_announcement_template()
    {
        var whatsApp = Outside.NewPhone();
        var staff = await app.AddStaffAsync("Yaaba", whatsApp: whatsApp);
        var created = await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("announcements"), new
        {
            Title = "Uniform day", Body = "Wear the school cloth on Monday.", TargetType = "SpecificStaff", StaffIds = new[] { staff.GetProperty("id").GetGuid() },
            NotifyByWhatsApp = true, NotifyByPortal = false,
        }));
        // whatsAppSent in the create response reports the dispatch; the message itself is then
        // read from the number's WhatsApp inbox.
        Assert.True(created.GetProperty("whatsAppSent").GetBoolean());

        var message = Assert.Single(await Outside.WhatsAppAsync(whatsApp));
        // WhatsApp goes out as the named template, and the greeting, title and body are searched
        // in the raw JSON of the whole template object rather than in one field.
        Assert.Equal("school_announcement", message.GetProperty("template").GetProperty("name").GetString());
        Assert.Contains("Hello Yaaba, Uniform day - Wear the school cloth on Monday.", message.GetProperty("template").GetRawText());
    }

    [Fact]
    public async Task Announcement_is_drafted_by_the_AI_from_a_rough_note()
    {
        (await app.Platform.PutAsJsonAsync("/platform/app-information", new { Key = "AiDraftingEnabled", Value = "true" })).EnsureSuccessStatusCode();
        // The tag makes the note unique, so the canned AI reply left for it belongs to this test
        // only.
        var note = $"sports day friday {app.Tag} bring water";
        // The canned reply uses "Title:" and "Body:" lines; the draft endpoint must split it into
        // the title and body fields asserted below.
        await Outside.LeaveAiReplyAsync(note, "Title: Sports Day on Friday\nBody: Sports day is this Friday. Please bring water and a cap.");

        var draft = await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("announcements/draft"), new { Prompt = note }));
        Assert.Equal("Sports Day on Friday", draft.GetProperty("title").GetString());
        Assert.Equal("Sports day is this Friday. Please bring water and a cap.", draft.GetProperty("body").GetString());
    }

    [Fact]
    public async Task Activity_feed_lists_what_was_done_and_is_marked_read()
    {
        var staff = await app.AddStaffAsync("Feed", phone: Outside.NewPhone());
        // The announcement is created inactive, and its creation must still show in the activity
        // feed.
        await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("announcements"), new
        {
            Title = "Feed check " + app.Tag, Body = "Seen in the feed.", TargetType = "SpecificStaff", StaffIds = new[] { staff.GetProperty("id").GetGuid() },
            NotifyBySms = true, NotifyByPortal = false, IsActive = false,
        }));

        var feed = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("activity?page=1&pageSize=50")));
        // Matches on the action name and on the tagged title inside the summary text, since the
        // shared feed holds entries from other tests.
        Assert.Contains(feed.GetProperty("items").EnumerateArray(), a => a.GetProperty("action").GetString() == "announcement.created" && a.GetProperty("summary").GetString()!.Contains("Feed check " + app.Tag));
        // At least one entry is unread before marking, so the drop to zero below shows that
        // mark-read took effect.
        Assert.True((await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("activity/summary")))).GetProperty("unreadCount").GetInt32() > 0);

        // mark-read takes no body and answers 204; afterwards the unread count is 0 and lastSeenAt
        // is set.
        Assert.Equal(HttpStatusCode.NoContent, (await Admin.PostAsync(app.School("activity/mark-read"), null)).StatusCode);
        var summary = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("activity/summary")));
        Assert.Equal(0, summary.GetProperty("unreadCount").GetInt32());
        Assert.NotEqual(JsonValueKind.Null, summary.GetProperty("lastSeenAt").ValueKind);
    }

    [Fact]
    public async Task Data_export_is_made_by_the_maintenance_job_and_holds_the_staff()
    {
        var staff = await app.AddStaffAsync("Exported" + app.Tag);
        // Categories is a single string naming what to export; the new request starts as Queued.
        var requested = await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("data-exports"), new { Categories = "Staff" }));
        Assert.Equal("Queued", requested.GetProperty("status").GetString());
        // A second request for the same category while the first is still queued is refused with
        // 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await Admin.PostAsJsonAsync(app.School("data-exports"), new { Categories = "Staff" })).StatusCode);

        // The export is built when the platform's maintenance job runs; that call answers 202, so
        // the result is polled.
        Assert.Equal(HttpStatusCode.Accepted, (await app.Platform.PostAsync("/platform/schools/maintenance-job/run", null)).StatusCode);
        // Polls the export list for this request's id until the status is neither Queued nor
        // Processing, then requires Ready, so any other end state fails the test.
        var export = await SchoolApp.EventuallyAsync(
            async () => (await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("data-exports")))).EnumerateArray().Single(e => e.GetProperty("id").GetGuid() == requested.GetProperty("id").GetGuid()),
            e => e.GetProperty("status").GetString() is not ("Queued" or "Processing"));
        Assert.Equal("Ready", export.GetProperty("status").GetString());
        await Outside.MailAsync(app.AdminEmail, "data export is ready");

        // The file is fetched through its proxy URL and opened as an Excel workbook from memory;
        // it must hold exactly one worksheet.
        using var workbook = new XLWorkbook(new MemoryStream(await app.DownloadAsync(export.GetProperty("fileProxyUrl").GetString()!)));
        var sheet = Assert.Single(workbook.Worksheets);
        // The new staff member's employee number and tagged name must each appear in some used
        // cell, wherever the sheet places them.
        Assert.Contains(sheet.CellsUsed(), c => c.GetString() == staff.GetProperty("employeeNumber").GetString());
        Assert.Contains(sheet.CellsUsed(), c => c.GetString() == "Exported" + app.Tag);
    }

    [Fact]
    public async Task Census_supplement_is_saved_for_the_current_year()
    {
        // Before anything is saved, the supplement is already tied to the fixture's current
        // academic year.
        var empty = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("data-exports/census-supplement")));
        Assert.Equal(app.AcademicYearId, empty.GetProperty("academicYearId").GetGuid());

        await SchoolApp.ReadAsync(await Admin.PutAsJsonAsync(app.School("data-exports/census-supplement"), new
        {
            ClassroomCount = 12, ToiletCountBoys = 4, ToiletCountGirls = 5, HasLibrary = true, HasComputerLab = false, HasElectricity = true, HasPotableWaterSource = true,
        }));
        // Reading back checks a sample of the saved fields, and that updatedBy is the signed-in
        // admin's email.
        var read = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("data-exports/census-supplement")));
        Assert.Equal(12, read.GetProperty("classroomCount").GetInt32());
        Assert.Equal(5, read.GetProperty("toiletCountGirls").GetInt32());
        Assert.True(read.GetProperty("hasLibrary").GetBoolean());
        Assert.False(read.GetProperty("hasComputerLab").GetBoolean());
        Assert.Equal(app.AdminEmail, read.GetProperty("updatedBy").GetString());
    }

    [Fact]
    public async Task School_deletion_is_requested_with_a_code_and_cancelled_from_the_public_link()
    {
        // Confirming a deletion switches the school off and signs everyone out, so this runs on a
        // school of its own.
        var schoolId = await app.AddSchoolAsync("Closing School");
        // The slug derived from the school name is the key for the public cancellation URLs below.
        var slug = app.SlugOf("Closing School");
        // Deletion codes and notices go to the school's own address built from the slug, not to
        // the head's admin address used to sign in.
        var (office, head) = ($"{slug}@school.test", app.AdminEmailOf("Closing School"));
        // The new school's admin gets a temporary password in its go-live mail, read from the text
        // after its label.
        var password = Outside.ValueAfter(await Outside.MailAsync(head, "is Live"), "Temporary password:");
        var (admin, _) = await Desk.SignInAsync(app, head, password);
        var path = $"/school/{schoolId}/deletion-requests";

        // Start only sends the code and answers 204; the schedule comes back from confirm.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.PostAsync(path + "/start", null)).StatusCode);
        var code = Outside.SixDigitCode(await Outside.MailAsync(office, "Confirm account deletion"));
        var confirmed = await SchoolApp.ReadAsync(await admin.PostAsJsonAsync(path + "/confirm", new { Code = code }));
        Assert.Equal("Pending", confirmed.GetProperty("status").GetString());
        // The deletion is scheduled about a month ahead: any time between 29 and 31 days from now
        // passes, which allows for the time the test itself takes.
        Assert.InRange(confirmed.GetProperty("scheduledDeletionAt").GetDateTimeOffset(), DateTimeOffset.UtcNow.AddDays(29), DateTimeOffset.UtcNow.AddDays(31));
        await Outside.MailAsync(office, "Deletion scheduled");
        // The platform sees the same request as pending.
        Assert.Equal("Pending", (await SchoolApp.ReadAsync(await app.Platform.GetAsync($"/platform/schools/{schoolId}/deletion-requests/current"))).GetProperty("status").GetString());
        // During the cooling-off period the school is closed to its desk.
        Assert.Equal(HttpStatusCode.Forbidden, (await app.NewClient().PostAsJsonAsync("/auth/login", new { Email = head, Password = password, SchoolApp.TurnstileToken })).StatusCode);

        // The cancellation is done from a client that never signed in, through the public slug
        // URLs.
        var visitor = app.NewClient();
        Assert.Equal(HttpStatusCode.NoContent, (await visitor.PostAsync($"/public/{slug}/deletion-requests/cancel/start", null)).StatusCode);
        var cancelCode = Outside.SixDigitCode(await Outside.MailAsync(office, "Confirm cancelling deletion"));
        Assert.Equal(HttpStatusCode.BadRequest, (await visitor.PostAsJsonAsync($"/public/{slug}/deletion-requests/cancel/confirm", new { Code = "000000" })).StatusCode);
        // The code mailed for the cancellation confirms it with 204.
        Assert.Equal(HttpStatusCode.NoContent, (await visitor.PostAsJsonAsync($"/public/{slug}/deletion-requests/cancel/confirm", new { Code = cancelCode })).StatusCode);
        await Outside.MailAsync(office, "Deletion cancelled");
        // With the request cancelled there is nothing left to cancel, so starting again is refused
        // with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await visitor.PostAsync($"/public/{slug}/deletion-requests/cancel/start", null)).StatusCode);

        (admin, _) = await Desk.SignInAsync(app, head, password);
        // Signing in works again after the cancellation, and the current request is the same
        // record as the confirmed one, now Cancelled with cancelledAt set.
        var current = await SchoolApp.ReadAsync(await admin.GetAsync(path + "/current"));
        Assert.Equal(confirmed.GetProperty("id").GetGuid(), current.GetProperty("id").GetGuid());
        Assert.Equal("Cancelled", current.GetProperty("status").GetString());
        Assert.NotEqual(JsonValueKind.Null, current.GetProperty("cancelledAt").ValueKind);
    }

    [Fact]
    public async Task School_profile_is_updated_with_a_logo()
    {
        // The profile update is multipart: text fields by part name, plus the logo file part added
        // below.
        var form = new MultipartFormDataContent
        {
            { new StringContent("Hillside School " + app.Tag), "Name" },
            { new StringContent($"office-{app.Tag}@school.test"), "Email" },
            { new StringContent("0302123456"), "Phone" },
            { new StringContent("9 Ridge Road, Accra"), "Address" },
            { new StringContent("Ever upward"), "Motto" },
        };
        // The logo part is sent with an image/png content type and a file name, as a file upload
        // under the name Logo.
        var logo = new ByteArrayContent(SchoolApp.Png);
        logo.Headers.ContentType = new("image/png");
        form.Add(logo, "Logo", "logo.png");
        await SchoolApp.ReadAsync(await Admin.PutAsync(app.School("profile"), form));

        var profile = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("profile")));
        Assert.Equal("9 Ridge Road, Accra", profile.GetProperty("address").GetString());
        Assert.Equal("Ever upward", profile.GetProperty("motto").GetString());
        Assert.Equal("0302123456", profile.GetProperty("phone").GetString());
        // The stored logo must download byte for byte equal to the uploaded PNG.
        Assert.Equal(SchoolApp.Png, await app.DownloadAsync(profile.GetProperty("logoUrl").GetString()!));
    }

    [Fact]
    public async Task Colour_fee_notification_and_report_card_settings_are_saved()
    {
        // The colours are saved and read back as the same hex strings.
        await SchoolApp.ReadAsync(await Admin.PutAsJsonAsync(app.School("settings"), new { PrimaryColor = "#1D4ED8", SecondaryColor = "#DBEAFE" }));
        var colours = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("settings")));
        Assert.Equal("#1D4ED8", colours.GetProperty("primaryColor").GetString());
        Assert.Equal("#DBEAFE", colours.GetProperty("secondaryColor").GetString());

        var notifyEmail = $"notify-{app.Tag}@school.test";
        await SchoolApp.ReadAsync(await Admin.PutAsJsonAsync(app.School("notification-settings"), new
        {
            NotificationEmail = notifyEmail, NotificationPhone = "0241231234", AttendanceAbsentSmsEnabled = true, ClassReminderPushEnabled = true, SmsLowBalanceAlertThreshold = 25,
        }));
        var notifications = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("notification-settings")));
        Assert.Equal(notifyEmail, notifications.GetProperty("notificationEmail").GetString());
        Assert.True(notifications.GetProperty("attendanceAbsentSmsEnabled").GetBoolean());
        // The absence push flag was not sent in the PUT and reads back false.
        Assert.False(notifications.GetProperty("attendanceAbsentPushEnabled").GetBoolean());
        Assert.Equal(25, notifications.GetProperty("smsLowBalanceAlertThreshold").GetInt32());

        await SchoolApp.ReadAsync(await Admin.PutAsJsonAsync(app.School("fee-settings"), new { CollectFees = true, PassCollectionFeesTaxToParent = true }));
        var fees = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("fee-settings")));
        Assert.True(fees.GetProperty("collectFees").GetBoolean());
        Assert.True(fees.GetProperty("passCollectionFeesTaxToParent").GetBoolean());
        // hasNotificationContact is checked after the notification email and phone have been saved
        // above in this same test.
        Assert.True(fees.GetProperty("hasNotificationContact").GetBoolean());

        await SchoolApp.ReadAsync(await Admin.PutAsJsonAsync(app.School("report-card-settings"), new { ShowPositionOnReportCard = true }));
        Assert.True((await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("report-card-settings")))).GetProperty("showPositionOnReportCard").GetBoolean());
    }

    [Fact]
    public async Task Admin_contact_is_changed_after_the_old_and_the_new_contact_confirm()
    {
        // The old pair is kept to check the change itself and the alerts that go to the old email
        // and phone.
        var (oldEmail, oldPhone) = await AdminContactAsync();
        var newEmail = $"new-head-{app.Tag}@school.test";
        var newPhone = Outside.NewPhone();

        // Step one: the current admin password triggers a code to the old contact.
        await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("admin-contact/old-contact/request-code"), new { CurrentPassword = SchoolApp.AdminPassword }));
        var oldMail = await Outside.MailAsync(oldEmail, "Confirm changing this school's admin contact");
        Assert.Contains("Confirm this admin contact change", Outside.Text(oldMail));
        // The old-contact mail is checked for the admin-contact wording and for the absence of
        // payroll wording.
        Assert.DoesNotContain("payroll", Outside.Text(oldMail), StringComparison.OrdinalIgnoreCase);
        // Verifying the old contact's code yields an authorization token, which the new-contact
        // request must carry.
        var authorization = await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("admin-contact/old-contact/verify"), new { Code = Outside.SixDigitCode(oldMail) }));

        // Step two needs the password again plus that token; one code then goes both to the new
        // email and by SMS to the new phone.
        await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("admin-contact/request-code"), new
        {
            CurrentPassword = SchoolApp.AdminPassword, NewEmail = newEmail, NewPhone = newPhone, AuthorizationToken = authorization.GetProperty("authorizationToken").GetString(),
        }));
        var code = Outside.SixDigitCode(await Outside.MailAsync(newEmail, "Confirm your school's new admin contact"));
        // The last SMS to the new phone carries the same six-digit code as the mail.
        Assert.Contains(code, (await Outside.SmsAsync(newPhone)).Last().GetProperty("message").GetString());
        // Confirming with that code makes the switch, so the contact read below must equal the new
        // pair.
        await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("admin-contact/confirm"), new { Code = code }));

        Assert.Equal((newEmail, newPhone), await AdminContactAsync());
        // The old email and the old phone are each told of the change.
        await Outside.MailAsync(oldEmail, "admin contact was changed");
        Assert.Contains((await Outside.SmsAsync(oldPhone)).Select(s => s.GetProperty("message").GetString()), m => m!.Contains("admin contact was just changed"));

        // The platform's identity check reaches the new contact, under the same heading.
        (await app.Platform.PostAsync($"/platform/schools/{app.SchoolId}/verify-identity/request-code", null)).EnsureSuccessStatusCode();
        Assert.Contains("Confirm this admin contact change", Outside.Text(await Outside.MailAsync(newEmail, "Confirm changing this school's admin contact")));
    }

    [Fact]
    public async Task Desk_push_device_gets_the_announcement_receipt_until_it_is_removed()
    {
        // A device token made unique with a Guid registers this desk device for push, and the
        // label is echoed back.
        var device = await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync("/school/push-devices", new { FcmToken = "fcm-" + Guid.NewGuid(), Platform = "iOS", DeviceLabel = "Office iPad" }));
        Assert.Equal("Office iPad", device.GetProperty("deviceLabel").GetString());
        // The receipt is pushed while the announcement is made, through the FirebaseAdmin stand-in, which logs each send.
        int Receipts() => Regex.Count(app.Log, Regex.Escape("\"Type\":\"announcement_sent\",\"TokenCount\":1,\"SuccessCount\":1,"));
        // AnnounceAsync sends only a title and a body and leaves every other announcement field
        // unset.
        async Task AnnounceAsync(string title) => await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("announcements"), new { Title = title, Body = "For the office." }));
        // Counting before and after, rather than from zero, keeps earlier log entries from other
        // tests out of the comparison.
        var before = Receipts();

        await AnnounceAsync("Pushed " + app.Tag);
        // One registered token gives one receipt, so the count rises by exactly one.
        Assert.Equal(before + 1, Receipts());

        Assert.Equal(HttpStatusCode.NoContent, (await Admin.DeleteAsync($"/school/push-devices/{SchoolApp.Id(device)}")).StatusCode);
        await AnnounceAsync("Not pushed " + app.Tag);
        // After the device is deleted, a second announcement adds no matching log line, so the
        // count stays at before + 1.
        Assert.Equal(before + 1, Receipts());
    }

    [Fact]
    public async Task Help_articles_are_listed_from_the_help_content()
    {
        // Exactly one help article exists; its title and opening text are checked.
        var article = Assert.Single((await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("support/faq")))).EnumerateArray());
        Assert.Equal("Getting started", article.GetProperty("title").GetString());
        Assert.StartsWith("Set up a new school in this order:", article.GetProperty("body").GetString());
    }

    [Fact]
    public async Task Support_assistant_answers_and_keeps_the_conversation_until_it_is_deleted()
    {
        (await app.Platform.PutAsJsonAsync("/platform/app-information", new { Key = "SupportCopilotEnabled", Value = "true" })).EnsureSuccessStatusCode();
        var question = $"How do I add a term {app.Tag}?";
        // The tag keeps the question unique, so the canned reply answers only this test's
        // question.
        await Outside.LeaveAiReplyAsync(question, "Open Academic years, pick the year and add the term.");

        // The answer comes back with the id of a new conversation, which the rest of the test uses
        // in its path.
        var asked = await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("support/ask"), new { Question = question }));
        Assert.Equal("Open Academic years, pick the year and add the term.", asked.GetProperty("answer").GetString());
        var path = app.School($"support/conversations/{asked.GetProperty("conversationId").GetGuid()}");
        var conversation = await SchoolApp.ReadAsync(await Admin.GetAsync(path));
        // The question becomes the conversation's title.
        Assert.Equal(question, conversation.GetProperty("title").GetString());
        // The stored messages are the question (not from the assistant) and then the answer, in
        // that order.
        Assert.Equal([(false, question), (true, "Open Academic years, pick the year and add the term.")],
            conversation.GetProperty("messages").EnumerateArray().Select(m => (m.GetProperty("isAssistant").GetBoolean(), m.GetProperty("content").GetString())));

        // Renaming is a PATCH that answers 204, and the new title shows in the conversation list.
        Assert.Equal(HttpStatusCode.NoContent, (await Admin.PatchAsJsonAsync(path, new { Title = "Terms " + app.Tag })).StatusCode);
        var listed = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("support/conversations")));
        Assert.Equal("Terms " + app.Tag, listed.EnumerateArray().Single(c => c.GetProperty("id").GetGuid() == asked.GetProperty("conversationId").GetGuid()).GetProperty("title").GetString());

        Assert.Equal(HttpStatusCode.NoContent, (await Admin.DeleteAsync(path)).StatusCode);
        // Once deleted, the conversation answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await Admin.GetAsync(path)).StatusCode);
    }

    [Fact]
    public async Task Status_page_shows_the_platforms_incident_and_mails_the_subscribed_admin_its_updates()
    {
        // The platform first adds a status component and an incident on it, with tagged names used
        // to find them in the shared status page.
        var component = await SchoolApp.ReadAsync(await app.Platform.PostAsJsonAsync("/platform/status-page/components", new { Name = "Gradebook " + app.Tag, DisplayOrder = 1 }));
        var title = "Slow gradebook " + app.Tag;
        var incident = await SchoolApp.ReadAsync(await app.Platform.PostAsJsonAsync("/platform/status-page/incidents",
            new { Title = title, Impact = "Minor", InitialMessage = "Looking into it", InitialStatus = "Investigating", ComponentIds = new[] { SchoolApp.Id(component) } }));

        var status = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("status")));
        Assert.Contains(status.GetProperty("components").EnumerateArray(), c => c.GetProperty("name").GetString() == "Gradebook " + app.Tag);
        // Single requires exactly one active incident with this title, and it must name only the
        // tagged component as affected.
        var shown = status.GetProperty("activeIncidents").EnumerateArray().Single(i => i.GetProperty("title").GetString() == title);
        Assert.Equal("Gradebook " + app.Tag, Assert.Single(shown.GetProperty("affectedComponentNames").EnumerateArray()).GetString());

        var subscription = app.School("status/subscription");
        // POST subscribes the admin and returns subscribed true; the GET confirms that it was
        // stored.
        Assert.True((await SchoolApp.ReadAsync(await Admin.PostAsync(subscription, null))).GetProperty("subscribed").GetBoolean());
        Assert.True((await SchoolApp.ReadAsync(await Admin.GetAsync(subscription))).GetProperty("subscribed").GetBoolean());
        // An update from the platform mails the subscriber; the subject carries the incident title
        // with the new status in parentheses, and the body carries the update text.
        await SchoolApp.ReadAsync(await app.Platform.PostAsJsonAsync($"/platform/status-page/incidents/{SchoolApp.Id(incident)}/updates", new { Body = "Found the cause", Status = "Identified" }));
        Assert.Contains("Found the cause", Outside.Text(await Outside.MailAsync(app.AdminEmail, $"Renvovex status: {title} (Identified)")));

        // DELETE unsubscribes, and the GET confirms it.
        Assert.False((await SchoolApp.ReadAsync(await Admin.DeleteAsync(subscription))).GetProperty("subscribed").GetBoolean());
        Assert.False((await SchoolApp.ReadAsync(await Admin.GetAsync(subscription))).GetProperty("subscribed").GetBoolean());
    }

    [Fact]
    public async Task Walk_in_visitor_is_checked_in_with_a_photo_and_checked_out_once()
    {
        // SchoolApp.Form is given the visitor fields and the PNG, and the PNG comes back through
        // photoUrl below.
        var form = SchoolApp.Form(new() { ["VisitorName"] = "Kojo Asante " + app.Tag, ["VisitorPhone"] = "0201112222", ["Purpose"] = "Meeting the head" }, SchoolApp.Png);
        var entry = await SchoolApp.ReadAsync(await Admin.PostAsync(app.School("visitor-log/check-in-visitor"), form));
        Assert.Equal("Visitor", entry.GetProperty("entryType").GetString());
        Assert.Equal(SchoolApp.Png, await app.DownloadAsync(entry.GetProperty("photoUrl").GetString()!));
        // LogAsync reads up to 100 entries with an extra query (empty, or starting with &) and
        // keeps only this visitor's entry, so each result has zero or one element.
        async Task<JsonElement[]> LogAsync(string query) =>
            [.. (await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("visitor-log?pageSize=100" + query)))).GetProperty("items").EnumerateArray().Where(e => e.GetProperty("id").GetGuid() == SchoolApp.Id(entry))];
        var open = Assert.Single(await LogAsync("&onlyOpen=true"));
        Assert.Equal("Meeting the head", open.GetProperty("purpose").GetString());
        // checkedInBy is the email of the admin who checked the visitor in.
        Assert.Equal(app.AdminEmail, open.GetProperty("checkedInBy").GetString());

        var checkOut = app.School($"visitor-log/{SchoolApp.Id(entry)}/check-out");
        // The first check-out stamps checkedOutAt.
        var left = await SchoolApp.ReadAsync(await Admin.PostAsync(checkOut, null));
        Assert.NotEqual(JsonValueKind.Null, left.GetProperty("checkedOutAt").ValueKind);
        // A second check-out of the same entry is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await Admin.PostAsync(checkOut, null)).StatusCode);
        // Once checked out, the entry leaves the onlyOpen list but stays in the full log with its
        // checkout time.
        Assert.Empty(await LogAsync("&onlyOpen=true"));
        Assert.NotEqual(JsonValueKind.Null, Assert.Single(await LogAsync("")).GetProperty("checkedOutAt").ValueKind);
    }

    [Fact]
    public async Task Admissions_from_the_public_form_are_accepted_as_a_student_or_rejected()
    {
        // The applicants ask for a class made for this test, so the listing can be checked for its
        // tagged name.
        var classId = await app.AddClassAsync("Basic 4 " + app.Tag);
        // ApplyAsync posts the public admission form from a fresh client to the school's slug and
        // returns the reference number from the response.
        async Task<string> ApplyAsync(string firstName, string parentPhone) =>
            (await SchoolApp.ReadAsync(await app.NewClient().PostAsJsonAsync($"/public/hillside-{app.Tag}/admissions", new
            {
                FirstName = firstName, LastName = "Owusu", DateOfBirth = "2018-05-04", Gender = "Male", DesiredClassRoomId = classId,
                ParentName = "Yaw Owusu", ParentPhone = parentPhone, ParentRelationship = "Father", Address = "9 Palm Street, Accra",
            }))).GetProperty("referenceNumber").GetString()!;
        var (nana, kofi) = (await ApplyAsync("Nana", Outside.NewPhone()), await ApplyAsync("Kofi", Outside.NewPhone()));

        var listed = (await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("admissions?pageSize=100")))).GetProperty("items").EnumerateArray().ToList();
        // IdOf finds the listed application by its reference number and passes it to SchoolApp.Id.
        Guid IdOf(string reference) => SchoolApp.Id(listed.Single(a => a.GetProperty("referenceNumber").GetString() == reference));
        // Every listed application is still Submitted at this point.
        Assert.All(listed, a => Assert.Equal("Submitted", a.GetProperty("status").GetString()));
        Assert.Equal("Basic 4 " + app.Tag, listed.Single(a => a.GetProperty("referenceNumber").GetString() == nana).GetProperty("desiredClassName").GetString());
        async Task<int> PendingAsync() => (await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("admissions/pending-count")))).GetProperty("count").GetInt32();
        // The pending count is 2 here and 0 after one accept and one reject, so these two must be
        // the only submitted applications in the school while the test runs.
        Assert.Equal(2, await PendingAsync());

        // Accepting with notes turns the application into a student, whose id comes back as
        // convertedStudentId.
        var accepted = await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School($"admissions/{IdOf(nana)}/accept"), new { Notes = "Welcome" }));
        Assert.Equal("Accepted", accepted.GetProperty("status").GetString());
        var student = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School($"students/{accepted.GetProperty("convertedStudentId").GetGuid()}/profile")));
        // The new student keeps the applicant's first name and is placed in the desired class.
        Assert.Equal(("Nana", classId), (student.GetProperty("firstName").GetString(), student.GetProperty("currentClassId").GetGuid()));
        var rejected = await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School($"admissions/{IdOf(kofi)}/reject"), new { Notes = "Class is full" }));
        // Rejecting stores the notes as adminNotes.
        Assert.Equal(("Rejected", "Class is full"), (rejected.GetProperty("status").GetString(), rejected.GetProperty("adminNotes").GetString()));
        Assert.Equal(0, await PendingAsync());
    }

    [Fact]
    public async Task Setup_templates_are_the_ones_the_platform_made()
    {
        // Subject templates are compared as (name, code, isCore) tuples in sequence, so both the
        // entries and the order the endpoint returns them in must match.
        var subjects = (await SchoolApp.ReadAsync(await Admin.GetAsync("/setup/subjects"))).EnumerateArray()
            .Select(t => (t.GetProperty("name").GetString(), t.GetProperty("code").GetString(), t.GetProperty("isCore").GetBoolean()));
        Assert.Equal([("English Language", "ENG", true), ("Mathematics", "MATH", true)], subjects);

        // The grading template named Standard must list its scales from the highest minimum score
        // down to 0, each with its grade and remark.
        var standard = (await SchoolApp.ReadAsync(await Admin.GetAsync("/setup/grading"))).EnumerateArray().Single(g => g.GetProperty("name").GetString() == "Standard");
        Assert.Equal([("A", 80m, "Excellent"), ("B", 60m, "Good"), ("C", 40m, "Credit"), ("F", 0m, "Fail")], standard.GetProperty("scales").EnumerateArray()
            .Select(s => (s.GetProperty("grade").GetString(), s.GetProperty("minScore").GetDecimal(), s.GetProperty("remark").GetString())));
    }
}

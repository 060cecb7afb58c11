/*
 * End-to-end tests of the parent-facing side of the school system, run over HTTP and SignalR
 * against the app. ParentApp builds on the portal fixture. It adds a student to the fixture class
 * and adds a parent with password sign-in linked to her. It signs that parent in from a browser,
 * sets the school's assessment weights and fee collection, and offers helpers that create bills
 * and stock and look up enrollments and push devices. Through IClassFixture, xUnit gives every
 * test in ParentAppTests the same ParentApp instance, so all tests share its school, student and
 * signed-in clients. Tests that need isolation create their own students, parents, classes or
 * school; each test sets data up through Admin and reads it back as the parent.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Channels;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using static RennoRex.Tests.SchoolApp;

namespace RennoRex.Tests.Public;

/// <summary>
/// The school with a student (Efua) in its class and her father added by the school with password
/// sign-in, signed in to the parent app from a browser.
/// </summary>
public class ParentApp : PortalApp
{
    /// <summary>
    /// The fixture student's id, set once in InitializeAsync and read by every test that works on
    /// her.
    /// </summary>
    public Guid StudentId { get; private set; }
    /// <summary>
    /// Generated when the fixture is built, so it is known before InitializeAsync runs. It is both
    /// the sign-in phone and part of the mail address the login mail is looked up by.
    /// </summary>
    public string ParentPhone { get; } = Outside.NewPhone();
    public Guid ParentId { get; private set; }
    /// <summary>
    /// Empty until InitializeAsync stores the password returned when the school adds the parent;
    /// tests sign in again with it.
    /// </summary>
    public string ParentPassword { get; private set; } = "";
    /// <summary>
    /// Null until InitializeAsync assigns the browser-signed-in client; any test touching it before
    /// setup would get a null reference.
    /// </summary>
    public HttpClient Parent { get; private set; } = null!;

    /// <summary>A read of the parent app for Efua, e.g. Read("billing") → /parentapp/{id}/billing.</summary>
    public string Read(string path) => $"/parentapp/{StudentId}/{path}";

    /// <summary>
    /// The order matters: the student must exist before the parent can be linked to her, and the
    /// parent must exist before the returned password can be used to sign in. The school settings
    /// come last and do not depend on the parent.
    /// </summary>
    public override async Task InitializeAsync()
    {
        // The base setup runs first, because everything below uses ClassId, Admin and School.
        await base.InitializeAsync();
        StudentId = Id(await AddStudentAsync(ClassId, "Efua"));
        var (parent, password) = await AddParentAsync(ParentPhone, [StudentId]);
        (ParentId, ParentPassword) = (Id(parent), password);
        // This is the browser sign-in, the same path as the first test's cookie check; the
        // returned client is kept for the parent reads in the tests.
        Parent = await ParentSignInAsync(ParentPhone, ParentPassword);
        // These weights bound the class-work and exam entries the scores test posts: 25 of 30 and
        // 60 of 70.
        await ReadAsync(await Admin.PutAsJsonAsync(School("assessment-weight"), new { ClassScore = 30, ExamScore = 70 }));
        // With CollectFees on, the billing test expects canPayOnline to be true.
        await ReadAsync(await Admin.PutAsJsonAsync(School("fee-settings"), new { CollectFees = true, PassCollectionFeesTaxToParent = false }));
    }

    /// <summary>
    /// Finds a student's enrollment by reading the admin roster for the fixture class, first
    /// subject and first term. Score and attendance entries are keyed by enrollment, not by
    /// student.
    /// </summary>
    public async Task<Guid> EnrollmentIdAsync(Guid studentId)
    {
        // A page size of 100 must cover every student in the class, including those other tests
        // add; a student on a later page would make Single below throw.
        var roster = await ReadAsync(await Admin.GetAsync(School(
            $"assessments/roster?academicYearId={AcademicYearId}&classRoomId={ClassId}&subjectId={SubjectIds[0]}&termId={TermIds[0]}&pageSize=100")));
        // Single throws if the student is absent from the roster or listed twice, so a student
        // outside ClassId cannot be looked up here.
        return roster.GetProperty("students").GetProperty("items").EnumerateArray()
            .Single(s => s.GetProperty("studentId").GetGuid() == studentId).GetProperty("enrollmentId").GetGuid();
    }

    /// <summary>A fee charged to the class for term 1; returns Efua's bill.</summary>
    public async Task<(string Category, Guid BillId)> BillAsync(string category, decimal amount)
    {
        // The fixture's Tag is appended to the category name, and the returned name carries it,
        // because BillRowAsync matches the parent's bill rows on this exact suffixed name.
        category = $"{category} {Tag}";
        // The category is created first because the fee template refers to it by id.
        var categoryId = (await ReadAsync(await Admin.PostAsJsonAsync(School("fee-categories"), new { Name = category }))).GetProperty("id").GetGuid();
        // The template charges the amount to the whole class for the first term, which produces a
        // bill for each student in the class, the fixture student among them.
        await ReadAsync(await Admin.PostAsJsonAsync(School("fee-templates"),
            new { FeeCategoryId = categoryId, AcademicYearId, TermId = TermIds[0], Amount = amount, ClassRoomIds = new[] { ClassId } }));
        // The bill id comes from the parent's own billing read, so the bill must already be
        // visible to the parent when the template post returns.
        return (category, (await BillRowAsync(category)).GetProperty("id").GetGuid());
    }

    /// <summary>Efua's bill for a fee, as the parent app shows it.</summary>
    public async Task<JsonElement> BillRowAsync(string category) =>
        (await ReadAsync(await Parent.GetAsync(Read("billing?pageSize=50")))).GetProperty("bills").GetProperty("items").EnumerateArray()
            .Single(b => b.GetProperty("feeCategoryName").GetString() == category);

    /// <summary>An item in the school store room with one variant of <paramref name="quantity"/> units.</summary>
    public async Task<(Guid ItemId, Guid VariantId)> StockAsync(string name, int quantity)
    {
        // Each call creates a new category, item and single variant. The variant's starting
        // QuantityOnHand is the quantity given, for example 10, which the dispersal test reduces
        // to 8.
        var categoryId = (await ReadAsync(await Admin.PostAsJsonAsync(School("inventory/categories"), new { Name = $"{name} stock" }))).GetProperty("id").GetGuid();
        var itemId = (await ReadAsync(await Admin.PostAsJsonAsync(School("inventory/items"), new { CategoryId = categoryId, Name = name, UnitOfMeasure = "piece" }))).GetProperty("id").GetGuid();
        // Only the variant id and the item id are returned; the listing and dispersal endpoints
        // need both.
        var variant = await ReadAsync(await Admin.PostAsJsonAsync(School($"inventory/items/{itemId}/variants"), new { Label = "Standard", Size = "M", QuantityOnHand = quantity }));
        return (itemId, variant.GetProperty("id").GetGuid());
    }

    /// <summary>
    /// Reads the device row straight from the database, untracked, so the answer reflects what the
    /// API stored. It is true only when the row is tied to a parent and active. SingleAsync throws
    /// when no row has the token, so a false result means the row is still there but inactive or
    /// unlinked.
    /// </summary>
    public Task<bool> PushDeviceActiveAsync(string fcmToken) =>
        DbAsync(async db => await db.PushDevices.AsNoTracking().SingleAsync(d => d.FcmToken == fcmToken) is { ParentId: not null, IsActive: true });
}

/// <summary>
/// Every test receives the same ParentApp. Assertions on shared data pick rows by id or name, or
/// use lower bounds, rather than counting everything.
/// </summary>
public class ParentAppTests(ParentApp app) : IClassFixture<ParentApp>
{
    /// <summary>
    /// The body shape posted to the password-login endpoint.
    /// </summary>
    private static object Login(string phone, string password) => new { PhoneNumber = phone, Password = password };

    [Fact]
    public async Task School_adds_a_parent_whose_mail_gives_the_phone_number_and_password_to_sign_in_with()
    {
        // Runs of whitespace in the mail text are collapsed to single spaces. Line breaks between
        // "Phone number", the number, "Password" and the password then match the one-line string
        // asserted below.
        var mail = Regex.Replace(Outside.Text(await Outside.MailAsync($"parent-{app.ParentPhone}-{app.Tag}@home.test", "parent portal login")), @"\s+", " ");
        Assert.Contains($"Phone number: {app.ParentPhone} Password: {app.ParentPassword}", mail);

        var parent = await ReadAsync(await app.Admin.GetAsync(app.School($"parents/{app.ParentId}")));
        // The parent record holds exactly one linked student, and it is the fixture student.
        Assert.Equal(app.StudentId, Assert.Single(parent.GetProperty("students").EnumerateArray()).GetProperty("studentId").GetGuid());
        // The fixture signed in with exactly what the mail gave.
        Assert.Equal(app.ParentId, (await ReadAsync(await app.Parent.GetAsync("/parent/auth/me"))).GetProperty("id").GetGuid());
    }

    [Fact]
    public async Task Parent_signs_in_with_phone_and_password_from_a_browser_and_from_the_mobile_app_and_refreshes()
    {
        // A fresh client with a wrong password gets 401, not a validation error.
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.NewClient().PostAsJsonAsync("/parent/auth/password-login", Login(app.ParentPhone, "not-the-password"))).StatusCode);

        var browser = app.NewClient();
        var login = await browser.PostAsJsonAsync("/parent/auth/password-login", Login(app.ParentPhone, app.ParentPassword));
        var body = await ReadAsync(login);
        // The browser sign-in must set the portal session cookie.
        Assert.Contains(login.Headers.GetValues("Set-Cookie"), c => c.StartsWith("renvovex.portal="));
        // The browser login returns no token object in its body, so the browser session rests on
        // the cookie alone.
        Assert.NotEqual(JsonValueKind.Object, body.GetProperty("tokens").ValueKind);
        // This read carries only the cookie set by the login above, so it shows that the cookie
        // signs the client in.
        var me = await ReadAsync(await browser.GetAsync("/parent/auth/me"));
        Assert.Equal(app.ParentPhone, me.GetProperty("phoneNumber").GetString());
        Assert.Equal("Efua", Assert.Single(me.GetProperty("students").EnumerateArray()).GetProperty("firstName").GetString());

        // The mobile path returns tokens as well as a client that carries them.
        var (mobile, tokens) = await app.ParentMobileSignInAsync(app.ParentPhone, app.ParentPassword);
        Assert.Equal(app.ParentId, (await ReadAsync(await mobile.GetAsync("/parent/auth/me"))).GetProperty("id").GetGuid());

        // A fresh client with no cookie or bearer header sends only the refresh token, so the
        // refresh works from the token alone.
        var refreshed = await ReadAsync(await app.NewClient().PostAsJsonAsync("/parent/auth/refresh", new { RefreshToken = tokens.GetProperty("refreshToken").GetString() }));
        var renewed = app.NewClient();
        // The new access token is used as a bearer header on yet another fresh client to prove it
        // signs in on its own.
        renewed.DefaultRequestHeaders.Authorization = new("Bearer", refreshed.GetProperty("accessToken").GetString());
        Assert.Equal(app.ParentId, (await ReadAsync(await renewed.GetAsync("/parent/auth/me"))).GetProperty("id").GetGuid());
        // Refreshing must rotate the refresh token rather than hand back the one sent.
        Assert.NotEqual(tokens.GetProperty("refreshToken").GetString(), refreshed.GetProperty("refreshToken").GetString());
    }

    [Fact]
    public async Task Parent_signs_in_on_their_schools_portal_until_the_platform_deactivates_the_school()
    {
        // Deactivating the shared fixture school would make the sign-ins in other tests fail, so
        // this test builds its own school, class, student and parent.
        var (school, _, admin) = await app.AddSchoolWithAdminAsync("Riverside");
        await SetUpSchoolAsync(admin, school);
        var child = Id(await app.AddStudentAsync(await app.AddClassAsync("River class", at: (admin, school)), "Kofi", at: (admin, school)));
        var (phone, email) = (Outside.NewPhone(), $"river-{app.Tag}@home.test");
        // EnablePasswordLogin is what makes the school mail a password that can be read back
        // below.
        await ReadAsync(await admin.PostAsJsonAsync($"/school/{school}/parents", new { Name = "Yaa Owusu", PhoneNumber = phone, Email = email, Relationship = "Mother", StudentIds = new[] { child }, EnablePasswordLogin = true }));
        var password = Outside.ValueAfter(await Outside.MailAsync(email, "parent portal login"), "Password:");
        Task<HttpResponseMessage> SignInOnPortalAsync()
        {
            var portal = app.NewClient();
            // The request goes to the school's own host under localhost, built from the school
            // name by SlugOf. The sign-in is resolved against the school that host belongs to.
            portal.BaseAddress = new Uri($"https://{app.SlugOf("Riverside")}.localhost");
            return portal.PostAsJsonAsync("/parent/auth/password-login", Login(phone, password));
        }

        // The same request gives 200 before the school is deactivated and 401 after, so the only
        // change is the platform status switch.
        Assert.Equal(HttpStatusCode.OK, (await SignInOnPortalAsync()).StatusCode);
        await ReadAsync(await app.Platform.PutAsJsonAsync($"/platform/schools/{school}/status", new { IsActive = false }));
        Assert.Equal(HttpStatusCode.Unauthorized, (await SignInOnPortalAsync()).StatusCode);
    }

    [Fact]
    public async Task Parent_without_a_password_signs_in_with_a_code_texted_to_their_phone()
    {
        var phone = Outside.NewPhone();
        // No EnablePasswordLogin here, so this parent has no password and must sign in with a
        // texted code.
        await ReadAsync(await app.Admin.PostAsJsonAsync(app.School("parents"), new { Name = "Abena Mensah", PhoneNumber = phone, Relationship = "Mother", StudentIds = new[] { app.StudentId } }));
        var client = app.NewClient();

        // For a phone with no password, login-start itself sends the code and answers OtpSent.
        var start = await ReadAsync(await client.PostAsJsonAsync("/parent/auth/login-start", new { PhoneNumber = phone, TurnstileToken }));
        Assert.Equal("OtpSent", start.GetProperty("outcome").GetString());
        // One code per 90 seconds.
        Assert.Equal(HttpStatusCode.TooManyRequests, (await client.PostAsJsonAsync("/parent/auth/request-otp", new { PhoneNumber = phone, TurnstileToken })).StatusCode);

        // The code used below is the one sent by login-start; the refused second request sent
        // none.
        var code = await Outside.CodeTextedToAsync(phone);
        // Verifying the code signs the same client in, which the following read without any token
        // shows.
        var signedIn = await ReadAsync(await client.PostAsJsonAsync("/parent/auth/verify-otp", new { PhoneNumber = phone, Code = code }));
        Assert.Equal("Abena Mensah", signedIn.GetProperty("name").GetString());
        Assert.Equal(phone, (await ReadAsync(await client.GetAsync("/parent/auth/me"))).GetProperty("phoneNumber").GetString());

        // The fixture parent has a password, so login-start for that phone answers
        // PasswordRequired instead of texting a code.
        var withPassword = await ReadAsync(await app.NewClient().PostAsJsonAsync("/parent/auth/login-start", new { PhoneNumber = app.ParentPhone, TurnstileToken }));
        Assert.Equal("PasswordRequired", withPassword.GetProperty("outcome").GetString());
    }

    [Fact]
    public async Task Parent_claims_a_student_with_the_admission_number_and_the_contact_phone_the_school_holds()
    {
        var motherPhone = Outside.NewPhone();
        // The mother's name and phone are stored as student fields, so no parent account exists
        // for this phone yet; the claim creates it.
        var student = await app.AddStudentAsync(app.ClassId, "Kojo", fields: new() { ["MotherName"] = "Akosua Mensah", ["MotherNumber"] = motherPhone });
        var (studentId, admissionNumber) = (Id(student), student.GetProperty("admissionNumber").GetString()!);
        var client = app.NewClient();

        // The code is texted to the phone given, and only because it matches the contact phone on
        // file for that admission number.
        await ReadAsync(await client.PostAsJsonAsync("/parent/auth/claim/request-otp", new { AdmissionNumber = admissionNumber, PhoneNumber = motherPhone }));
        var code = await Outside.CodeTextedToAsync(motherPhone);
        // A valid code paired with a phone other than the one it was sent to is refused with 401.
        var otherPhone = await client.PostAsJsonAsync("/parent/auth/claim/verify-otp", new { AdmissionNumber = admissionNumber, PhoneNumber = Outside.NewPhone(), Code = code });
        Assert.Equal(HttpStatusCode.Unauthorized, otherPhone.StatusCode);

        // The same code still works afterwards with the right phone, so the failed attempt did not
        // use it up.
        var me = await ReadAsync(await client.PostAsJsonAsync("/parent/auth/claim/verify-otp", new { AdmissionNumber = admissionNumber, PhoneNumber = motherPhone, Code = code }));
        Assert.Equal("Akosua Mensah", me.GetProperty("name").GetString());
        var child = Assert.Single(me.GetProperty("students").EnumerateArray());
        Assert.Equal(studentId, child.GetProperty("studentId").GetGuid());
        // The relationship comes from the field the phone was stored under: MotherNumber gives
        // "Mother".
        Assert.Equal("Mother", child.GetProperty("relationship").GetString());
        // The school's alert mail about the new link is looked up by its subject.
        await Outside.MailAsync($"alerts-{app.Tag}@school.test", "Parent portal: Akosua Mensah linked to Kojo Mensah");

        // A parent the school deactivated is refused here as at the phone sign-in.
        var fatherPhone = Outside.NewPhone();
        var yaw = await app.AddStudentAsync(app.ClassId, "Yaw", fields: new() { ["FatherName"] = "Kwame Mensah", ["FatherNumber"] = fatherPhone });
        // Here a parent account already exists for the father's phone, and it is deactivated
        // before the claim.
        var (father, _) = await app.AddParentAsync(fatherPhone, [Id(yaw)]);
        await ReadAsync(await app.Admin.PostAsync(app.School($"parents/{Id(father)}/deactivate"), null));
        var claim = new { AdmissionNumber = yaw.GetProperty("admissionNumber").GetString(), PhoneNumber = fatherPhone };
        await ReadAsync(await client.PostAsJsonAsync("/parent/auth/claim/request-otp", claim));
        // The request still sends a code, but verifying it from a fresh client gives 401 for the
        // deactivated parent.
        var deactivated = await app.NewClient().PostAsJsonAsync("/parent/auth/claim/verify-otp", new { claim.AdmissionNumber, claim.PhoneNumber, Code = await Outside.CodeTextedToAsync(fatherPhone, "verification code") });
        Assert.Equal(HttpStatusCode.Unauthorized, deactivated.StatusCode);
    }

    [Fact]
    public async Task Parent_changes_disables_and_sets_the_password_they_sign_in_with()
    {
        var phone = Outside.NewPhone();
        // A separate parent is used so that changing and disabling its password leaves the fixture
        // parent's sign-in untouched.
        var (_, password) = await app.AddParentAsync(phone, [app.StudentId]);
        var parent = await app.ParentSignInAsync(phone, password);

        // A wrong current password gives 400 rather than 401, and the session stays signed in for
        // the calls that follow.
        var wrongCurrent = await parent.PostAsJsonAsync("/parent/account/password/change", new { CurrentPassword = "not-it", NewPassword = "Garden#2026", ConfirmPassword = "Garden#2026" });
        Assert.Equal(HttpStatusCode.BadRequest, wrongCurrent.StatusCode);
        await ReadAsync(await parent.PostAsJsonAsync("/parent/account/password/change", new { CurrentPassword = password, NewPassword = "Garden#2026", ConfirmPassword = "Garden#2026" }));
        // After the change, the old password is refused and the new one is accepted.
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.NewClient().PostAsJsonAsync("/parent/auth/password-login", Login(phone, password))).StatusCode);
        await app.ParentSignInAsync(phone, "Garden#2026");

        // Disabling the password needs no body. Afterwards the password is refused, and
        // login-start falls back to texting a code, as for a parent who never had one.
        await ReadAsync(await parent.PostAsync("/parent/account/password/disable", null));
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.NewClient().PostAsJsonAsync("/parent/auth/password-login", Login(phone, "Garden#2026"))).StatusCode);
        var start = await ReadAsync(await app.NewClient().PostAsJsonAsync("/parent/auth/login-start", new { PhoneNumber = phone, TurnstileToken }));
        Assert.Equal("OtpSent", start.GetProperty("outcome").GetString());

        // Setting a password needs no current password, because there is none after disabling.
        await ReadAsync(await parent.PostAsJsonAsync("/parent/account/password/set", new { NewPassword = "River#2027", ConfirmPassword = "River#2027" }));
        await app.ParentSignInAsync(phone, "River#2027");
    }

    [Fact]
    public async Task Parent_registers_and_removes_a_push_device()
    {
        // A fresh token per run keeps the lookup by token down to this device's row.
        var token = "fcm-" + Guid.NewGuid();
        var device = await ReadAsync(await app.Parent.PostAsJsonAsync("/parent/push-devices", new { FcmToken = token, Platform = "Android", DeviceLabel = "Pixel 8" }));
        // Registration ties the row to the signed-in parent and marks it active.
        Assert.True(await app.PushDeviceActiveAsync(token));

        await ReadAsync(await app.Parent.DeleteAsync($"/parent/push-devices/{device.GetProperty("id").GetGuid()}"));
        // After removal the row still exists, since the lookup would throw otherwise, but it is no
        // longer active or linked.
        Assert.False(await app.PushDeviceActiveAsync(token));
        // Removing an id the parent has no device under gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await app.Parent.DeleteAsync($"/parent/push-devices/{Guid.NewGuid()}")).StatusCode);
    }

    [Fact]
    public async Task Parent_app_reads_answer_empty_for_a_new_student_and_refuse_a_student_not_linked_to_the_parent()
    {
        // A new student in a new class that takes all the fixture subjects. Shared-fixture data
        // cannot leak into her reads, so every read can be expected empty.
        var studentId = Id(await app.AddStudentAsync(await app.AddClassAsync($"Basic 2 {app.Tag}", [.. app.SubjectIds]), "Yaa"));
        var phone = Outside.NewPhone();
        var (_, password) = await app.AddParentAsync(phone, [studentId]);
        var parent = await app.ParentSignInAsync(phone, password);
        var term = app.TermIds[0];
        // Every read here goes through this student's path with this parent's client.
        async Task<JsonElement> Get(string path) => await ReadAsync(await parent.GetAsync($"/parentapp/{studentId}/{path}"));
        // The asserts below address these reads by index, so inserting or reordering entries
        // shifts which assertion checks which read. The refusal loop at the end covers all of
        // them.
        string[] reads =
        [
            "academic-years", $"terms?academicYearId={app.AcademicYearId}", $"assessments?termId={term}", $"report-card?termId={term}",
            "billing", "bills/download", "certificates", "attendance/recent", $"attendance/day?date={DateTime.UtcNow:yyyy-MM-dd}",
            "announcements", "announcements/page", "announcements/unread-count", "exam-candidate", "visitor-log",
            "inventory-dispersals", "inventory/store", "inventory/orders", $"timetable?termId={term}", "pickup-persons",
        ];

        // The school has exactly one academic year, the fixture's.
        Assert.Equal(app.AcademicYearId, Assert.Single((await Get(reads[0])).EnumerateArray()).GetProperty("id").GetGuid());
        // The fixture year has exactly three terms, named and ordered as shown.
        Assert.Equal(["Term 1", "Term 2", "Term 3"], (await Get(reads[1])).EnumerateArray().Select(t => t.GetProperty("name").GetString()));
        var assessments = await Get(reads[2]);
        Assert.Empty(assessments.GetProperty("assessments").EnumerateArray());
        // With no scores, the remark is JSON null rather than missing or empty.
        Assert.Equal(JsonValueKind.Null, assessments.GetProperty("remark").ValueKind);
        // The report card is still produced with no scores, and the PDF carries the student's full
        // name.
        Assert.Contains("Yaa Mensah", await PdfTextAsync(await app.DownloadAsync((await Get(reads[3])).GetProperty("downloadUrl").GetString()!)), StringComparison.OrdinalIgnoreCase);
        var billing = await Get(reads[4]);
        // The total billed is 0 because the new class has no fee templates; bills from BillAsync
        // go to the fixture class only.
        Assert.Equal(0m, billing.GetProperty("totalBilled").GetDecimal());
        Assert.Empty(billing.GetProperty("bills").GetProperty("items").EnumerateArray());
        // The statement PDF is likewise produced for an empty account.
        Assert.Contains("Yaa Mensah", await PdfTextAsync(await app.DownloadAsync((await Get(reads[5])).GetProperty("downloadUrl").GetString()!)), StringComparison.OrdinalIgnoreCase);
        Assert.Equal(0, (await Get(reads[6])).GetProperty("totalCount").GetInt32());
        Assert.Empty((await Get(reads[7])).EnumerateArray());
        // Today has no mark for the new class, so the day read says not recorded.
        Assert.False((await Get(reads[8])).GetProperty("isRecorded").GetBoolean());
        Assert.Empty((await Get(reads[9])).EnumerateArray());
        Assert.Equal(0, (await Get(reads[10])).GetProperty("totalCount").GetInt32());
        Assert.Equal(0, (await Get(reads[11])).GetProperty("count").GetInt32());
        // The exam-candidate read gives no JSON value at all (Undefined), not an empty object or
        // null, when the student has no candidate record.
        Assert.Equal(JsonValueKind.Undefined, (await Get(reads[12])).ValueKind);
        // Visitor log, dispersals, timetable and pickup persons come back as bare empty arrays.
        foreach (var list in new[] { reads[13], reads[14], reads[17], reads[18] })
            Assert.Empty((await Get(list)).EnumerateArray());
        // The store is the school's: it reads the same for every student.
        Assert.Equal(JsonValueKind.Array, (await Get(reads[15])).ValueKind);
        // Store orders are paged; the new student has none.
        Assert.Equal(0, (await Get(reads[16])).GetProperty("totalCount").GetInt32());

        // Efua's father is not linked to Yaa: every read is refused (the store's with 400, as its controller answers failures).
        foreach (var read in reads)
        {
            var refused = await app.Parent.GetAsync($"/parentapp/{studentId}/{read}");
            // The condition on the "inventory/" prefix picks the expected code; the message names
            // the read and the actual status when it fails.
            Assert.True(refused.StatusCode == (read.StartsWith("inventory/") ? HttpStatusCode.BadRequest : HttpStatusCode.NotFound), $"{read}: {(int)refused.StatusCode}");
        }
    }

    [Fact]
    public async Task Parent_reads_approved_scores_the_report_card_and_certificates()
    {
        var term = app.TermIds[0];
        // The same class, subject and term context serves the score entry and the roster read
        // below.
        var context = new { app.AcademicYearId, ClassRoomId = app.ClassId, SubjectId = app.SubjectIds[0], TermId = term };
        // The entries sit within the 30/70 weights the fixture set. The total asserted later is
        // their sum: 25 + 60 = 85.
        await ReadAsync(await app.Admin.PutAsJsonAsync(app.School("assessments/scores"), new
        {
            context.AcademicYearId, context.ClassRoomId, context.SubjectId, context.TermId,
            Entries = new[] { new { EnrollmentId = await app.EnrollmentIdAsync(app.StudentId), ClassWork = 25m, Exam = 60m } },
        }));
        // The roster gives the assessment id that the submit and approve calls take.
        var roster = await ReadAsync(await app.Admin.GetAsync(app.School($"assessments/roster?academicYearId={app.AcademicYearId}&classRoomId={app.ClassId}&subjectId={context.SubjectId}&termId={term}&pageSize=100")));
        var assessmentId = roster.GetProperty("students").GetProperty("items").EnumerateArray()
            .Single(s => s.GetProperty("studentId").GetGuid() == app.StudentId).GetProperty("assessmentId").GetGuid();
        // Submitted scores stay hidden from parents until approved.
        await ReadAsync(await app.Admin.PostAsJsonAsync(app.School("assessments/submit"), new { AssessmentIds = new[] { assessmentId } }));
        Assert.Empty((await ReadAsync(await app.Parent.GetAsync(app.Read($"assessments?termId={term}")))).GetProperty("assessments").EnumerateArray());
        // Only after approval does the parent read return the score.
        await ReadAsync(await app.Admin.PostAsJsonAsync(app.School("assessments/approve"), new { AssessmentIds = new[] { assessmentId } }));

        var score = Assert.Single((await ReadAsync(await app.Parent.GetAsync(app.Read($"assessments?termId={term}")))).GetProperty("assessments").EnumerateArray());
        // The total is 25 + 60 = 85, which this school grades as A.
        Assert.Equal(85m, score.GetProperty("totalScore").GetDecimal());
        Assert.Equal("A", score.GetProperty("grade").GetString());
        var card = await ReadAsync(await app.Parent.GetAsync(app.Read($"report-card?termId={term}")));
        var cardText = await PdfTextAsync(await app.DownloadAsync(card.GetProperty("downloadUrl").GetString()!));
        Assert.Contains("Efua Mensah", cardText, StringComparison.OrdinalIgnoreCase);
        // The report card row lists subject, class work, exam and total with one decimal place,
        // then the grade, in that order.
        Assert.Contains($"{score.GetProperty("subjectName").GetString()} 25.0 60.0 85.0 A", cardText);
        // The card also carries the remark text asserted here.
        Assert.Contains("Excellent", cardText);

        var certificate = await ReadAsync(await app.Admin.PostAsJsonAsync(app.School("certificates"), new
        {
            app.StudentId, Type = "AcademicExcellence", Title = "Best in Mathematics", AchievementText = "For the best marks in Term 1", app.AcademicYearId, TermId = term,
        }));
        var certificateId = certificate.GetProperty("id").GetGuid();
        // A certificate the school has created but not approved is not listed to the parent.
        Assert.Equal(0, (await ReadAsync(await app.Parent.GetAsync(app.Read("certificates")))).GetProperty("totalCount").GetInt32());
        // Approval makes it appear in the list and allows its download.
        await ReadAsync(await app.Admin.PostAsync(app.School($"certificates/{certificateId}/approve"), null));
        var listed = Assert.Single((await ReadAsync(await app.Parent.GetAsync(app.Read("certificates")))).GetProperty("items").EnumerateArray());
        Assert.Equal("Best in Mathematics", listed.GetProperty("title").GetString());
        var download = await ReadAsync(await app.Parent.GetAsync(app.Read($"certificates/{certificateId}/download")));
        Assert.Contains("Best in Mathematics", await PdfTextAsync(await app.DownloadAsync(download.GetProperty("downloadUrl").GetString()!)), StringComparison.OrdinalIgnoreCase);
    }

    [Fact]
    public async Task Parent_sees_the_attendance_the_school_marked()
    {
        // The date is taken in UTC; the day read below formats it as yyyy-MM-dd.
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        await ReadAsync(await app.Admin.PutAsJsonAsync(app.School("attendance/mark"), new
        {
            app.AcademicYearId, ClassRoomId = app.ClassId, TermId = app.TermIds[0], Date = today,
            Entries = new[] { new { EnrollmentId = await app.EnrollmentIdAsync(app.StudentId), Status = "Absent", Note = "Sick" } },
        }));

        // The recent list holds exactly one mark for the fixture student, and it carries the note
        // given.
        var recent = Assert.Single((await ReadAsync(await app.Parent.GetAsync(app.Read("attendance/recent")))).EnumerateArray());
        Assert.Equal("Absent", recent.GetProperty("status").GetString());
        Assert.Equal("Sick", recent.GetProperty("note").GetString());
        var day = await ReadAsync(await app.Parent.GetAsync(app.Read($"attendance/day?date={today:yyyy-MM-dd}")));
        // The day read for the same date reports the mark as recorded with the same status.
        Assert.True(day.GetProperty("isRecorded").GetBoolean());
        Assert.Equal("Absent", day.GetProperty("status").GetString());
    }

    [Fact]
    public async Task Parent_lists_pages_counts_and_marks_announcements_read()
    {
        // The announcement targets only the fixture student, so it reaches her parent.
        var id = (await ReadAsync(await app.Admin.PostAsJsonAsync(app.School("announcements"), new
        {
            Title = "Sports day", Body = "Sports day is on Friday; bring water and a cap.", TargetType = "SpecificStudents", StudentIds = new[] { app.StudentId },
        }))).GetProperty("id").GetGuid();

        // Other tests may also post announcements that reach this student, so the row is found by
        // id.
        var listed = (await ReadAsync(await app.Parent.GetAsync(app.Read("announcements")))).EnumerateArray().Single(a => a.GetProperty("id").GetGuid() == id);
        Assert.Equal("Sports day", listed.GetProperty("title").GetString());
        Assert.False(listed.GetProperty("isRead").GetBoolean());
        var page = await ReadAsync(await app.Parent.GetAsync(app.Read("announcements/page?page=1&pageSize=5")));
        Assert.Contains(page.GetProperty("items").EnumerateArray(), a => a.GetProperty("id").GetGuid() == id);
        // The count must be at least 1 rather than exactly 1, because other tests' announcements
        // may also be unread.
        Assert.True((await ReadAsync(await app.Parent.GetAsync(app.Read("announcements/unread-count")))).GetProperty("count").GetInt32() >= 1);

        // Marking by id flips only this announcement's isRead.
        await ReadAsync(await app.Parent.PostAsJsonAsync(app.Read("announcements/mark-read"), new { AnnouncementIds = new[] { id } }));
        Assert.True((await ReadAsync(await app.Parent.GetAsync(app.Read("announcements")))).EnumerateArray().Single(a => a.GetProperty("id").GetGuid() == id).GetProperty("isRead").GetBoolean());
        // Mark-all-read then brings the unread count to 0, whatever other tests posted.
        await ReadAsync(await app.Parent.PostAsync(app.Read("announcements/mark-all-read"), null));
        Assert.Equal(0, (await ReadAsync(await app.Parent.GetAsync(app.Read("announcements/unread-count")))).GetProperty("count").GetInt32());
    }

    [Fact]
    public async Task Parent_sees_the_exam_candidate_record_the_school_made()
    {
        // Bulk marking enrolls every student of the class for the year as exam candidates, the
        // fixture student included.
        await ReadAsync(await app.Admin.PostAsJsonAsync(app.School("exam-candidates/bulk-mark"), new { ClassRoomId = app.ClassId, app.AcademicYearId }));

        var candidate = await ReadAsync(await app.Parent.GetAsync(app.Read("exam-candidate")));
        Assert.Equal(app.StudentId, candidate.GetProperty("studentId").GetGuid());
        // A new candidate record starts as Draft.
        Assert.Equal("Draft", candidate.GetProperty("registrationStatus").GetString());
    }

    [Fact]
    public async Task Parent_sees_who_picked_the_child_up_at_the_gate()
    {
        // The pickup check-in takes a multipart form, not JSON.
        var form = new MultipartFormDataContent
        {
            { new StringContent(app.StudentId.ToString()), "StudentId" }, { new StringContent("Kofi Mensah"), "VisitorName" }, { new StringContent(Outside.NewPhone()), "VisitorPhone" },
        };
        await ReadAsync(await app.Admin.PostAsync(app.School("visitor-log/check-in-pickup"), form));

        // Exactly one visitor-log entry exists for the fixture student, with the visitor name
        // given.
        var entry = Assert.Single((await ReadAsync(await app.Parent.GetAsync(app.Read("visitor-log")))).EnumerateArray());
        Assert.Equal("Kofi Mensah", entry.GetProperty("visitorName").GetString());
    }

    [Fact]
    public async Task Parent_sees_items_issued_to_the_child_and_what_the_store_sells()
    {
        // The variant starts with 10 units.
        var (itemId, variantId) = await app.StockAsync($"Sweater {app.Tag}", 10);
        // Issuing 2 units to the student takes them out of the same variant's stock.
        await ReadAsync(await app.Admin.PostAsJsonAsync(app.School("inventory/dispersals"), new { VariantId = variantId, Quantity = 2, RecipientType = "Student", RecipientStudentId = app.StudentId }));
        // The variant is listed for sale at 15 in major currency units.
        await ReadAsync(await app.Admin.PutAsJsonAsync(app.School($"inventory/items/{itemId}/variants/{variantId}/listing"), new { IsListedForSale = true, SalePriceMajor = 15m }));

        // The dispersal is found by the item's tagged name, and the quantity issued is 2.
        var issued = (await ReadAsync(await app.Parent.GetAsync(app.Read("inventory-dispersals")))).EnumerateArray().Single(d => d.GetProperty("itemName").GetString() == $"Sweater {app.Tag}");
        Assert.Equal(2, issued.GetProperty("quantity").GetInt32());
        var forSale = (await ReadAsync(await app.Parent.GetAsync(app.Read("inventory/store")))).EnumerateArray().Single(v => v.GetProperty("variantId").GetGuid() == variantId);
        Assert.Equal(15m, forSale.GetProperty("salePriceMajor").GetDecimal());
        // 10 on hand - 2 issued = 8 left, which is what the store shows.
        Assert.Equal(8, forSale.GetProperty("quantityOnHand").GetInt32());
    }

    [Fact]
    public async Task Parent_reads_bills_the_billing_summary_the_statement_and_a_receipt()
    {
        // A bill of 500 on the fixture student, paid 200 in cash with a reference number.
        var (category, billId) = await app.BillAsync("Tuition", 500m);
        var payment = await ReadAsync(await app.Admin.PostAsJsonAsync(app.School("payments"), new { StudentBillId = billId, AmountPaid = 200m, Method = "Cash", ReferenceNo = $"CASH-{app.Tag}" }));

        var bill = await app.BillRowAsync(category);
        Assert.Equal(500m, bill.GetProperty("originalAmount").GetDecimal());
        Assert.Equal(200m, bill.GetProperty("amountPaid").GetDecimal());
        // 500 - 200 = 300 outstanding.
        Assert.Equal(300m, bill.GetProperty("balance").GetDecimal());
        var billing = await ReadAsync(await app.Parent.GetAsync(app.Read("billing")));
        // True because the fixture turned fee collection on.
        Assert.True(billing.GetProperty("canPayOnline").GetBoolean());
        Assert.Contains(billing.GetProperty("payments").EnumerateArray(), p => p.GetProperty("id").GetGuid() == payment.GetProperty("id").GetGuid());

        var statement = await ReadAsync(await app.Parent.GetAsync(app.Read("bills/download")));
        var statementText = await PdfTextAsync(await app.DownloadAsync(statement.GetProperty("downloadUrl").GetString()!));
        Assert.Contains(category, statementText);
        // The statement taken after the first payment shows the 300 balance.
        Assert.Contains("300.00", statementText);
        // A later payment leaves the first receipt's "balance after payment" at what that payment left.
        await ReadAsync(await app.Admin.PostAsJsonAsync(app.School("payments"), new { StudentBillId = billId, AmountPaid = 100m, Method = "Cash" }));
        // The receipt is fetched after a second payment of 100 has brought the balance down to
        // 200.
        var receipt = await ReadAsync(await app.Parent.GetAsync(app.Read($"payments/{payment.GetProperty("id").GetGuid()}/receipt")));
        var receiptText = await PdfTextAsync(await app.DownloadAsync(receipt.GetProperty("downloadUrl").GetString()!));
        Assert.Contains($"CASH-{app.Tag}", receiptText);
        Assert.Contains("200.00", receiptText);
        // The receipt still shows 300, the balance after its own payment, not the 200 now due.
        Assert.Contains("300.00", receiptText);
    }

    [Fact]
    public async Task Parent_adds_edits_and_removes_a_pickup_person()
    {
        var phone = Outside.NewPhone();
        // The pickup-person endpoints take form fields, not JSON.
        var id = (await ReadAsync(await app.Parent.PostAsync(app.Read("pickup-persons"), Form(new() { ["Name"] = "Esi Mensah", ["Relationship"] = "Aunt", ["PhoneNumber"] = phone })))).GetProperty("id").GetGuid();
        // The edit sends every field again, IsActive included, along with the new name.
        await ReadAsync(await app.Parent.PutAsync(app.Read($"pickup-persons/{id}"), Form(new() { ["Name"] = "Esi Boateng", ["Relationship"] = "Aunt", ["PhoneNumber"] = phone, ["IsActive"] = "true" })));

        var person = (await ReadAsync(await app.Parent.GetAsync(app.Read("pickup-persons")))).EnumerateArray().Single(p => p.GetProperty("id").GetGuid() == id);
        Assert.Equal("Esi Boateng", person.GetProperty("name").GetString());
        await ReadAsync(await app.Parent.PostAsync(app.Read($"pickup-persons/{id}/deactivate"), null));
        // A deactivated pickup person drops out of the parent's list.
        Assert.DoesNotContain((await ReadAsync(await app.Parent.GetAsync(app.Read("pickup-persons")))).EnumerateArray(), p => p.GetProperty("id").GetGuid() == id);
    }

    [Fact]
    public async Task Parent_reads_the_class_timetable_for_a_term()
    {
        // Builds a timetable: a period group with one teaching period, the group assigned to the
        // class, a teacher on the first subject, and one slot for term 1.
        var group = (await ReadAsync(await app.Admin.PostAsJsonAsync(app.School("timetable/period-groups"), new { Name = $"Day {app.Tag}" }))).GetProperty("id").GetGuid();
        var period = (await ReadAsync(await app.Admin.PostAsJsonAsync(app.School($"timetable/period-groups/{group}/periods"),
            new { Name = "Period 1", StartTime = "08:00:00", EndTime = "08:40:00", Order = 1, IsTeachingPeriod = true }))).GetProperty("id").GetGuid();
        await ReadAsync(await app.Admin.PutAsJsonAsync(app.School($"timetable/classes/{app.ClassId}/period-group"), new { TimetablePeriodGroupId = group }));
        // The slot refers to the class-subject link, not the subject itself, so its id is looked
        // up from the class's subject list.
        var subjects = await ReadAsync(await app.Admin.GetAsync(app.School($"timetable/classes/{app.ClassId}/subjects")));
        var subject = subjects.EnumerateArray().Single(s => s.GetProperty("subjectId").GetGuid() == app.SubjectIds[0]);
        var classSubjectId = subject.GetProperty("classSubjectId").GetGuid();
        var teacherId = Id(await app.AddStaffAsync("Kofi", "Asante"));
        await ReadAsync(await app.Admin.PutAsJsonAsync(app.School($"timetable/subjects/{classSubjectId}/teacher"), new { TeacherId = teacherId }));
        // DayOfWeek 1 is the value the parent read is expected to echo back.
        await ReadAsync(await app.Admin.PutAsJsonAsync(app.School($"timetable/classes/{app.ClassId}"),
            new { TermId = app.TermIds[0], Slots = new[] { new { DayOfWeek = 1, TimetablePeriodId = period, ClassSubjectId = classSubjectId } } }));

        var slot = Assert.Single((await ReadAsync(await app.Parent.GetAsync(app.Read($"timetable?termId={app.TermIds[0]}")))).EnumerateArray());
        Assert.Equal(subject.GetProperty("subjectName").GetString(), slot.GetProperty("subjectName").GetString());
        Assert.Equal("Kofi Asante", slot.GetProperty("teacherName").GetString());
        Assert.Equal("Period 1", slot.GetProperty("periodName").GetString());
        Assert.Equal(1, slot.GetProperty("dayOfWeek").GetInt32());
        // Slots are stored per term, so term 2 has no entries.
        Assert.Empty((await ReadAsync(await app.Parent.GetAsync(app.Read($"timetable?termId={app.TermIds[1]}")))).EnumerateArray());
    }

    [Fact]
    public async Task Parent_signs_out_of_the_mobile_app_dropping_its_push_device_and_out_of_the_browser()
    {
        // The mobile session is a new one, so signing it out leaves the fixture's browser client
        // signed in.
        var (mobile, _) = await app.ParentMobileSignInAsync(app.ParentPhone, app.ParentPassword);
        var token = "fcm-" + Guid.NewGuid();
        // The device is registered through the mobile session that is signed out next.
        await ReadAsync(await mobile.PostAsJsonAsync("/parent/push-devices", new { FcmToken = token, Platform = "iOS" }));

        // Logout with the device token deactivates that push device along with the session.
        await ReadAsync(await mobile.PostAsJsonAsync("/parent/auth/logout", new { FcmToken = token }));
        // The access token stops working at once after logout, not only when it expires.
        Assert.Equal(HttpStatusCode.Unauthorized, (await mobile.GetAsync("/parent/auth/me")).StatusCode);
        Assert.False(await app.PushDeviceActiveAsync(token));

        // A separate browser session is signed in so that the fixture's Parent client stays
        // usable.
        var browser = await app.ParentSignInAsync(app.ParentPhone, app.ParentPassword);
        // The browser logout sends an empty body, with no device token.
        await ReadAsync(await browser.PostAsJsonAsync("/parent/auth/logout", new { }));
        Assert.Equal(HttpStatusCode.Unauthorized, (await browser.GetAsync("/parent/auth/me")).StatusCode);
    }

    [Fact]
    public async Task SignalR_negotiate_answers_signed_in_callers_on_each_hub_and_refuses_others()
    {
        // Each hub is paired with a client signed in for it: the school desk, the parent and the
        // platform.
        foreach (var (hub, client) in new[] { ("school", app.Admin), ("parent", app.Parent), ("platform", app.Platform) })
        {
            var negotiated = await ReadAsync(await client.PostAsync($"/hubs/{hub}/negotiate?negotiateVersion=1", null));
            // With negotiateVersion=1, SignalR returns a connectionToken, which must be non-empty.
            Assert.False(string.IsNullOrEmpty(negotiated.GetProperty("connectionToken").GetString()));
            Assert.Contains(negotiated.GetProperty("availableTransports").EnumerateArray(), t => t.GetProperty("transport").GetString() == "LongPolling");
            // A fresh client with no sign-in is refused by the same hub.
            Assert.Equal(HttpStatusCode.Unauthorized, (await app.NewClient().PostAsync($"/hubs/{hub}/negotiate?negotiateVersion=1", null)).StatusCode);
        }
    }

    [Fact]
    public async Task SignalR_a_school_announcement_reaches_the_school_and_parent_hubs_and_the_console_hears_of_the_connections()
    {
        // The console and the school desk hubs sign in with cookies, each held in its own
        // container.
        var consoleCookies = new System.Net.CookieContainer();
        await ReadAsync(await app.CookieClient(consoleCookies).PostAsJsonAsync("/platform/auth/login", new { Email = app.OwnerEmail, Password = OwnerPassword, TurnstileToken }));
        var deskCookies = new System.Net.CookieContainer();
        await ReadAsync(await app.CookieClient(deskCookies).PostAsJsonAsync("/auth/login", new { Email = app.AdminEmail, Password = AdminPassword, TurnstileToken }));
        var (_, tokens) = await app.ParentMobileSignInAsync(app.ParentPhone, app.ParentPassword);

        // Declaring the hubs with await using disposes each connection when the test ends.
        await using var platform = app.Hub("/hubs/platform", consoleCookies);
        // An unbounded channel keeps every count pushed before the loop below reads it, so none is
        // lost.
        var activeUsers = Channel.CreateUnbounded<int>();
        platform.On<int>("activeUsers", count => activeUsers.Writer.TryWrite(count));
        await platform.StartAsync();
        await using var school = app.Hub("/hubs/school", deskCookies);
        // RunContinuationsAsynchronously keeps the test's continuation off the SignalR handler's
        // thread when the handler completes the task.
        var schoolRefreshed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        school.On("refresh", () => schoolRefreshed.TrySetResult());
        await school.StartAsync();
        // The parent hub takes a bearer access token and names the student it listens for.
        await using var parent = app.Hub($"/hubs/parent?studentId={app.StudentId}", accessToken: tokens.GetProperty("accessToken").GetString());
        var parentRefreshed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        parent.On("refresh", () => parentRefreshed.TrySetResult());
        await parent.StartAsync();
        // A hub method runs only once the connection's OnConnectedAsync (group joins) is done.
        await school.InvokeAsync("Heartbeat");
        await parent.InvokeAsync("Heartbeat");

        // The console, school desk and parent connections each broadcast the active-user count to the console.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        // Three counts are read, one per connection, within a 30-second deadline shared by all
        // three reads.
        for (var i = 0; i < 3; i++)
            Assert.True(await activeUsers.Reader.ReadAsync(timeout.Token) >= 1);

        // The announcement targets the fixture class, which holds the fixture student, so both the
        // school desk and this student's parent hub are expected to get refresh.
        await ReadAsync(await app.Admin.PostAsJsonAsync(app.School("announcements"), new { Title = "Closing early", Body = "Basic 6 closes at noon on Friday.", TargetType = "ClassRoom", ClassRoomId = app.ClassId }));
        await schoolRefreshed.Task.WaitAsync(TimeSpan.FromSeconds(30));
        await parentRefreshed.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }
}

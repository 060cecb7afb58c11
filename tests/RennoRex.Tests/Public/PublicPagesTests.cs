/*
 * Drives the public side of the program end to end over HTTP: school branding by slug and by
 * domain, the landing page's token-guarded reads, a licence checkout, admissions with and without
 * a form fee, the Paystack, Hubtel and WhatsApp webhooks, certificate verification, stored files
 * and the school group dashboard. PublicApp extends PortalApp once per test class with an approved
 * certificate and a second school on its own domain, and adds helpers that bill a student, change
 * landing settings and start an admission payment. PublicPagesTests gets that single PublicApp as
 * a class fixture, so all its tests share one database and one set of school settings. A test that
 * needs a setting, such as the admission fee or the landing token, sets it itself rather than
 * relying on test order. Effects that arrive after a webhook returns are read through
 * EventuallyAsync; refusals are checked by a fixed pause and then a read showing nothing changed.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using static RennoRex.Tests.SchoolApp;

namespace RennoRex.Tests.Public;

/// <summary>
/// The school with a student holding an approved certificate, and a second school (Riverside) on its
/// own domain, created from the console and signed in to by its admin.
/// </summary>
public class PublicApp : PortalApp
{
    /// <summary>The landing page's token, as the platform owner sets it.</summary>
    public string LandingToken => "landing-" + Tag;

    /// <summary>
    /// Filled in by InitializeAsync and read by the certificate and file tests; the three
    /// certificate values come from one create, approve and download chain.
    /// </summary>
    public Guid CertificateId { get; private set; }
    public string CertificateNumber { get; private set; } = "";
    public string CertificateUrl { get; private set; } = "";
    /// <summary>
    /// The first school's public slug; the brand test reads the school by it, and the admission
    /// routes are built from it.
    /// </summary>
    public string Slug => "hillside-" + Tag;
    public string OtherSlug => SlugOf("Riverside School");
    /// <summary>
    /// Carries Tag, so the domain registered for the second school is unique to this fixture.
    /// </summary>
    public string OtherDomain => $"riverside-{Tag}.school.test";
    public Guid OtherSchoolId { get; private set; }

    /// <summary>
    /// The base call runs first because it creates ClassId, which the student below is enrolled in.
    /// The certificate steps must then run in order: the id from creating it is needed to approve
    /// it, approving returns the number, and only after that is the download address requested.
    /// </summary>
    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        var studentId = Id(await AddStudentAsync(ClassId, "Adwoa"));
        CertificateId = (await ReadAsync(await Admin.PostAsJsonAsync(School("certificates"), new
        {
            StudentId = studentId, Type = "Conduct", Title = "Good Conduct", AchievementText = "For kindness all year", AcademicYearId,
        }))).GetProperty("id").GetGuid();
        // The certificate number comes from the approve response, not the create response, so
        // CertificateNumber stays empty if approval fails.
        CertificateNumber = (await ReadAsync(await Admin.PostAsync(School($"certificates/{CertificateId}/approve"), null))).GetProperty("certificateNumber").GetString()!;
        // This absolute address is what the verification test downloads and parses for its printed
        // token, and what the file test turns into a bare path.
        CertificateUrl = (await ReadAsync(await Admin.GetAsync(School($"certificates/{CertificateId}/download")))).GetProperty("downloadUrl").GetString()!;

        (OtherSchoolId, _, var otherAdmin) = await AddSchoolWithAdminAsync("Riverside School", OtherDomain);
        await SetUpSchoolAsync(otherAdmin, OtherSchoolId);
    }

    /// <summary>A new class with one student billed <paramref name="fee"/> for the first term, <paramref name="paid"/> of it paid in cash; the student's id.</summary>
    public async Task<Guid> BilledStudentAsync(string name, decimal fee, decimal paid)
    {
        // Gives the student a class of its own, so the fee template below bills this one student
        // only.
        var classId = await AddClassAsync($"{name} class");
        var studentId = Id(await AddStudentAsync(classId, name));
        // The category name carries Tag, keeping it distinct from other categories in the shared
        // database.
        var categoryId = Id(await ReadAsync(Admin.PostAsJsonAsync(School("fee-categories"), new { Name = $"{name} fees {Tag}" })));
        // Applies the fee to the first term and to the new class only; the bill found next is
        // expected to come from this template.
        await ReadAsync(Admin.PostAsJsonAsync(School("fee-templates"), new { FeeCategoryId = categoryId, AcademicYearId, TermId = TermIds[0], Amount = fee, ClassRoomIds = new[] { classId } }));
        // Looks for the bill among the first 100 bills only. Single throws if the student has no
        // bill there or more than one. For example, fee 300 and paid 120 leaves 180 outstanding,
        // as the WhatsApp test reads back.
        var bill = (await ReadAsync(Admin.GetAsync(School("bills?pageSize=100")))).GetProperty("items").EnumerateArray().Single(b => b.GetProperty("studentId").GetGuid() == studentId);
        // The cash payment is posted against that bill's id, so paid may be less than fee and the
        // rest stays owed.
        await ReadAsync(Admin.PostAsJsonAsync(School("payments"), new { StudentBillId = Id(bill), AmountPaid = paid, Method = "Cash" }));
        return studentId;
    }

    /// <summary>The landing page's settings, as the platform owner sets them from the console.</summary>
    public async Task SetLandingAsync(string key, string value) =>
        await ReadAsync(await Platform.PutAsJsonAsync("/platform/app-information", new { Key = key, Value = value }));

    /// <summary>
    /// Its header only opens the landing routes once LandingPageToken has been set to LandingToken
    /// through SetLandingAsync; without that, calls from this client fail like calls with no
    /// header.
    /// </summary>
    public HttpClient LandingClient()
    {
        var client = NewClient();
        client.DefaultRequestHeaders.Add("x-landing-page", LandingToken);
        return client;
    }

    /// <summary>Sets the admission form fee and starts paying it; returns the payment reference.</summary>
    public async Task<string> StartAdmissionPaymentAsync()
    {
        // A non-zero fee makes the public payment route usable; the shared fixture keeps this
        // setting until another test changes it, as the free-form test does with a fee of 0.
        await ReadAsync(await Admin.PutAsJsonAsync(School("admissions/settings"), new { FeeAmount = 20m, PassFeeToParent = false }));
        // Starts the payment from a fresh client carrying no admin credentials, as an applicant
        // would.
        var started = await ReadAsync(await NewClient().PostAsJsonAsync($"/public/{Slug}/admissions/payment", new { PayerEmail = $"payer-{Tag}@home.test", PayerPhone = Outside.NewPhone() }));
        return started.GetProperty("reference").GetString()!;
    }

    /// <summary>
    /// Read anonymously from a fresh client; the status goes from Pending to Success once a payment
    /// webhook is accepted.
    /// </summary>
    public async Task<string> AdmissionPaymentStatusAsync(string reference) =>
        (await ReadAsync(await NewClient().GetAsync($"/public/{Slug}/admissions/payment/{reference}/status"))).GetProperty("status").GetString()!;

    /// <summary>
    /// Builds a Paystack charge.success body for the given reference. The amount is in minor units,
    /// so 2000 stands for the 20.00 fee set by StartAdmissionPaymentAsync. The metadata names the
    /// payment type and the school, and the reference must be the one that call returned.
    /// </summary>
    public static object AdmissionPaid(string reference, Guid schoolId) => new
    {
        @event = "charge.success",
        data = new { reference, amount = 2000, currency = "GHS", metadata = new { paymentType = "admission-fee", schoolId = schoolId.ToString() } },
    };
}

/// <summary>
/// xUnit builds one PublicApp for all tests in this class, so tests see each other's data;
/// assertions below pick out their own rows by reference, id or Tag.
/// </summary>
public class PublicPagesTests(PublicApp app) : IClassFixture<PublicApp>
{
    /// <summary>
    /// The applicant body; paymentReference is left null for the free form and set to a payment's
    /// reference when a fee applies.
    /// </summary>
    private object Application(string parentPhone, string? paymentReference = null) => new
    {
        FirstName = "Nana", LastName = "Owusu", DateOfBirth = "2018-05-04", Gender = "Male", DesiredClassRoomId = app.ClassId,
        ParentName = "Yaw Owusu", ParentPhone = parentPhone, ParentEmail = $"yaw-{app.Tag}@home.test", ParentRelationship = "Father",
        Address = "9 Palm Street, Accra", PaymentReference = paymentReference,
    };

    [Fact]
    public async Task School_brand_is_read_by_slug_and_by_domain()
    {
        // The brand is read anonymously from a fresh client.
        var bySlug = await ReadAsync(await app.NewClient().GetAsync($"/public/{app.Slug}/auth/brand"));
        Assert.Equal("Hillside School " + app.Tag, bySlug.GetProperty("name").GetString());
        Assert.Equal("Upward", bySlug.GetProperty("motto").GetString());
        // The domain is sent upper-cased, so the lookup is shown to ignore case.
        var byDomain = await ReadAsync(await app.NewClient().GetAsync($"/public/by-domain/{app.OtherDomain.ToUpperInvariant()}/brand"));
        Assert.Equal(app.OtherSchoolId, byDomain.GetProperty("id").GetGuid());
        Assert.Equal(app.OtherSlug, byDomain.GetProperty("slug").GetString());
        // An unknown slug gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await app.NewClient().GetAsync($"/public/no-such-school-{app.Tag}/auth/brand")).StatusCode);
    }

    [Fact]
    public async Task Landing_page_reads_settings_plans_status_and_countries_with_its_token()
    {
        // Each test that uses the landing client sets the token itself, so it doesn't depend on
        // another test having done so.
        await app.SetLandingAsync("LandingPageToken", app.LandingToken);
        var landing = app.LandingClient();

        // General settings are read with a plain client, unlike the three routes checked at the
        // end of this test.
        Assert.Equal("support@localhost", (await ReadAsync(await app.NewClient().GetAsync("/public/settings"))).GetProperty("email").GetString());
        Assert.Contains((await ReadAsync(await landing.GetAsync("/public/plans"))).EnumerateArray(),
            p => p.GetProperty("code").GetString() == "ALL" && p.GetProperty("name").GetString() == "Everything");
        // The platform marks a component down for an hour and opens an incident on it; the page shows both.
        var name = "Parent portal " + app.Tag;
        // The new component's id is needed by both the override and the incident.
        var component = Id(await ReadAsync(await app.Platform.PostAsJsonAsync("/platform/status-page/components", new { Name = name, DisplayOrder = 1 })));
        // The override expires an hour ahead, so it is still in force when the status is read a
        // few calls later.
        await ReadAsync(await app.Platform.PutAsJsonAsync($"/platform/status-page/components/{component}/override", new { Status = "PartialOutage", ExpiresAt = DateTimeOffset.UtcNow.AddHours(1) }));
        await ReadAsync(await app.Platform.PostAsJsonAsync("/platform/status-page/incidents",
            new { Title = "Portal errors " + app.Tag, Impact = "Major", InitialMessage = "Looking into it", InitialStatus = "Investigating", ComponentIds = new[] { component } }));
        var status = await ReadAsync(await landing.GetAsync("/public/status"));
        // With the only listed component partly out, the overall status takes that same value.
        Assert.Equal("PartialOutage", status.GetProperty("overallStatus").GetString());
        // Single holds only while no other test in this class adds a status component to the
        // shared database.
        Assert.Equal((name, "PartialOutage"), status.GetProperty("components").EnumerateArray().Select(c => (c.GetProperty("name").GetString(), c.GetProperty("status").GetString())).Single());
        var incident = status.GetProperty("activeIncidents").EnumerateArray().Single();
        Assert.Equal(("Portal errors " + app.Tag, name), (incident.GetProperty("title").GetString(), incident.GetProperty("affectedComponentNames")[0].GetString()));
        // Kept as a list so its last entry can be checked.
        var countries = (await ReadAsync(await landing.GetAsync("/public/waitlist/countries"))).EnumerateArray().ToList();
        Assert.Contains(countries, c => c.GetProperty("code").GetString() == "GH" && c.GetProperty("name").GetString() == "Ghana");
        // The last country in the list has code XX.
        Assert.Equal("XX", countries[^1].GetProperty("code").GetString());

        // Without the x-landing-page header each of these three routes answers 401.
        foreach (var path in new[] { "/public/plans", "/public/status", "/public/waitlist/countries" })
            Assert.Equal(HttpStatusCode.Unauthorized, (await app.NewClient().GetAsync(path)).StatusCode);
    }

    [Fact]
    public async Task Renvovex_Lite_is_bought_through_checkout_and_the_signed_webhook_and_its_licence_key_mailed()
    {
        await app.SetLandingAsync("LandingPageToken", app.LandingToken);
        // The price set here is what the pricing route returns and what the webhook below reports
        // as paid.
        await app.SetLandingAsync("ZenbeZoAnnualPrice", "450");
        var landing = app.LandingClient();
        var pricing = await ReadAsync(await landing.GetAsync("/public/renvovex-lite/pricing"));
        Assert.Equal(450m, pricing.GetProperty("annualPrice").GetDecimal());
        Assert.Equal("GHS", pricing.GetProperty("currency").GetString());

        var email = $"lite-{app.Tag}@school.test";
        // Checkout returns the order reference that the status, verify and webhook calls all use.
        var checkout = await ReadAsync(await landing.PostAsJsonAsync("/public/renvovex-lite/checkout", new { Email = email, BuyerName = "Ama Owusu", SchoolName = "Little Stars", Phone = Outside.NewPhone() }));
        var reference = checkout.GetProperty("reference").GetString()!;
        // Rereads the order each time it is called, so it can be polled after the webhook.
        async Task<JsonElement> OrderAsync() => await ReadAsync(await landing.GetAsync($"/public/renvovex-lite/orders/{reference}"));
        Assert.Equal("Pending", (await OrderAsync()).GetProperty("status").GetString());
        // The Paystack stand-in says it is unpaid.
        Assert.Equal("Pending", (await ReadAsync(await landing.PostAsync($"/public/renvovex-lite/orders/{reference}/verify", null))).GetProperty("status").GetString());

        // 45000 minor units is 450.00 GHS, the price set above; the metadata type routes the
        // charge to the licence order.
        await ReadAsync(await Outside.PaystackWebhookAsync(app.NewClient(), new
        {
            @event = "charge.success", data = new { reference, amount = 45000, currency = "GHS", metadata = new { paymentType = "renvovex-lite" } },
        }));
        // Polls until keyEmailed is true, so the status and mail checks below don't race the
        // sending of the key.
        var order = await EventuallyAsync(OrderAsync, o => o.GetProperty("keyEmailed").GetBoolean());
        Assert.Equal("Active", order.GetProperty("status").GetString());
        var mail = Outside.Text(await Outside.MailAsync(email, "Renvovex Lite licence key"));
        // Matches runs of four or more capitals or digits joined by hyphens; Single fails if the
        // mail holds no such key or more than one.
        var key = Regex.Matches(mail, @"\b[A-Z0-9]{4,}(?:-[A-Z0-9]{4,})+\b").Single().Value;
        // The mailed key is the licence the console lists for the buyer (activation is refused here: ConsoleCatalogTests).
        var licence = (await ReadAsync(await app.Platform.GetAsync("/platform/lite-licences?search=" + email))).GetProperty("items").EnumerateArray().Single();
        // The console masks all but the key's last five characters, so key[^5..] ties the mailed
        // key to the listed licence.
        Assert.Equal(("Active", "PXLT-*****-*****-*****-" + key[^5..]), (licence.GetProperty("status").GetString(), licence.GetProperty("maskedKey").GetString()));
    }

    [Fact]
    public async Task Applicant_applies_to_a_school_by_slug_with_the_free_form_and_is_texted_the_reference()
    {
        // Sets the fee to 0, since another test in this class may have left it at 20 or 30.
        await ReadAsync(await app.Admin.PutAsJsonAsync(app.School("admissions/settings"), new { FeeAmount = 0m, PassFeeToParent = false }));
        var info = await ReadAsync(await app.NewClient().GetAsync($"/public/{app.Slug}/admissions/info"));
        Assert.Equal(0m, info.GetProperty("feeAmount").GetDecimal());
        Assert.Contains(info.GetProperty("classes").EnumerateArray(), c => c.GetProperty("id").GetGuid() == app.ClassId);

        var phone = Outside.NewPhone();
        // No payment reference is sent, which the free form accepts.
        var submitted = await ReadAsync(await app.NewClient().PostAsJsonAsync($"/public/{app.Slug}/admissions", Application(phone)));
        var reference = submitted.GetProperty("referenceNumber").GetString()!;
        // The SMS goes to the parent phone given in the application and quotes the returned
        // reference.
        Assert.Contains($"Reference: {reference}", (await Outside.SmsAsync(phone)).Single().GetProperty("message").GetString());
        // The admission alert goes to the notification email set in PortalApp.InitializeAsync.
        await Outside.MailAsync($"alerts-{app.Tag}@school.test", "New admission application from Nana Owusu");
    }

    [Fact]
    public async Task Applicant_pays_the_admission_form_fee_confirmed_by_the_signed_Paystack_webhook_then_applies()
    {
        var reference = await app.StartAdmissionPaymentAsync();
        // The info route reflects the 20 fee set by StartAdmissionPaymentAsync.
        Assert.Equal(20m, (await ReadAsync(await app.NewClient().GetAsync($"/public/{app.Slug}/admissions/info"))).GetProperty("feeAmount").GetDecimal());
        Assert.Equal("Pending", await app.AdmissionPaymentStatusAsync(reference));
        var phone = Outside.NewPhone();
        // The reference is still Pending here, so applying with it is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await app.NewClient().PostAsJsonAsync($"/public/{app.Slug}/admissions", Application(phone, reference))).StatusCode);
        // The school raises its fee while this payment is open: its wallet gets the 20.00 paid, less Paystack's 2.5%.
        await ReadAsync(await app.Admin.PutAsJsonAsync(app.School("admissions/settings"), new { FeeAmount = 30m, PassFeeToParent = false }));

        // The body is built from the reference just started and this school's id.
        await ReadAsync(await Outside.PaystackWebhookAsync(app.NewClient(), PublicApp.AdmissionPaid(reference, app.SchoolId)));
        Assert.Equal("Success", await EventuallyAsync(() => app.AdmissionPaymentStatusAsync(reference), s => s == "Success"));
        var credits = await EventuallyAsync(async () => (await ReadAsync(await app.Admin.GetAsync(app.School("wallet/entries?pageSize=100")))).GetProperty("items").EnumerateArray()
            .Where(e => e.GetProperty("description").GetString() == $"Admission form fee {reference}").ToList(), found => found.Count > 0);
        // The credit is worked from the 20.00 in the webhook, not the 30 now set: 20.00 less 2.5%
        // (0.50) gives 19.50. Assert.Single fails if the reference was credited twice.
        Assert.Equal(19.50m, Assert.Single(credits).GetProperty("amountMajor").GetDecimal());

        // The same reference that was refused while Pending is now accepted.
        var submitted = await ReadAsync(await app.NewClient().PostAsJsonAsync($"/public/{app.Slug}/admissions", Application(phone, reference)));
        Assert.False(string.IsNullOrEmpty(submitted.GetProperty("referenceNumber").GetString()));
        // Submitting the application marks the payment consumed.
        Assert.True((await ReadAsync(await app.NewClient().GetAsync($"/public/{app.Slug}/admissions/payment/{reference}/status"))).GetProperty("consumed").GetBoolean());
        // A consumed reference is refused even for a different applicant phone.
        Assert.Equal(HttpStatusCode.BadRequest, (await app.NewClient().PostAsJsonAsync($"/public/{app.Slug}/admissions", Application(Outside.NewPhone(), reference))).StatusCode);
    }

    [Fact]
    public async Task Paystack_webhook_with_a_wrong_signature_is_refused_and_changes_nothing()
    {
        var reference = await app.StartAdmissionPaymentAsync();
        var body = JsonSerializer.Serialize(PublicApp.AdmissionPaid(reference, app.SchoolId));
        var forged = new HttpRequestMessage(HttpMethod.Post, "/webhooks/paystack") { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        // An HMAC-SHA512 of the exact body, lower-case hex, but keyed with a secret other than the
        // server's.
        forged.Headers.Add("x-paystack-signature", Convert.ToHexStringLower(HMACSHA512.HashData("sk_other"u8.ToArray(), Encoding.UTF8.GetBytes(body))));

        Assert.Equal(HttpStatusCode.Unauthorized, (await app.NewClient().SendAsync(forged)).StatusCode);
        // The same body with no signature header at all is also refused with 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.NewClient().PostAsync("/webhooks/paystack", new StringContent(body, Encoding.UTF8, "application/json"))).StatusCode);
        // A refused webhook gives no event to wait for, so a fixed pause comes before checking
        // that the payment is still Pending.
        await Task.Delay(1000);
        Assert.Equal("Pending", await app.AdmissionPaymentStatusAsync(reference));
    }

    [Fact]
    public async Task Hubtel_webhook_from_the_allowed_address_confirms_a_payment_and_from_elsewhere_is_refused()
    {
        var reference = await app.StartAdmissionPaymentAsync();
        // Builds a fresh request each time, because a sent HttpRequestMessage can't be sent again.
        HttpRequestMessage Callback(string from)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/webhooks/hubtel")
            {
                Content = JsonContent.Create(new { ResponseCode = "0000", Status = "Success", Data = new { ClientReference = reference, Status = "Success", Amount = 20m, PaymentDetails = new { Channel = "mtn-gh" } } }),
            };
            // The caller's address is taken from this header, as RennoRexApp's LoopbackPeer makes
            // the server believe it.
            request.Headers.Add("CF-Connecting-IP", from);
            return request;
        }

        // An address other than the allowed one is refused with 403.
        Assert.Equal(HttpStatusCode.Forbidden, (await app.NewClient().SendAsync(Callback("203.0.113.7"))).StatusCode);
        await Task.Delay(1000);
        Assert.Equal("Pending", await app.AdmissionPaymentStatusAsync(reference));
        await ReadAsync(await app.NewClient().SendAsync(Callback("127.0.0.1")));
        Assert.Equal("Success", await EventuallyAsync(() => app.AdmissionPaymentStatusAsync(reference), s => s == "Success"));
    }

    [Fact]
    public async Task WhatsApp_webhook_is_verified_with_its_token_and_answers_a_signed_message()
    {
        // The verify handshake succeeds when verify_token matches, and the body is the challenge
        // echoed back.
        var verify = await app.NewClient().GetAsync("/webhooks/renvovex/whatsapp?hub.mode=subscribe&hub.verify_token=local&hub.challenge=1158201444");
        Assert.Equal("1158201444", await verify.Content.ReadAsStringAsync());
        // A wrong verify token gets 403 instead of the challenge.
        Assert.Equal(HttpStatusCode.Forbidden, (await app.NewClient().GetAsync("/webhooks/renvovex/whatsapp?hub.mode=subscribe&hub.verify_token=wrong&hub.challenge=1")).StatusCode);

        static HttpRequestMessage Message(string phone, string text, string secret = "local")
        {
            // A one-message WhatsApp Business payload; each call gets a new message id.
            var body = JsonSerializer.Serialize(new
            {
                @object = "whatsapp_business_account",
                entry = new[] { new { changes = new[] { new { field = "messages", value = new
                {
                    contacts = new[] { new { profile = new { name = "Yaw Owusu" }, wa_id = phone } },
                    messages = new[] { new { from = phone, id = "wamid." + Guid.NewGuid().ToString("N"), type = "text", text = new { body = text } } },
                } } } } },
            });
            var request = new HttpRequestMessage(HttpMethod.Post, "/webhooks/renvovex/whatsapp") { Content = new StringContent(body, Encoding.UTF8, "application/json") };
            request.Headers.Add("X-Hub-Signature-256", "sha256=" + Convert.ToHexStringLower(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(body))));
            return request;
        }
        static string Text(JsonElement reply) => reply.GetProperty("text").GetProperty("body").GetString()!;

        // A number that belongs to no parent, sent in international form.
        var stranger = Outside.International(Outside.NewPhone());
        // A body signed with the wrong secret gets 401 and no reply is expected.
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.NewClient().SendAsync(Message(stranger, "Hello", "not-the-secret"))).StatusCode);
        await ReadAsync(await app.NewClient().SendAsync(Message(stranger, "Hello")));
        // Assert.Single shows the unknown sender got exactly one reply, asking for an admission
        // number.
        Assert.Contains("reply with their admission number", Text(Assert.Single(await Outside.WhatsAppAsync(stranger))));

        // A parent the school knows gets the menu, and their choice is answered from the child's bills or attendance.
        var parentPhone = Outside.NewPhone();
        // Billed 300 and paid 120 in cash, so the fees reply below shows 180 outstanding.
        var kwabena = await app.BilledStudentAsync("Kwabena", 300m, 120m);
        var (parent, _) = await app.AddParentAsync(parentPhone, [kwabena]);
        // The message comes from the international form of a number stored as given, so the reply
        // relies on the server matching the two forms.
        await ReadAsync(await app.NewClient().SendAsync(Message(Outside.International(parentPhone), "Hello")));
        Assert.Contains("2. Fees / balance", Text(Assert.Single(await Outside.WhatsAppAsync(parentPhone))));
        await ReadAsync(await app.NewClient().SendAsync(Message(Outside.International(parentPhone), "fees")));
        // Index 1 is the second reply to this parent, the answer to "fees" after the menu.
        Assert.Equal("Billed: GHS 300.00\nPaid: GHS 120.00\nOutstanding: GHS 180.00", Text((await Outside.WhatsAppAsync(parentPhone, 2))[1]));

        // The enrolment supplies both the class and the enrolment id that attendance is marked
        // against.
        var enrolment = (await ReadAsync(await app.Admin.GetAsync(app.School("enrollments?pageSize=100")))).GetProperty("items").EnumerateArray().Single(e => e.GetProperty("studentId").GetGuid() == kwabena);
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        // Marks yesterday Present and today Absent, one call per day.
        foreach (var (date, status) in new[] { (today.AddDays(-1), "Present"), (today, "Absent") })
            await ReadAsync(await app.Admin.PutAsJsonAsync(app.School("attendance/mark"), new
            {
                app.AcademicYearId, ClassRoomId = enrolment.GetProperty("classRoomId").GetGuid(), TermId = app.TermIds[0], Date = date,
                Entries = new[] { new { EnrollmentId = Id(enrolment), Status = status, Note = "" } },
            }));
        await ReadAsync(await app.NewClient().SendAsync(Message(Outside.International(parentPhone), "attendance")));
        // Newest first: today's Absent sits above yesterday's Present, dates in "dd MMM" form.
        var attendance = $"Recent attendance:\n{today:dd MMM}: Absent\n{today.AddDays(-1):dd MMM}: Present";
        Assert.Equal(attendance, Text((await Outside.WhatsAppAsync(parentPhone, 3))[2]));

        // With a second child linked, a menu number still answers the menu; only after the children list does it pick a child.
        var ama = Id(await app.AddStudentAsync(app.ClassId, "Ama"));
        // The update sends the whole record, and its Students list now links both children.
        await ReadAsync(await app.Admin.PutAsJsonAsync(app.School($"parents/{Id(parent)}"), new
        {
            Name = "Kwame Mensah", PhoneNumber = parentPhone, Email = $"parent-{parentPhone}-{app.Tag}@home.test",
            Students = new[] { new { StudentId = kwabena, Relationship = "Father" }, new { StudentId = ama, Relationship = "Father" } },
        }));
        await ReadAsync(await app.NewClient().SendAsync(Message(Outside.International(parentPhone), "1")));
        // Menu item 1 still gives the first child's attendance, the same text as before the second
        // child was linked.
        Assert.Equal(attendance, Text((await Outside.WhatsAppAsync(parentPhone, 4))[3]));
        await ReadAsync(await app.NewClient().SendAsync(Message(Outside.International(parentPhone), "3")));
        // Option 3 lists the children to switch between.
        Assert.StartsWith("Reply with a number to switch:", Text((await Outside.WhatsAppAsync(parentPhone, 5))[4]));
        await ReadAsync(await app.NewClient().SendAsync(Message(Outside.International(parentPhone), "2")));
        // Right after the list, "2" picks the second child instead of a menu item.
        Assert.StartsWith("Now showing ", Text((await Outside.WhatsAppAsync(parentPhone, 6))[5]));
    }

    [Fact]
    public async Task Certificate_is_verified_publicly_by_number_and_by_the_token_printed_on_it()
    {
        // Verification by number needs no sign-in.
        var byNumber = await ReadAsync(await app.NewClient().GetAsync($"/public/certificates/verify?number={app.CertificateNumber}"));
        Assert.True(byNumber.GetProperty("found").GetBoolean());
        Assert.Equal("Adwoa Mensah", byNumber.GetProperty("studentName").GetString());
        Assert.Equal("Good Conduct", byNumber.GetProperty("title").GetString());

        var printed = await PdfTextAsync(await app.DownloadAsync(app.CertificateUrl));
        // Reads the token from the verify link printed in the PDF text.
        var token = Regex.Match(printed, @"/verify/c/(\w+)").Groups[1].Value;
        var byToken = await ReadAsync(await app.NewClient().GetAsync($"/public/certificates/verify/{token}"));
        Assert.Equal(app.CertificateNumber, byToken.GetProperty("certificateNumber").GetString());
        // An unknown number is reported with found false, not a 404.
        Assert.False((await ReadAsync(await app.NewClient().GetAsync("/public/certificates/verify?number=NO-SUCH-NUMBER"))).GetProperty("found").GetBoolean());
    }

    [Fact]
    public async Task Files_are_served_from_their_stable_address()
    {
        // The stored address is absolute; only its path and query are reused on the test client.
        var response = await app.NewClient().GetAsync(new Uri(app.CertificateUrl).PathAndQuery);
        var pdf = await response.Content.ReadAsByteArrayAsync();
        // The first four bytes of a PDF file are "%PDF".
        Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
        Assert.Contains(app.CertificateNumber, await PdfTextAsync(pdf));
        // A random id gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await app.NewClient().GetAsync($"/files/{Guid.NewGuid()}")).StatusCode);
    }

    [Fact]
    public async Task School_group_owner_signs_in_to_the_dashboard_until_unlinked_and_deactivated()
    {
        var group = await ReadAsync(await app.Platform.PostAsJsonAsync("/platform/school-groups", new { Name = "Mensah Schools " + app.Tag, OwnerName = "Ama Mensah", OwnerEmail = $"group-{app.Tag}@owner.test" }));
        var route = $"/platform/school-groups/{group.GetProperty("id")}";
        // Renames the group; the sign-in below expects the new name.
        await ReadAsync(await app.Platform.PutAsJsonAsync(route, new { Name = "Mensah Schools Trust " + app.Tag, OwnerName = "Ama Mensah", OwnerEmail = $"group-{app.Tag}@owner.test" }));
        foreach (var schoolId in new[] { app.SchoolId, app.OtherSchoolId })
            await ReadAsync(await app.Platform.PostAsJsonAsync(route + "/schools", new { SchoolId = schoolId }));
        var owner = await ReadAsync(await app.Platform.PostAsJsonAsync(route + "/owners", new { Email = $"owner-{app.Tag}@owner.test", Name = "Ama Mensah", Password = "Group#Pass2026" }));

        var client = app.NewClient();
        // Later calls on this client run under this sign-in.
        await ReadAsync(await client.PostAsJsonAsync("/group/auth/login", new { Email = $"owner-{app.Tag}@owner.test", Password = "Group#Pass2026", TurnstileToken }));
        Assert.Equal("Mensah Schools Trust " + app.Tag, (await ReadAsync(await client.GetAsync("/group/auth/me"))).GetProperty("schoolGroupName").GetString());
        async Task<List<Guid>> SchoolsAsync() => (await ReadAsync(await client.GetAsync("/group/dashboard"))).GetProperty("schools").EnumerateArray().Select(s => s.GetProperty("schoolId").GetGuid()).ToList();
        // Reads the first school's three counters as whole numbers.
        async Task<long[]> HillsideAsync()
        {
            var hillside = (await ReadAsync(await client.GetAsync("/group/dashboard"))).GetProperty("schools").EnumerateArray().Single(s => s.GetProperty("schoolId").GetGuid() == app.SchoolId);
            return [.. new[] { "activeStudentCount", "feeCollectedThisTerm", "arrearsOutstanding" }.Select(name => hillside.GetProperty(name).GetInt64())];
        }
        var before = await HillsideAsync();
        // Bills 500 and pays 200.
        await app.BilledStudentAsync("Yaa", 500m, 200m);
        // One more student; 200.00 collected and 300.00 owed, in pesewas.
        Assert.Equal([before[0] + 1, before[1] + 20000, before[2] + 30000], await HillsideAsync());
        // Compared after sorting, so the dashboard's order doesn't matter.
        Assert.Equal(new[] { app.SchoolId, app.OtherSchoolId }.Order(), (await SchoolsAsync()).Order());

        await ReadAsync(await app.Platform.DeleteAsync($"{route}/schools/{app.OtherSchoolId}"));
        // After unlinking, only the first school is listed.
        Assert.Equal([app.SchoolId], await SchoolsAsync());
        await ReadAsync(await app.Platform.PostAsync($"{route}/owners/{owner.GetProperty("id")}/deactivate", null));
        // Deactivating the owner ends the sign-in already made, not just new ones.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/group/auth/me")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.NewClient().PostAsJsonAsync("/group/auth/login", new { Email = $"owner-{app.Tag}@owner.test", Password = "Group#Pass2026", TurnstileToken })).StatusCode);
        var detail = await ReadAsync(await app.Platform.GetAsync(route));
        // The console's detail agrees with what the owner last saw.
        Assert.Equal([app.SchoolId], detail.GetProperty("memberSchools").EnumerateArray().Select(s => s.GetProperty("id").GetGuid()));
        Assert.False(detail.GetProperty("owners").EnumerateArray().Single(o => o.GetProperty("email").GetString() == $"owner-{app.Tag}@owner.test").GetProperty("isActive").GetBoolean());
    }
}

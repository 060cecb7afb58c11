/*
 * Runs a school's payroll end to end through its HTTP API and checks every figure against sums
 * worked by hand from the statutory rates. PayrollApp builds one shared fixture: two staff with
 * pay profiles and a platform-verified Hubtel account on the fixture's school. It also has helpers
 * that set up separate schools with automatic payment turned on, and that fill a school wallet
 * through a parent's online payment. All PayrollTests share that one school, so each test that
 * makes a run uses its own month, and any test that changes school-wide rates puts them back.
 * Every payout action takes three steps in order: request a code, read it from the admin's mail,
 * then post the action with that code.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using RennoRex.Tests.Platform;

namespace RennoRex.Tests.People;

/// <summary>
/// A school with two staff on payroll, Ama paid by mobile money and Kofi by bank, and a Hubtel
/// payment account the platform has verified with a disbursement account, as a school has before it
/// pays staff through Hubtel; on <see cref="PlatformApp"/>, whose owner runs the payroll jobs.
/// </summary>
public class PayrollApp : PlatformApp
{
    /// <summary>
    /// Ama's staff record as the API returned it. Tests pass it to LineOf, which matches run lines
    /// on its "id", and read her "email" from it for payslip mails.
    /// </summary>
    public JsonElement Ama { get; private set; }
    /// <summary>
    /// Kofi's staff record. He is the only bank-paid staff member in the fixture school, which is
    /// why the bank upload CSV has one data row, his.
    /// </summary>
    public JsonElement Kofi { get; private set; }
    /// <summary>
    /// Ama's contact phone, given when she is added as staff. Payslip text messages are read from
    /// this number.
    /// </summary>
    public string AmaPhone { get; } = Outside.NewPhone();
    /// <summary>
    /// A second number used as Ama's mobile money wallet, so the payout recipient in the finance
    /// log can be told apart from her contact phone.
    /// </summary>
    public string AmaWallet { get; } = Outside.NewPhone();

    /// <summary>
    /// Setup order matters. Staff come first, then their profiles, which need the staff ids, and
    /// the Hubtel account last.
    /// </summary>
    public override async Task InitializeAsync()
    {
        // The base setup runs before anything here uses Admin, School or SchoolId.
        await base.InitializeAsync();
        // Ama is given an explicit phone so her texts can be read later. Kofi is added without
        // one.
        Ama = await AddStaffAsync("Ama", "Payroll", AmaPhone);
        Kofi = await AddStaffAsync("Kofi", "Payroll");
        // Ama's profile gives gross pay of 3000 + 500 = 3500 with a 100 welfare deduction. These
        // are the inputs behind the hand-worked PAYE, SSNIT and net figures in the tests.
        await ReadAsync(await Admin.PutAsJsonAsync(School($"payroll/staff/{Ama.GetProperty("id")}/profile"), new
        {
            BasicSalaryMajor = 3000m, SsnitNumber = "C123456789012", TinNumber = "P0012345678",
            Allowances = new[] { new { Name = "Transport", AmountMajor = 500m } },
            Deductions = new[] { new { Name = "Welfare", AmountMajor = 100m } },
            PayoutChannel = "MobileMoney", MomoNetwork = "mtn-gh", MomoNumber = AmaWallet, ResolvedAccountName = "Ama Payroll",
        }));
        // Kofi has only a basic salary and a bank payout, so his gross pay equals his basic of
        // 1500. His resolved account name is what the CSV narration and finance log use.
        await ReadAsync(await Admin.PutAsJsonAsync(School($"payroll/staff/{Kofi.GetProperty("id")}/profile"), new
        {
            BasicSalaryMajor = 1500m, PayoutChannel = "BankAccount", BankCode = "300301", BankAccountNumber = "0011223344", ResolvedAccountName = "Kofi Payroll",
        }));

        // Tests that pay out through Hubtel need this account to be verified with a disbursement
        // account.
        await VerifiedHubtelAccountAsync(Admin, SchoolId);
    }

    /// <summary>
    /// Uses two clients in turn: the school's admin submits the account request, then the platform
    /// client verifies it by the id the submission returned.
    /// </summary>
    private async Task VerifiedHubtelAccountAsync(HttpClient admin, Guid schoolId)
    {
        // The team email is built from the school id, so every school that calls this submits a
        // different address.
        var form = new MultipartFormDataContent
        {
            { new StringContent($"hubtel-{schoolId:N}@school.test"), "HubtelTeamEmail" },
            { new StringContent(Outside.NewPhone()), "HubtelTeamPhone" },
        };
        // Each of the three documents is the same short PDF-headed byte string. It is sent under a
        // field named after the document, with a ".pdf" file name and an application/pdf content
        // type.
        foreach (var document in new[] { "SchoolCertificate", "GraCertificate", "Logo" })
            form.Add(new ByteArrayContent(Encoding.ASCII.GetBytes("%PDF-1.4 document")) { Headers = { ContentType = new("application/pdf") } }, document, document + ".pdf");
        var account = await ReadAsync(await admin.PostAsync($"/school/{schoolId}/hubtel-account", form));
        // Verification sets the API credentials, a merchant account and a disbursement account
        // number. The response is passed through ReadAsync, so a failed verify stops setup here.
        await ReadAsync(await Platform.PostAsJsonAsync($"/platform/hubtel-accounts/{account.GetProperty("id")}/verify",
            new { ApiKey = "local", ApiSecret = "local", MerchantAccount = "2020000", DisbursementAccountNumber = "2020001" }));
    }

    /// <summary>
    /// A school of its own (the fixture's school keeps runs for fixed months), set up, with a verified Hubtel account, its pay day
    /// and reminder lead days set, and automatic payment turned on with the code mailed to its admin; its admin, and the
    /// office address the payroll jobs write to, and its id.
    /// </summary>
    public async Task<(HttpClient Admin, Func<string, string> Path, string Email, Guid Id)> AutoPaySchoolAsync(string name, int payDay, int leadDays)
    {
        // A separate school keeps the auto-pay tests from seeing runs or schedule changes made by
        // tests on the fixture's school.
        var (id, adminEmail, admin) = await AddSchoolWithAdminAsync(name);
        // Local helper that puts this school's route in front of a relative API path.
        string Path(string path) => $"/school/{id}/{path}";
        await SetUpSchoolAsync(admin, id);
        await VerifiedHubtelAccountAsync(admin, id);
        // The schedule is saved before automatic payment is enabled, so the jobs find the chosen
        // pay day and lead days.
        await ReadAsync(await admin.PutAsJsonAsync(Path("payroll/schedule"), new { PayDayOfMonth = payDay, ReminderLeadDays = leadDays }));
        (await admin.PostAsync(Path("payroll/schedule/auto-disburse/request-code"), null)).EnsureSuccessStatusCode();
        // The six-digit code comes from the admin's mail with the confirmation subject. The enable
        // call below is checked against it.
        var code = Outside.SixDigitCode(await Outside.MailAsync(adminEmail, "Confirm changing the automatic payroll payment setting"));
        await ReadAsync(await admin.PostAsJsonAsync(Path("payroll/schedule/auto-disburse"), new { Enabled = true, Code = code }));
        // The returned address is the office address built from the school name's slug, not the
        // admin's sign-in email. The reminder and not-paid mails are read from it.
        return (admin, Path, $"{SlugOf(name)}@school.test", id);
    }

    /// <summary>
    /// A school's wallet filled as parents fill it: fee collection on (with the notification contacts it asks for), a pupil
    /// billed a Tuition fee of 1,000.00 and her mother signed in to the parent portal. Each call pays part of the bill online
    /// and has Paystack report it paid (signed webhook), and returns once the wallet is credited.
    /// </summary>
    public async Task<Func<decimal, Task>> ParentPaysIntoWalletAsync(HttpClient admin, Guid schoolId)
    {
        // Same route-prefixing helper as in AutoPaySchoolAsync, bound to the given school id.
        string Path(string path) => $"/school/{schoolId}/{path}";
        // The notification contacts are saved before fee collection is switched on.
        await ReadAsync(await admin.PutAsJsonAsync(Path("notification-settings"), new { NotificationEmail = $"bursar-{schoolId:N}@school.test", NotificationPhone = Outside.NewPhone() }));
        // Fees and tax are passed to the parent. The balance check below expects each payment to
        // raise the wallet by exactly the amount paid.
        await ReadAsync(await admin.PutAsJsonAsync(Path("fee-settings"), new { CollectFees = true, PassCollectionFeesTaxToParent = true }));
        var classId = await AddClassAsync("Basic 3", at: (admin, schoolId));
        var pupil = Id(await AddStudentAsync(classId, "Esi", at: (admin, schoolId)));
        // The first entries of the academic-year and term select lists become the fee template's
        // period.
        var year = Id((await ReadAsync(await admin.GetAsync(Path("academic-years/select"))))[0]);
        var term = Id((await ReadAsync(await admin.GetAsync(Path("terms/select"))))[0]);
        var tuition = Id(await ReadAsync(await admin.PostAsJsonAsync(Path("fee-categories"), new { Name = "Tuition" })));
        // A template for a class with one pupil gives a single bill of 1000, which is read back as
        // the first bill below.
        await ReadAsync(await admin.PostAsJsonAsync(Path("fee-templates"), new { FeeCategoryId = tuition, AcademicYearId = year, TermId = term, Amount = 1000m, ClassRoomIds = new[] { classId } }));
        var bill = Id((await ReadAsync(await admin.GetAsync(Path("bills")))).GetProperty("items")[0]);
        var phone = Outside.NewPhone();
        // The email carries the new phone and the fixture Tag, so each parent gets a different
        // address.
        var email = $"parent-{phone}-{Tag}@home.test";
        await ReadAsync(await admin.PostAsJsonAsync(Path("parents"),
            new { Name = "Efua Mensah", PhoneNumber = phone, Email = email, Relationship = "Mother", StudentIds = new[] { pupil }, EnablePasswordLogin = true }));
        // The parent's password is the text after "Password:" in the portal login mail, and it is
        // used straight away to sign in.
        var parent = await ParentSignInAsync(phone, Outside.ValueAfter(await Outside.MailAsync(email, "parent portal login"), "Password:"));

        // Reads the school's wallet balance in major units through the admin client.
        async Task<decimal> BalanceAsync() => (await ReadAsync(await admin.GetAsync(Path("wallet/balance")))).GetProperty("balanceMajor").GetDecimal();
        // The returned function can be called many times. Each call pays another part of the same
        // bill through the same signed-in parent.
        return async amount =>
        {
            // The target is fixed before paying. For example, a balance of 850 and a payment of 1
            // waits for exactly 851, so any other credit in between keeps the wait from ending.
            var expected = await BalanceAsync() + amount;
            // The parent portal starts a payment for the given amount on this pupil's bill and
            // returns the reference the webhook must carry.
            var started = await ReadAsync(await parent.PostAsJsonAsync($"/parentapp/{pupil}/bills/{bill}/initiate-payment", new { Amount = amount }));
            // The charge is reported as successful for that reference from a new client. The
            // wallet credit may arrive later, hence the wait that follows.
            await Outside.PaystackChargeSuccessAsync(NewClient(), started.GetProperty("reference").GetString()!);
            // Polls the balance until it equals the target. If it never does, it fails with a
            // message naming the amount.
            await EventuallyAsync(async () => await BalanceAsync() == expected, $"the wallet credited with {amount}");
        };
    }
}

/// <summary>
/// Payroll as a school admin runs it: profiles, statutory rates, runs and their payslips, loans,
/// statutory slips and records, the schedule, and payouts confirmed with codes sent to the school's
/// admin contact. Figures are checked against sums worked out by hand from the rates.
/// </summary>
public class PayrollTests(PayrollApp app) : IClassFixture<PayrollApp>
{
    /// <summary>
    /// Shorthand for the fixture school's admin client.
    /// </summary>
    private HttpClient Admin => app.Admin;

    /// <summary>
    /// Every run is for the same year, with the 25th of the given month as pay date. Month 4 gives
    /// a pay date in April and payslips titled "April".
    /// </summary>
    private async Task<JsonElement> CreateRunAsync(int month) =>
        await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("payroll/runs"), new { Year = 2026, Month = month, PayDate = new DateOnly(2026, month, 25) }));

    /// <summary>
    /// Creates a run and approves it. It returns the approve response, which the tests treat as the
    /// run with its lines.
    /// </summary>
    private async Task<JsonElement> ApprovedRunAsync(int month)
    {
        var run = await CreateRunAsync(month);
        return await SchoolApp.ReadAsync(await Admin.PostAsync(app.School($"payroll/runs/{run.GetProperty("id")}/approve"), null));
    }

    /// <summary>
    /// Finds the one line for a staff member by id. Single throws if that staff member has no line
    /// or more than one.
    /// </summary>
    private static JsonElement LineOf(JsonElement run, JsonElement staff) =>
        run.GetProperty("lines").EnumerateArray().Single(l => l.GetProperty("staffId").GetGuid() == staff.GetProperty("id").GetGuid());

    /// <summary>
    /// Reads a decimal property; used for the major-unit money fields.
    /// </summary>
    private static decimal Major(JsonElement element, string name) => element.GetProperty(name).GetDecimal();

    /// <summary>The code in the newest mail to the school's admin contact asking to confirm <paramref name="what"/>.</summary>
    private async Task<string> CodeForAsync(string what) => Outside.SixDigitCode(await Outside.MailAsync(app.AdminEmail, "Confirm " + what));

    /// <summary>
    /// Uses a staff member of its own, so Ama's and Kofi's profiles, which other tests' figures
    /// rest on, are left unchanged.
    /// </summary>
    [Fact]
    public async Task Payroll_profile_is_saved_and_read_back_with_its_gross_pay()
    {
        var staff = await app.AddStaffAsync("Profile");
        var path = app.School($"payroll/staff/{staff.GetProperty("id")}/profile");
        await SchoolApp.ReadAsync(await Admin.PutAsJsonAsync(path, new
        {
            BasicSalaryMajor = 2000m, Allowances = new[] { new { Name = "Housing", AmountMajor = 250.50m }, new { Name = "Fuel", AmountMajor = 100m } },
            PayoutChannel = "MobileMoney", MomoNetwork = "vodafone-gh", MomoNumber = "0201231234",
        }));
        // A bank payout with no bank code or account number is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await Admin.PutAsJsonAsync(path, new { BasicSalaryMajor = 2000m, PayoutChannel = "BankAccount" })).StatusCode);

        var profile = await SchoolApp.ReadAsync(await Admin.GetAsync(path));
        Assert.Equal(2000m, Major(profile, "basicSalaryMajor"));
        // Gross pay is basic plus allowances: 2000 + 250.50 + 100 = 2350.50.
        Assert.Equal(2350.50m, Major(profile, "grossPayMajor"));
        Assert.Equal("MobileMoney", profile.GetProperty("payoutChannel").GetString());
        Assert.Equal("0201231234", profile.GetProperty("momoNumber").GetString());
        // Allowances come back in the order they were sent.
        Assert.Equal(["Housing", "Fuel"], profile.GetProperty("allowances").EnumerateArray().Select(a => a.GetProperty("name").GetString()));
    }

    [Fact]
    public async Task Run_on_the_platform_default_rates_charges_PAYE_SSNIT_and_net_pay_as_worked_by_hand()
    {
        var rates = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("payroll/statutory-rates")));
        // Holds only while no test has left custom rates in place. The override test resets them
        // in its finally block.
        Assert.False(rates.GetProperty("isCustomized").GetBoolean());
        var effective = rates.GetProperty("effective");
        Assert.Equal(0.5m, Major(effective, "ssnitEmployeeTier1RatePercent"));
        Assert.Equal(5m, Major(effective, "tier2EmployeeRatePercent"));
        Assert.Equal(13m, Major(effective, "ssnitEmployerRatePercent"));
        // The default PAYE table has seven bands. The hand-worked PAYE below uses the first four.
        Assert.Equal(7, effective.GetProperty("payeBands").GetArrayLength());

        // A new run starts as Draft.
        var run = await CreateRunAsync(1);
        Assert.Equal("Draft", run.GetProperty("status").GetString());
        // A second create for the same month, with no pay date, is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await Admin.PostAsJsonAsync(app.School("payroll/runs"), new { Year = 2026, Month = 1 })).StatusCode);

        // Ama: basic 3000 + transport 500 = gross 3500. SSNIT tier 1 is 0.5% of basic (15.00),
        // tier 2 5% (150.00), the employer's share 13% (390.00). Taxable: 3500 - 15 - 150 = 3335.
        // PAYE on the 2026 monthly bands: 0-490 at 0%, 490-600 at 5% = 5.50, 600-730 at 10% = 13.00,
        // 730-3335 at 17.5% = 455.875 → 455.88; total 474.38. Net: 3500 - 15 - 150 - 474.38 - 100 (welfare) = 2760.62.
        var ama = LineOf(run, app.Ama);
        Assert.Equal(3500.00m, Major(ama, "grossMajor"));
        Assert.Equal(15.00m, Major(ama, "ssnitEmployeeTier1Major"));
        Assert.Equal(150.00m, Major(ama, "tier2EmployeeMajor"));
        Assert.Equal(390.00m, Major(ama, "ssnitEmployerMajor"));
        Assert.Equal(474.38m, Major(ama, "payeMajor"));
        Assert.Equal(2760.62m, Major(ama, "netPayMajor"));

        // Kofi: basic 1500, no allowances. SSNIT 7.50 and 75.00; taxable 1417.50. PAYE: 5.50 + 13.00
        // + (1417.50 - 730) × 17.5% = 120.3125 → 120.31; total 138.81. Net: 1500 - 7.50 - 75 - 138.81 = 1278.69.
        var kofi = LineOf(run, app.Kofi);
        Assert.Equal(138.81m, Major(kofi, "payeMajor"));
        Assert.Equal(1278.69m, Major(kofi, "netPayMajor"));
        // Employer SSNIT is 13% of Kofi's basic: 1500 × 13% = 195.00.
        Assert.Equal(195.00m, Major(kofi, "ssnitEmployerMajor"));

        // The new run must appear on the first page of the run list.
        var list = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("payroll/runs?page=1&pageSize=50")));
        Assert.Contains(list.GetProperty("items").EnumerateArray(), r => r.GetProperty("id").GetGuid() == run.GetProperty("id").GetGuid());
    }

    [Fact]
    public async Task School_rates_override_the_default_for_a_run_and_reset_back_to_it()
    {
        // The last band's ToMajor is null, which leaves it open above 1000. Tier 2 at 0 means no
        // tier 2 deduction.
        var custom = await SchoolApp.ReadAsync(await Admin.PutAsJsonAsync(app.School("payroll/statutory-rates"), new
        {
            SsnitEmployeeTier1RatePercent = 5.5m, Tier2EmployeeRatePercent = 0m, SsnitEmployerRatePercent = 13m,
            PayeBands = new object[] { new { FromMajor = 0m, ToMajor = 1000m, RatePercent = 0m }, new { FromMajor = 1000m, ToMajor = (decimal?)null, RatePercent = 10m } },
        }));
        Assert.True(custom.GetProperty("isCustomized").GetBoolean());
        // The finally block puts the default rates back even if an assertion fails. Other tests'
        // figures are worked on the defaults.
        try
        {
            // Ama on the school's bands: SSNIT 5.5% of 3000 = 165.00, no tier 2; taxable 3500 - 165 = 3335;
            // PAYE (3335 - 1000) × 10% = 233.50. Net: 3500 - 165 - 233.50 - 100 = 3001.50.
            var ama = LineOf(await CreateRunAsync(2), app.Ama);
            Assert.Equal(165.00m, Major(ama, "ssnitEmployeeTier1Major"));
            Assert.Equal(0m, Major(ama, "tier2EmployeeMajor"));
            Assert.Equal(233.50m, Major(ama, "payeMajor"));
            Assert.Equal(3001.50m, Major(ama, "netPayMajor"));
        }
        finally
        {
            // Deleting the school's rates returns the rates now in effect, which are the defaults
            // again.
            var reset = await SchoolApp.ReadAsync(await Admin.DeleteAsync(app.School("payroll/statutory-rates")));
            Assert.False(reset.GetProperty("isCustomized").GetBoolean());
            Assert.Equal(0.5m, Major(reset.GetProperty("effective"), "ssnitEmployeeTier1RatePercent"));
        }
        // A fresh read confirms the reset outside the delete response.
        Assert.False((await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("payroll/statutory-rates")))).GetProperty("isCustomized").GetBoolean());
    }

    [Fact]
    public async Task Approving_a_draft_run_fixes_it()
    {
        var run = await CreateRunAsync(3);
        var approved = await SchoolApp.ReadAsync(await Admin.PostAsync(app.School($"payroll/runs/{run.GetProperty("id")}/approve"), null));
        Assert.Equal("Approved", approved.GetProperty("status").GetString());
        // The approver is recorded as the admin's email.
        Assert.Equal(app.AdminEmail, approved.GetProperty("approvedBy").GetString());
        // A second approval is refused, and so is recalculating once approved, so an approved
        // run's figures stay as they are.
        Assert.Equal(HttpStatusCode.BadRequest, (await Admin.PostAsync(app.School($"payroll/runs/{run.GetProperty("id")}/approve"), null)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Admin.PostAsync(app.School($"payroll/runs/{run.GetProperty("id")}/recalculate"), null)).StatusCode);
    }

    [Fact]
    public async Task Marking_lines_paid_mails_the_payslip_and_completes_the_run()
    {
        var run = await ApprovedRunAsync(4);
        var ama = LineOf(run, app.Ama);
        var paid = await SchoolApp.ReadAsync(await Admin.PutAsJsonAsync(app.School($"payroll/runs/{run.GetProperty("id")}/lines/{ama.GetProperty("id")}/paid"), new { PaymentMethod = "Cash" }));
        // Paying one line leaves the run Approved; it turns Completed only when every line is
        // paid.
        Assert.Equal("Approved", paid.GetProperty("status").GetString());
        Assert.Equal("Cash", LineOf(paid, app.Ama).GetProperty("paymentMethod").GetString());

        // Marking the line paid mails a payslip, titled with the run's month, to the staff email,
        // with one attachment named payslip.pdf.
        var mail = await Outside.MailAsync(app.Ama.GetProperty("email").GetString()!, "Payslip for April 2026");
        Assert.Equal(["payslip.pdf"], mail.GetProperty("attachments").EnumerateArray().Select(a => a.GetString()));
        Assert.Contains("GHS 2760.62", Outside.Text(mail));
        // Ama's net pay also goes out by text to her contact phone; the newest message is checked.
        Assert.Contains("GHS 2760.62 for April 2026", (await Outside.SmsAsync(app.AmaPhone)).Last().GetProperty("message").GetString());

        // Each line still without paidAt is marked paid by bank transfer. paid is replaced with
        // each response, so after the loop it holds the run's final status.
        foreach (var line in paid.GetProperty("lines").EnumerateArray().Where(l => l.GetProperty("paidAt").ValueKind == JsonValueKind.Null))
            paid = await SchoolApp.ReadAsync(await Admin.PutAsJsonAsync(app.School($"payroll/runs/{run.GetProperty("id")}/lines/{line.GetProperty("id")}/paid"), new { PaymentMethod = "BankTransfer" }));
        Assert.Equal("Completed", paid.GetProperty("status").GetString());
    }

    [Fact]
    public async Task Payslip_PDF_shows_the_lines_figures()
    {
        var run = await ApprovedRunAsync(5);
        var link = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School($"payroll/runs/{run.GetProperty("id")}/lines/{LineOf(run, app.Ama).GetProperty("id")}/payslip")));
        // The endpoint returns a download link; the PDF behind it is fetched and its text
        // extracted.
        var text = await SchoolApp.PdfTextAsync(await app.DownloadAsync(link));
        Assert.Contains("Ama Payroll", text);
        Assert.Contains("May 2026", text);
        Assert.Contains("474.38", text);
        // The PDF writes net pay with a thousands separator, unlike the mail and text messages,
        // which show 2760.62.
        Assert.Contains("2,760.62", text);
    }

    [Fact]
    public async Task Payslip_is_sent_again_on_request()
    {
        var run = await ApprovedRunAsync(6);
        var line = LineOf(run, app.Ama).GetProperty("id");
        var path = app.School($"payroll/runs/{run.GetProperty("id")}/lines/{line}");
        // Asking to resend is refused while the line is still unpaid.
        Assert.Equal(HttpStatusCode.BadRequest, (await Admin.PostAsync(path + "/resend-payslip", null)).StatusCode);
        await SchoolApp.ReadAsync(await Admin.PutAsJsonAsync(path + "/paid", new { PaymentMethod = "MobileMoney" }));
        // Waits for the first payslip mail to arrive, so the resent one is the second.
        await Outside.MailAsync(app.Ama.GetProperty("email").GetString()!, "Payslip for June 2026");

        Assert.Equal(HttpStatusCode.OK, (await Admin.PostAsync(path + "/resend-payslip", null)).StatusCode);
        // Counts the mails whose subject begins with the June payslip subject.
        int Payslips(List<JsonElement> mails) => mails.Count(m => m.GetProperty("subject").GetString()!.StartsWith("Payslip for June 2026"));
        // The mail fetch is repeated through EventuallyAsync until two such mails are there, and
        // then exactly two must be found.
        Assert.Equal(2, Payslips(await SchoolApp.EventuallyAsync(() => Outside.MailAsync(app.Ama.GetProperty("email").GetString()!, 0), mails => Payslips(mails) >= 2)));
    }

    [Fact]
    public async Task Bank_upload_CSV_lists_the_unpaid_bank_lines()
    {
        var run = await ApprovedRunAsync(7);
        // The endpoint returns a link; the file is downloaded and decoded as UTF-8.
        var csv = Encoding.UTF8.GetString(await app.DownloadAsync(await SchoolApp.ReadAsync(await Admin.GetAsync(app.School($"payroll/runs/{run.GetProperty("id")}/bank-upload-csv")))));
        // The text and each row are trimmed, so LF or CRLF line endings both pass and a trailing
        // newline adds no empty row.
        var rows = csv.Trim().Split('\n').Select(r => r.Trim()).ToList();
        Assert.Equal("Account Number,Account Name,Bank Code,Amount,Narration", rows[0]);
        // Only Kofi is paid by bank, so there is a single data row. It holds his net pay of
        // 1278.69, and the narration names the month and his resolved account name.
        Assert.Equal("0011223344,Kofi Payroll,300301,1278.69,Salary July 2026 - Kofi Payroll", Assert.Single(rows.Skip(1)));
    }

    [Fact]
    public async Task Staff_loan_is_repaid_by_hand_and_through_payroll()
    {
        var staff = await app.AddStaffAsync("Loan", "Taker");
        await SchoolApp.ReadAsync(await Admin.PutAsJsonAsync(app.School($"payroll/staff/{staff.GetProperty("id")}/profile"),
            new { BasicSalaryMajor = 2000m, PayoutChannel = "MobileMoney", MomoNetwork = "mtn-gh", MomoNumber = Outside.NewPhone() }));
        // A fixed 300 is to come off each payroll until the 1000 principal is repaid.
        var loan = await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("payroll/loans"), new
        {
            StaffId = staff.GetProperty("id").GetGuid(), Description = "School fees advance", PrincipalAmountMajor = 1000m,
            DeductionType = "FixedAmount", DeductionValue = 300m, SettlementMode = "AutoDeductFromPayroll", IssuedDate = new DateOnly(2026, 7, 1),
        }));
        var loanPath = app.School($"payroll/loans/{loan.GetProperty("id")}");
        // A manual repayment of 100 leaves 1000 − 100 = 900.
        var repaid = await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(loanPath + "/repayments", new { AmountMajor = 100m, RepaidDate = new DateOnly(2026, 7, 15), Notes = "Cash" }));
        Assert.Equal(900m, Major(repaid, "remainingBalanceMajor"));

        // The August run deducts the 300 instalment, and approving it records the repayment.
        var run = await ApprovedRunAsync(8);
        var line = LineOf(run, staff);
        // This staff member's line deductions include the 300 instalment.
        Assert.Contains(line.GetProperty("deductions").EnumerateArray(), d => d.GetProperty("amountMajor").GetDecimal() == 300m);
        var read = await SchoolApp.ReadAsync(await Admin.GetAsync(loanPath));
        // Approving the run records the instalment as a repayment: 900 − 300 = 600 remaining.
        Assert.Equal(600m, Major(read, "remainingBalanceMajor"));
        // Order sorts the source names, so the check does not depend on the order the repayments
        // are listed in.
        Assert.Equal(["ManualEntry", "PayrollDeduction"], read.GetProperty("repayments").EnumerateArray().Select(r => r.GetProperty("source").GetString()).Order());

        // After pausing, the status-filtered list must hold only this loan.
        var paused = await SchoolApp.ReadAsync(await Admin.PutAsJsonAsync(loanPath + "/status", new { Status = "Paused" }));
        Assert.Equal("Paused", paused.GetProperty("status").GetString());
        var listed = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("payroll/loans?page=1&pageSize=20&status=Paused")));
        Assert.Equal(loan.GetProperty("id").GetGuid(), Assert.Single(listed.GetProperty("items").EnumerateArray()).GetProperty("id").GetGuid());
    }

    [Fact]
    public async Task SSNIT_and_PAYE_slips_total_the_runs_lines()
    {
        var run = await ApprovedRunAsync(9);
        // The slips are built for the runs named in the runIds query. The PAYE request without it,
        // below, is refused.
        var query = $"?runIds={run.GetProperty("id")}";
        var ssnit = await SchoolApp.PdfTextAsync(await app.DownloadAsync(await SchoolApp.ReadAsync(await Admin.PostAsync(app.School("payroll/statutory-payments/ssnit-slip" + query), null))));
        // Upper-casing lets the heading and month match whatever case the PDF uses.
        Assert.Contains("SSNIT PAYMENT SLIP", ssnit.ToUpperInvariant());
        Assert.Contains("SEPTEMBER 2026", ssnit.ToUpperInvariant());
        // Ama's employee SSNIT 15.00 + 150.00; Kofi's 7.50 + 75.00.
        Assert.Contains("165.00", ssnit);
        Assert.Contains("82.50", ssnit);

        var paye = await SchoolApp.PdfTextAsync(await app.DownloadAsync(await SchoolApp.ReadAsync(await Admin.PostAsync(app.School("payroll/statutory-payments/paye-slip" + query), null))));
        // The PAYE slip shows each line's PAYE: Ama's 474.38 and Kofi's 138.81.
        Assert.Contains("474.38", paye);
        Assert.Contains("138.81", paye);
        // A slip request with no runIds is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await Admin.PostAsync(app.School("payroll/statutory-payments/paye-slip"), null)).StatusCode);
    }

    [Fact]
    public async Task Statutory_payment_record_is_kept_with_the_periods_it_covers()
    {
        var run = await ApprovedRunAsync(10);
        // The amount is the run's total PAYE, 474.38 + 138.81 = 613.19. The receipt reference
        // carries the fixture Tag so the record can be found again.
        var record = await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("payroll/statutory-payments/records"), new
        {
            PaymentType = "Paye", RunIds = new[] { run.GetProperty("id").GetGuid() }, AmountPaidMajor = 613.19m,
            PaidDate = new DateOnly(2026, 11, 14), ReceiptReference = "GRA-" + app.Tag,
        }));
        // The covered periods come from the given run ids; here that is the single October run.
        Assert.Equal(["October 2026"], record.GetProperty("coveredPeriods").EnumerateArray().Select(p => p.GetString()));

        var records = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("payroll/statutory-payments/records?page=1&pageSize=20&type=Paye")));
        // Single picks out this test's record from any others in the list.
        var kept = records.GetProperty("items").EnumerateArray().Single(r => r.GetProperty("receiptReference").GetString() == "GRA-" + app.Tag);
        Assert.Equal(613.19m, Major(kept, "amountPaidMajor"));
        // The submitter is recorded as the admin's email.
        Assert.Equal(app.AdminEmail, kept.GetProperty("submittedByActor").GetString());
    }

    [Fact]
    public async Task Payroll_schedule_is_saved_and_read_back()
    {
        // The save answers with the stored schedule, including the pay day just sent.
        var saved = await SchoolApp.ReadAsync(await Admin.PutAsJsonAsync(app.School("payroll/schedule"), new { PayDayOfMonth = 27, ReminderLeadDays = 3, LowBalanceAlertThresholdMajor = 500m }));
        Assert.Equal(27, saved.GetProperty("payDayOfMonth").GetInt32());
        // A pay day of 31 is refused; the reminder test's comment puts the last allowed pay day at
        // 28.
        Assert.Equal(HttpStatusCode.BadRequest, (await Admin.PutAsJsonAsync(app.School("payroll/schedule"), new { PayDayOfMonth = 31, ReminderLeadDays = 3 })).StatusCode);

        var read = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("payroll/schedule")));
        Assert.Equal(27, read.GetProperty("payDayOfMonth").GetInt32());
        Assert.Equal(3, read.GetProperty("reminderLeadDays").GetInt32());
        Assert.Equal(500m, Major(read, "lowBalanceAlertThresholdMajor"));
    }

    [Fact]
    public async Task Each_payout_action_mails_and_texts_its_own_confirmation_code()
    {
        // Codes are requested both for one line of a draft run and for the run as a whole.
        var run = await CreateRunAsync(11);
        var line = LineOf(run, app.Ama).GetProperty("id");
        // Each entry pairs a code-request path with its body, which is null where the action needs
        // no details.
        foreach (var (path, body) in new (string, object?)[]
        {
            ("payroll/schedule/auto-disburse/request-code", null),
            ($"payroll/runs/{run.GetProperty("id")}/lines/{line}/send/request-code", null),
            ($"payroll/runs/{run.GetProperty("id")}/disburse-all/request-code", null),
            ("payroll/finance/send-bank/request-code", new { BankCode = "300301", BankAccountNumber = "0099887766", AmountMajor = 10m, Description = "Supplies" }),
            ("payroll/finance/transfer-to-disbursement/request-code", new { AmountMajor = 10m, Description = "Top up" }),
        })
            Assert.Equal(HttpStatusCode.OK, (await Admin.PostAsJsonAsync(app.School(path), body)).StatusCode);

        // Each action has its own mail subject, so each of the five mails is found by its own
        // wording.
        foreach (var what in new[] { "changing the automatic payroll payment setting", "sending this staff payment", "disbursing this payroll run", "sending this bank transfer", "moving this money to your disbursement account" })
        {
            var mail = await Outside.MailAsync(app.AdminEmail, "Confirm " + what);
            Assert.Contains("Confirm this payroll action", Outside.Text(mail));
            // Every confirmation mail carries a code of exactly six digits.
            Assert.Matches(@"^\d{6}$", Outside.SixDigitCode(mail));
        }
        // The codes also go by text to the admin's phone, and at least five such texts must be
        // found.
        Assert.True((await Outside.SmsAsync(app.AdminPhone, 5)).Count(s => s.GetProperty("message").GetString()!.Contains("your code to confirm")) >= 5);
    }

    [Fact]
    public async Task Auto_disburse_is_switched_on_with_the_mailed_code()
    {
        (await Admin.PostAsync(app.School("payroll/schedule/auto-disburse/request-code"), null)).EnsureSuccessStatusCode();
        var code = await CodeForAsync("changing the automatic payroll payment setting");
        // The wrong code can never equal the real one: it is "000000", or "111111" when the real
        // code is "000000". It must be refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await Admin.PostAsJsonAsync(app.School("payroll/schedule/auto-disburse"), new { Enabled = true, Code = code == "000000" ? "111111" : "000000" })).StatusCode);

        var on = await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("payroll/schedule/auto-disburse"), new { Enabled = true, Code = code }));
        Assert.True(on.GetProperty("autoDisburseEnabled").GetBoolean());
        var read = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("payroll/schedule")));
        Assert.True(read.GetProperty("autoDisburseEnabled").GetBoolean());
        // Consent is recorded against the admin who enabled automatic payment.
        Assert.Equal(app.AdminEmail, read.GetProperty("consentGivenByActor").GetString());
    }

    [Fact]
    public async Task Payroll_lines_are_paid_out_through_Hubtel_one_by_one_and_all_at_once()
    {
        var run = await ApprovedRunAsync(12);
        var runPath = app.School($"payroll/runs/{run.GetProperty("id")}");
        var ama = LineOf(run, app.Ama).GetProperty("id");

        (await Admin.PostAsync($"{runPath}/lines/{ama}/send/request-code", null)).EnsureSuccessStatusCode();
        // Sending one line needs its own code. The line then shows Pending.
        var sent = await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync($"{runPath}/lines/{ama}/send", new { Code = await CodeForAsync("sending this staff payment") }));
        Assert.Equal("Pending", LineOf(sent, app.Ama).GetProperty("disbursementStatus").GetString());

        (await Admin.PostAsync($"{runPath}/disburse-all/request-code", null)).EnsureSuccessStatusCode();
        var all = await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync($"{runPath}/disburse-all", new { Code = await CodeForAsync("disbursing this payroll run") }));
        // Kofi's bank line goes out with the rest; Ama's, already in progress, is skipped.
        Assert.True(all.GetProperty("sent").GetInt32() >= 1);
        Assert.True(all.GetProperty("skipped").GetInt32() >= 1);
        // Re-reading the run shows Kofi's line Pending too, after the run-wide payout.
        var after = await SchoolApp.ReadAsync(await Admin.GetAsync(runPath));
        Assert.Equal("Pending", LineOf(after, app.Kofi).GetProperty("disbursementStatus").GetString());

        // The finance log is read as one large page.
        var log = (await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("payroll/finance/log?page=1&pageSize=100")))).GetProperty("items").EnumerateArray().ToList();
        // Single requires exactly one mobile money send for Ama's salary, at her net pay.
        var toAma = log.Single(t => t.GetProperty("description").GetString() == "Salary - Ama Payroll" && t.GetProperty("amountMajor").GetDecimal() == 2760.62m && t.GetProperty("kind").GetString() == "SendMoney");
        // The money went to her wallet number, not her contact phone.
        Assert.Equal(app.AmaWallet, toAma.GetProperty("recipientMsisdn").GetString());
        Assert.Equal("Pending", toAma.GetProperty("status").GetString());
        // Kofi's salary went to his bank account, at his net pay.
        Assert.Contains(log, t => t.GetProperty("description").GetString() == "Salary - Kofi Payroll" && t.GetProperty("amountMajor").GetDecimal() == 1278.69m && t.GetProperty("bankAccountNumber").GetString() == "0011223344");
    }

    [Fact]
    public async Task Money_is_sent_by_mobile_money_and_bank_and_moved_to_the_disbursement_account()
    {
        // Both the collection and disbursement balances of the fixture school read zero.
        var balances = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("payroll/finance/balances")));
        Assert.Equal(0m, Major(balances, "collectionBalanceMajor"));
        Assert.Equal(0m, Major(balances, "disbursementBalanceMajor"));

        // A new wallet number for each run of this test keeps this payout apart in the log.
        var wallet = Outside.NewPhone();
        // The same fields go to the code request and to the payout, because the code is tied to
        // those details.
        var momo = new { RecipientName = "Caterer", RecipientMsisdn = wallet, Channel = "mtn-gh", AmountMajor = 45.5m, Description = "Lunch " + app.Tag };
        (await Admin.PostAsJsonAsync(app.School("payroll/finance/send-momo/request-code"), momo)).EnsureSuccessStatusCode();
        var code = await CodeForAsync("sending this mobile money transfer");
        // The code confirms only the payout it was asked for.
        Assert.Equal(HttpStatusCode.BadRequest, (await Admin.PostAsJsonAsync(app.School("payroll/finance/send-momo"),
            new { momo.RecipientName, momo.RecipientMsisdn, momo.Channel, AmountMajor = 99m, momo.Description, Code = code })).StatusCode);
        // With matching details and the same code, the payout goes through and is recorded as a
        // SendMoney entry.
        var sentMomo = await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("payroll/finance/send-momo"), new { momo.RecipientName, momo.RecipientMsisdn, momo.Channel, momo.AmountMajor, momo.Description, Code = code }));
        Assert.Equal("SendMoney", sentMomo.GetProperty("kind").GetString());
        Assert.Equal(45.5m, Major(sentMomo, "amountMajor"));

        var bank = new { BankCode = "300302", BankAccountNumber = "5566778899", BankAccountName = "Printer Ltd", AmountMajor = 120m, Description = "Printing " + app.Tag };
        (await Admin.PostAsJsonAsync(app.School("payroll/finance/send-bank/request-code"), bank)).EnsureSuccessStatusCode();
        // The bank payout uses a fresh code from its own confirmation mail.
        var sentBank = await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("payroll/finance/send-bank"),
            new { bank.BankCode, bank.BankAccountNumber, bank.BankAccountName, bank.AmountMajor, bank.Description, Code = await CodeForAsync("sending this bank transfer") }));
        Assert.Equal("SendToBank", sentBank.GetProperty("kind").GetString());
        Assert.Equal("5566778899", sentBank.GetProperty("bankAccountNumber").GetString());

        (await Admin.PostAsJsonAsync(app.School("payroll/finance/transfer-to-disbursement/request-code"), new { AmountMajor = 300m, Description = "Payroll float " + app.Tag })).EnsureSuccessStatusCode();
        // Moving money from the collection account to the disbursement account is recorded as
        // BalanceTransfer.
        var moved = await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("payroll/finance/transfer-to-disbursement"),
            new { AmountMajor = 300m, Description = "Payroll float " + app.Tag, Code = await CodeForAsync("moving this money to your disbursement account") }));
        Assert.Equal("BalanceTransfer", moved.GetProperty("kind").GetString());
        Assert.Equal(300m, Major(moved, "amountMajor"));
    }

    [Fact]
    public async Task Finance_log_refreshes_pending_payouts_and_recipients_are_saved()
    {
        var wallet = Outside.NewPhone();
        var momo = new { RecipientName = "Driver", RecipientMsisdn = wallet, Channel = "mtn-gh", AmountMajor = 20m, Description = "Fuel " + app.Tag };
        (await Admin.PostAsJsonAsync(app.School("payroll/finance/send-momo/request-code"), momo)).EnsureSuccessStatusCode();
        await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("payroll/finance/send-momo"),
            new { momo.RecipientName, momo.RecipientMsisdn, momo.Channel, momo.AmountMajor, momo.Description, Code = await CodeForAsync("sending this mobile money transfer") }));

        var log = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("payroll/finance/log?page=1&pageSize=100")));
        // The new payout is found in the log by its wallet number, with status Pending.
        Assert.Contains(log.GetProperty("items").EnumerateArray(), t => t.GetProperty("recipientMsisdn").GetString() == wallet && t.GetProperty("status").GetString() == "Pending");
        // The refresh checks the status of pending payouts. At least one must be checked, and none
        // may be reported unreachable.
        var refreshed = await SchoolApp.ReadAsync(await Admin.PostAsync(app.School("payroll/finance/log/refresh-status"), null));
        Assert.True(refreshed.GetProperty("checked").GetInt32() >= 1);
        Assert.Equal(0, refreshed.GetProperty("unreachable").GetInt32());

        // A recipient is saved for reuse, then found in the MobileMoney-filtered list by id and
        // account number.
        var saved = await SchoolApp.ReadAsync(await Admin.PostAsJsonAsync(app.School("payroll/finance/recipients"),
            new { Kind = "MobileMoney", Label = "Driver " + app.Tag, Channel = "mtn-gh", ChannelName = "MTN Mobile Money", AccountNumber = wallet, AccountName = "Driver" }));
        var listed = await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("payroll/finance/recipients?kind=MobileMoney")));
        Assert.Contains(listed.EnumerateArray(), r => r.GetProperty("id").GetGuid() == saved.GetProperty("id").GetGuid() && r.GetProperty("accountNumber").GetString() == wallet);

        // Deleting answers 204 No Content, and the unfiltered list then no longer holds the
        // recipient.
        Assert.Equal(HttpStatusCode.NoContent, (await Admin.DeleteAsync(app.School($"payroll/finance/recipients/{saved.GetProperty("id")}"))).StatusCode);
        Assert.DoesNotContain((await SchoolApp.ReadAsync(await Admin.GetAsync(app.School("payroll/finance/recipients")))).EnumerateArray(), r => r.GetProperty("id").GetGuid() == saved.GetProperty("id").GetGuid());
    }

    [Fact]
    public async Task Payroll_reminder_drafts_the_coming_pay_days_run_and_mails_the_school_to_approve_it()
    {
        // Pay day is today, or, past the 28th (the last pay day a school can pick), the 1st, whose three days' lead take in today.
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        // For example, on the 30th of a month the pay date becomes the 1st of the next month.
        var payDate = today.Day <= 28 ? today : new DateOnly(today.Year, today.Month, 1).AddMonths(1);
        // A lead of three days puts the chosen pay date inside the reminder window.
        var (admin, path, email, _) = await app.AutoPaySchoolAsync("Reminder School", payDate.Day, 3);

        await app.RunJobsAsync("payroll-reminder");

        // The school is new, so the draft made by the reminder job is its only run.
        var run = Assert.Single((await SchoolApp.ReadAsync(await admin.GetAsync(path("payroll/runs")))).GetProperty("items").EnumerateArray());
        Assert.Equal((payDate.Year, payDate.Month, "Draft"), (run.GetProperty("year").GetInt32(), run.GetProperty("month").GetInt32(), run.GetProperty("status").GetString()));
        // The approval mail goes to the school's office address, with the month name and year in
        // the invariant culture.
        var mail = await Outside.MailAsync(email, $"Approve payroll for {payDate.ToString("MMMM yyyy", CultureInfo.InvariantCulture)}");
        Assert.Contains($"before payday ({payDate.ToString("dd MMM yyyy", CultureInfo.InvariantCulture)})", Outside.Text(mail));
    }

    [Fact]
    public async Task Payroll_auto_disburse_skips_a_run_not_approved_by_pay_day_and_mails_the_school_once()
    {
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        // No school can have its pay day on the 29th to the 31st, so on those days there is nothing to pay.
        if (today.Day > 28) return;
        // With no lead days, today is this school's pay day for the job.
        var (admin, path, email, _) = await app.AutoPaySchoolAsync("Payday School", today.Day, 0);
        // The run is created but never approved.
        await SchoolApp.ReadAsync(await admin.PostAsJsonAsync(path("payroll/runs"), new { today.Year, today.Month, PayDate = today }));

        // The job runs twice, so the test can check that the not-paid mail goes out only once.
        await app.RunJobsAsync("payroll-auto-disburse");
        await app.RunJobsAsync("payroll-auto-disburse");

        var subject = $"Payroll for {today.ToString("MMMM yyyy", CultureInfo.InvariantCulture)} was not paid";
        Assert.Contains("was not approved in time", Outside.Text(await Outside.MailAsync(email, subject)));
        // Exactly one mail with this subject must exist for the school.
        Assert.Single(await Outside.MailAsync(email, 1), m => m.GetProperty("subject").GetString() == subject);
    }

    [Fact]
    public async Task Payroll_auto_disburse_queues_an_approved_run_for_payout_review_once_the_wallet_covers_it_and_only_once()
    {
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        // No school can have its pay day on the 29th to the 31st, so on those days there is nothing to pay.
        if (today.Day > 28) return;
        var (admin, path, _, id) = await app.AutoPaySchoolAsync("Auto Pay School", today.Day, 0);
        var payIntoWallet = await app.ParentPaysIntoWalletAsync(admin, id);
        // Adds a staff member to this school, sets that person's pay profile, and returns the
        // staff record.
        async Task<JsonElement> StaffAsync(string name, object profile)
        {
            var staff = await SchoolApp.ReadAsync(await admin.PostAsync(path("staff"), SchoolApp.StaffForm(name, "Auto", $"{name.ToLowerInvariant()}-{Guid.NewGuid():N}@staff.test", Outside.NewPhone())));
            await SchoolApp.ReadAsync(await admin.PutAsJsonAsync(path($"payroll/staff/{staff.GetProperty("id")}/profile"), profile));
            return staff;
        }
        // On the default rates SSNIT takes 0.5% and tier 2 5% of basic, and PAYE nothing on taxable pay up to 490.
        // Abena: basic 500 less 2.50 and 25.00, net 472.50. Yaw: basic 400 less 2.00 and 20.00, net 378.00. Together 850.50.
        await StaffAsync("Abena", new { BasicSalaryMajor = 500m, PayoutChannel = "MobileMoney", MomoNetwork = "mtn-gh", MomoNumber = Outside.NewPhone() });
        await StaffAsync("Yaw", new { BasicSalaryMajor = 400m, PayoutChannel = "BankAccount", BankCode = "300301", BankAccountNumber = "0055667788" });
        // Kwesi was paid in cash before pay day, so there is nothing left to pay him.
        var kwesi = await StaffAsync("Kwesi", new { BasicSalaryMajor = 300m, PayoutChannel = "BankAccount", BankCode = "300301", BankAccountNumber = "0099001122" });
        var run = await SchoolApp.ReadAsync(await admin.PostAsJsonAsync(path("payroll/runs"), new { today.Year, today.Month, PayDate = today }));
        var runPath = path($"payroll/runs/{run.GetProperty("id")}");
        // run is replaced with the approve response, which LineOf then uses to find Kwesi's line
        // id.
        run = await SchoolApp.ReadAsync(await admin.PostAsync(runPath + "/approve", null));
        await SchoolApp.ReadAsync(await admin.PutAsJsonAsync($"{runPath}/lines/{LineOf(run, kwesi).GetProperty("id")}/paid", new { PaymentMethod = "Cash" }));
        // Lists the school's transfer requests, where a queued payroll payout appears.
        async Task<List<JsonElement>> RequestsAsync() => (await SchoolApp.ReadAsync(await admin.GetAsync(path("transfers?pageSize=100")))).GetProperty("items").EnumerateArray().ToList();

        // 850.00 in the wallet falls 0.50 short of the run.
        await payIntoWallet(850m);
        await app.RunJobsAsync("payroll-auto-disburse");
        // The wallet does not cover the run, so nothing is queued.
        Assert.Empty(await RequestsAsync());

        // With 851.00 it is queued; a second run the same day queues nothing more.
        await payIntoWallet(1m);
        await app.RunJobsAsync("payroll-auto-disburse");
        await app.RunJobsAsync("payroll-auto-disburse");

        var request = Assert.Single(await RequestsAsync());
        // The queued request is a payroll disbursement awaiting review, for the full unpaid total.
        Assert.Equal(("PayrollDisbursement", "PendingReview", 850.50m), (request.GetProperty("kind").GetString(), request.GetProperty("status").GetString(), Major(request, "totalAmountMajor")));
        // The request's lines are read through the platform client. Ordering by recipient name
        // keeps the comparison stable.
        var detail = await SchoolApp.ReadAsync(await app.Platform.GetAsync($"/platform/transfers/{request.GetProperty("id")}"));
        Assert.Equal([("Abena Auto", 472.50m), ("Yaw Auto", 378.00m)],
            detail.GetProperty("lines").EnumerateArray().Select(l => (l.GetProperty("recipientName").GetString(), Major(l, "amountMajor"))).OrderBy(l => l.Item1));
    }

    [Fact]
    public async Task Payroll_low_balance_check_mails_the_school_when_the_disbursement_balance_falls_under_its_threshold()
    {
        // The Hubtel stand-in's disbursement account holds GHS 0.00.
        await SchoolApp.ReadAsync(await Admin.PutAsJsonAsync(app.School("payroll/schedule"), new { PayDayOfMonth = 27, ReminderLeadDays = 3, LowBalanceAlertThresholdMajor = 250m }));

        // The job compares the disbursement balance with the 250 threshold saved just above.
        await app.RunJobsAsync("payroll-low-balance-check");

        // The alert goes to the fixture school's office address, which is built from the fixture
        // Tag.
        var mail = await Outside.MailAsync($"office-{app.Tag}@school.test", "payroll disbursement balance is low");
        // The pattern uses \s+ around the amounts, so line breaks or extra spaces in the mail text
        // still match.
        Assert.Matches(@"dropped to\s+GHS 0\.00\s+, below your alert level of GHS 250\.00", Outside.Text(mail));
    }
}

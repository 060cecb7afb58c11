using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using RalleTo.Domain.Enums;
using RennoRex.Tests.Platform;

namespace RennoRex.Tests.Assess;

[CollectionDefinition(Name)]
public class AssessCollection : ICollectionFixture<AssessApp>
{
    public const string Name = "Assess";
}

/// <summary>
/// RennoRex with Renvovex Assess set up as its users set it up: the platform owner creates the
/// "starter" plan and a seat pack, an organisation in Ghana signs itself up (codes read from the
/// mail and SMS stand-ins), its owner signs in and pays the plan (a signed Paystack webhook), and
/// runs one exam: a paper with six question types, a sitting with four candidates, Kofi's attempt
/// with one wrong answer and an essay the owner marks by hand. The console runs the Assess jobs as
/// <see cref="PlatformApp"/> runs them.
/// </summary>
public class AssessApp : PlatformApp
{
    public const string OrgOwnerPassword = "Assess!Pass123";
    public const string EssayFeedback = "Good start";

    public HttpClient Owner { get; private set; } = null!;
    public string OrgOwnerEmail { get; private set; } = string.Empty;
    public Guid OrgId { get; private set; }
    public string OrgSlug { get; private set; } = string.Empty;
    public string PlanCode => "starter";

    public Guid PaperId { get; private set; }
    public Dictionary<string, Guid> Questions { get; } = [];
    public JsonElement Sitting { get; private set; }
    public Guid SittingId => Sitting.GetProperty("id").GetGuid();
    public string SittingShortId => Sitting.GetProperty("shortLink").GetString()!.Split('/')[^1];
    /// <summary>Seat codes by candidate name.</summary>
    public Dictionary<string, string> Seats { get; } = [];
    public Guid KofiAttemptId { get; private set; }
    public string KofiToken { get; private set; } = string.Empty;

    private readonly Lazy<Task<(HttpClient Client, string Email)>> _nigeria;

    public AssessApp() =>
        _nigeria = new(() => SignUpAsync("Lagos Prep " + Tag, "NG", null));

    /// <summary>A second organisation, in Nigeria, made when a test first asks for it.</summary>
    public Task<(HttpClient Client, string Email)> NigeriaOrgAsync() => _nigeria.Value;

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();

        await ReadAsync(await Platform.PostAsJsonAsync("/platform/assess/plans", new
        {
            Code = PlanCode, Name = "Starter", Kind = "Paid", AmountMajor = 50m, AnnualAmountMajor = 500m,
            IncludedSeatsPerMonth = 100, LogoEnabled = true, CustomColourEnabled = true, ExcelExportEnabled = true,
            AiEnabled = true, AiMonthlyCredits = 20, CertificatesEnabled = true, PaymentsEnabled = true, FileUploadsEnabled = true,
        }));

        (Owner, OrgOwnerEmail) = await SignUpAsync("Lakeside Academy " + Tag, "GH", Outside.NewPhone());
        var me = await ReadAsync(await Owner.GetAsync("/assess/auth/me"));
        OrgId = me.GetProperty("organisationId").GetGuid();
        OrgSlug = me.GetProperty("organisationSlug").GetString()!;

        // The owner pays the plan: a Paystack payment request, paid as Paystack reports it.
        var subscribed = await ReadAsync(await Owner.PostAsJsonAsync("/assess/billing/subscribe", new { PlanCode, Cycle = "Monthly" }));
        await PaymentRequestPaidAsync(subscribed.GetProperty("paymentUrl").GetString()!);
        await EventuallyAsync(async () => (await ReadAsync(await Owner.GetAsync("/assess/billing"))).GetProperty("subscriptionStatus").GetString() == "Active", "plan active");

        await RunExamAsync();
    }

    private async Task RunExamAsync()
    {
        var paper = await ReadAsync(await Owner.PostAsJsonAsync("/assess/papers", new
        {
            Title = "Science test", Description = "End of term", Instructions = "Answer every question.",
            Questions = ExamQuestions,
        }));
        PaperId = paper.GetProperty("id").GetGuid();
        foreach (var q in paper.GetProperty("questions").EnumerateArray())
            Questions[q.GetProperty("type").GetString()!] = q.GetProperty("id").GetGuid();
        await ReadAsync(await Owner.PostAsync($"/assess/papers/{PaperId}/publish", null));

        var sitting = await ReadAsync(await Owner.PostAsJsonAsync("/assess/sittings", new
        {
            Title = "Term 1 science", PaperId, AccessMode = "SeatCodes", DurationMinutes = 30,
            ResultsVisibility = "ScoreAndAnswers", AllowResultPrint = true, CertificateEnabled = true, PassMarkPercent = 50,
        }));
        var candidates = await ReadAsync(await Owner.PostAsJsonAsync($"/assess/sittings/{sitting.GetProperty("id")}/candidates", new
        {
            Candidates = new[] { new { Name = "Kofi Mensah" }, new { Name = "Abena Asante" }, new { Name = "Yaw Boateng" }, new { Name = "Esi Owusu" } },
        }));
        foreach (var c in candidates.GetProperty("candidates").EnumerateArray())
            Seats[c.GetProperty("name").GetString()!] = c.GetProperty("seatCode").GetString()!;
        Sitting = await ReadAsync(await Owner.PostAsync($"/assess/sittings/{sitting.GetProperty("id")}/publish", null));

        // Kofi sits: True/False wrong, the rest right, and an essay for the owner to mark.
        var kofi = await EnterAsync("Kofi Mensah");
        KofiToken = kofi.DefaultRequestHeaders.GetValues("X-Attempt-Token").Single();
        await ReadAsync(await kofi.PutAsJsonAsync("/assess/attempt/answers", new
        {
            TabId = "tab-1",
            Answers = new object[]
            {
                new { QuestionId = Questions["MultipleChoice"], SelectedOptionIndex = 1 },
                new { QuestionId = Questions["TrueFalse"], SelectedOptionIndex = 1 },
                new { QuestionId = Questions["ShortAnswer"], Text = "au" },
                new { QuestionId = Questions["Checkboxes"], Text = "0,2" },
                new { QuestionId = Questions["Number"], Text = "56" },
            },
        }));
        await ReadAsync(await kofi.PostAsJsonAsync("/assess/attempt/submit", new
        {
            TabId = "tab-1",
            Answers = new[] { new { QuestionId = Questions["Essay"], Text = "Plants use sunlight to make sugar from water and carbon dioxide." } },
        }));
        var results = await ReadAsync(await Owner.GetAsync($"/assess/sittings/{SittingId}/results"));
        KofiAttemptId = results.GetProperty("rows").EnumerateArray()
            .Single(r => r.GetProperty("name").GetString() == "Kofi Mensah").GetProperty("attemptId").GetGuid();
        await ReadAsync(await Owner.PutAsJsonAsync($"/assess/sittings/{SittingId}/results/attempts/{KofiAttemptId}/answers/{Questions["Essay"]}",
            new { Marks = 3m, Feedback = EssayFeedback }));
    }

    /// <summary>The six question types of the exam: 13 marks, the essay (5) marked by hand.</summary>
    public static object[] ExamQuestions =>
    [
        new { Type = "MultipleChoice", Text = "Which planet is red?", Marks = 2, Options = new[] { "Venus", "Mars", "Jupiter" }, CorrectOptionIndex = 1 },
        new { Type = "TrueFalse", Text = "Water boils at 100 C at sea level.", Marks = 1, Options = new[] { "True", "False" }, CorrectOptionIndex = 0 },
        new { Type = "ShortAnswer", Text = "What is the chemical symbol of gold?", Marks = 2, AcceptedAnswers = new[] { "Au" } },
        new { Type = "Checkboxes", Text = "Which of these are mammals?", Marks = 2, Options = new[] { "Whale", "Shark", "Bat" }, CorrectIndexes = new[] { 0, 2 } },
        new { Type = "Number", Text = "What is 7 x 8?", Marks = 1, NumberAnswer = 56 },
        new { Type = "Essay", Text = "Explain photosynthesis.", Marks = 5 },
    ];

    /// <summary>A candidate's browser on the exam sitting, entered with their seat code; the attempt token rides along.</summary>
    public async Task<HttpClient> EnterAsync(string candidate, string? shortId = null)
    {
        var client = NewClient();
        var entered = await ReadAsync(await client.PostAsJsonAsync($"/assess/sit/s/{shortId ?? SittingShortId}/enter",
            new { Code = Seats[candidate], TabId = "tab-1" }));
        client.DefaultRequestHeaders.Add("X-Attempt-Token", entered.GetProperty("token").GetString());
        return client;
    }

    /// <summary>
    /// An organisation signs itself up as on the Assess page: the application, the emailed code (and
    /// the SMS code for a Ghana phone), the chosen plan, then the owner's first sign-in with the
    /// mailed password, changed to <see cref="OrgOwnerPassword"/>.
    /// </summary>
    public async Task<(HttpClient Client, string Email)> SignUpAsync(string name, string country, string? phone)
    {
        var email = await ApplyAsync(name, country, phone);
        var temporary = Outside.ValueAfter(await Outside.MailAsync(email, "is approved on Renvovex Assess"), "Temporary password:");
        var owner = await AssessSignInAsync(email, temporary);
        (await owner.PostAsJsonAsync("/assess/auth/change-password", new { CurrentPassword = temporary, NewPassword = OrgOwnerPassword })).EnsureSuccessStatusCode();
        return (owner, email);
    }

    /// <summary>An organisation's application, verified and completed with the starter plan; the contact's email.</summary>
    public async Task<string> ApplyAsync(string name, string country, string? phone)
    {
        var email = $"owner-{Guid.NewGuid():N}"[..20] + "@assess.test";
        var visitor = NewClient();
        var started = await ReadAsync(await visitor.PostAsJsonAsync("/assess/applications", new
        {
            OrganisationName = name, Slug = Slugify(name), ContactName = "Ama Owusu", Email = email, Phone = phone,
            Country = country, Usage = "School", TurnstileToken,
        }));
        var applicationId = started.GetProperty("applicationId").GetGuid();
        var code = Outside.SixDigitCode(await Outside.MailAsync(email, "Verify your email"));
        var phoneCode = phone is null ? null : await Outside.CodeTextedToAsync(phone);
        (await visitor.PostAsJsonAsync($"/assess/applications/{applicationId}/verify", new { Code = code, PhoneCode = phoneCode })).EnsureSuccessStatusCode();
        (await visitor.PostAsJsonAsync($"/assess/applications/{applicationId}/complete", new { PlanCode })).EnsureSuccessStatusCode();
        return email;
    }

    /// <summary>
    /// A new organisation in Ghana whose owner holds GHS 340 to withdraw: payments switched on from the
    /// console, the terms accepted, and an invoice paid online. A sale is held for two days before it
    /// can be withdrawn; its release date is moved into the past.
    /// </summary>
    public async Task<(HttpClient Owner, string Email, Guid OrgId)> OrgWithMoneyAsync()
    {
        var (owner, email) = await SignUpAsync("Cedar College " + Guid.NewGuid().ToString("N")[..8], "GH", Outside.NewPhone());
        var orgId = (await ReadAsync(await owner.GetAsync("/assess/auth/me"))).GetProperty("organisationId").GetGuid();
        await ReadAsync(await Platform.PutAsJsonAsync($"/platform/assess/organizations/{orgId}/features", new { Payments = true }));
        (await owner.PostAsync("/assess/wallet/terms", null)).EnsureSuccessStatusCode();
        var (invoice, token, _) = await SentInvoiceAsync(owner);
        await ChargePaidAsync((await ReadAsync(await NewClient().PostAsJsonAsync($"/assess/invoice/public/{token}/pay", new { }))).GetProperty("paymentUrl").GetString()!);
        await EventuallyAsync(async () => (await ReadAsync(await owner.GetAsync($"/assess/invoices/{invoice.GetProperty("id")}"))).GetProperty("status").GetString() == "Paid", "invoice paid");
        await DbAsync(db => db.AssessWalletEntries.Where(e => e.OrganizationId == orgId && e.Kind == AssessWalletEntryKind.Sale)
            .ExecuteUpdateAsync(e => e.SetProperty(x => x.AvailableAt, DateTimeOffset.UtcNow.AddMinutes(-1))));
        return (owner, email, orgId);
    }

    /// <summary>An invoice of GHS 340 (two lines less a discount) sent by an organisation to a new client; its public token and the client's email.</summary>
    public async Task<(JsonElement Invoice, string Token, string Email)> SentInvoiceAsync(HttpClient owner, int dueInDays = 14)
    {
        var email = $"client-{Guid.NewGuid():N}"[..20] + "@assess.test";
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        var created = await ReadAsync(await owner.PostAsJsonAsync("/assess/invoices", new
        {
            Name = "Client Ltd", Email = email, IssueDate = today, DueDate = today.AddDays(dueInDays), DiscountMinor = 1000,
            Lines = new[] { new { Description = "Exam setting", QuantityHundredths = 200, UnitPriceMinor = 15000L }, new { Description = "Marking", QuantityHundredths = 100, UnitPriceMinor = 5000L } },
        }));
        var sent = await ReadAsync(await owner.PostAsync($"/assess/invoices/{created.GetProperty("id")}/send", null));
        return (sent, sent.GetProperty("link").GetString()!.Split('/')[^1], email);
    }

    /// <summary>The confirmation code mailed to a user who asks for one before a withdrawal or a payout account change.</summary>
    public async Task<string> StepUpCodeAsync(HttpClient user, string email, object request)
    {
        static bool IsCode(JsonElement mail) => mail.GetProperty("subject").GetString()!.Contains("confirmation code");
        var mailbox = "mail?to=" + Uri.EscapeDataString(email);
        var before = (await Outside.ReadAsync(mailbox)).Count(IsCode);
        await ReadAsync(await user.PostAsJsonAsync("/assess/wallet/step-up", request));
        return Outside.SixDigitCode((await EventuallyAsync(() => Outside.ReadAsync(mailbox), mails => mails.Count(IsCode) > before)).Last(IsCode));
    }

    /// <summary>Sets the organisation's payout account to a mobile money number, confirmed with a mailed code.</summary>
    public async Task<JsonElement> SavePayoutAccountAsync(HttpClient user, string email, string number)
    {
        var payout = new { Kind = "MobileMoney", BankCode = "MTN", AccountNumber = number };
        var code = await StepUpCodeAsync(user, email, new { Action = "PayoutAccount", Payout = payout });
        return await ReadAsync(await user.PutAsJsonAsync("/assess/wallet/payout-account", new { payout.Kind, payout.BankCode, payout.AccountNumber, StepUpCode = code }));
    }

    /// <summary>Asks to withdraw an amount, confirmed with a mailed code; the reply as it comes.</summary>
    public async Task<HttpResponseMessage> WithdrawAsync(HttpClient user, string email, decimal amount)
    {
        var code = await StepUpCodeAsync(user, email, new { Action = "Withdrawal", Amount = amount });
        return await user.PostAsJsonAsync("/assess/wallet/withdrawals", new { Amount = amount, StepUpCode = code });
    }

    /// <summary>A team member the owner invites, signed in with the mailed password and changed to <paramref name="password"/>.</summary>
    public async Task<(HttpClient Client, string Email, Guid Id)> NewMemberAsync(string password, string role = "Staff")
    {
        var email = $"staff-{Guid.NewGuid():N}"[..20] + "@assess.test";
        var member = await ReadAsync(await Owner.PostAsJsonAsync("/assess/team", new { Name = "Kwame Asare", Email = email, Role = role }));
        var temporary = Outside.ValueAfter(await Outside.MailAsync(email, "You were added to"), "Temporary password:");
        var client = await AssessSignInAsync(email, temporary);
        (await client.PostAsJsonAsync("/assess/auth/change-password", new { CurrentPassword = temporary, NewPassword = password })).EnsureSuccessStatusCode();
        return (client, email, member.GetProperty("id").GetGuid());
    }

    public async Task<HttpClient> AssessSignInAsync(string email, string password)
    {
        var client = NewClient();
        await ReadAsync(await client.PostAsJsonAsync("/assess/auth/login", new { Email = email, Password = password, TurnstileToken }));
        return client;
    }

    /// <summary>Paystack's "paymentrequest.success" for a payment request whose pay page is <paramref name="paymentUrl"/>.</summary>
    public async Task PaymentRequestPaidAsync(string paymentUrl) =>
        (await Outside.PaystackWebhookAsync(NewClient(), new
        {
            @event = "paymentrequest.success",
            data = new { request_code = paymentUrl.Split('/')[^1], status = "success", paid = true },
        })).EnsureSuccessStatusCode();

    /// <summary>Paystack's "charge.success" for a checkout started at <paramref name="paymentUrl"/>; the amount it was started with.</summary>
    public async Task<long> ChargePaidAsync(string paymentUrl) =>
        (await Outside.PaystackChargeSuccessAsync(NewClient(), paymentUrl.Split('/')[^1])).GetProperty("amount").GetInt64();

    /// <summary>The text of a PDF answer (one that fails throws with its status and body).</summary>
    public static async Task<string> PdfTextAsync(HttpResponseMessage response)
    {
        var bytes = await response.Content.ReadAsByteArrayAsync();
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"{(int)response.StatusCode} {response.RequestMessage?.RequestUri?.PathAndQuery}: {System.Text.Encoding.UTF8.GetString(bytes)}");
        Assert.Equal("application/pdf", response.Content.Headers.ContentType?.MediaType);
        return await SchoolApp.PdfTextAsync(bytes);
    }

    private static string Slugify(string name) => Regex.Replace(name.ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');
}

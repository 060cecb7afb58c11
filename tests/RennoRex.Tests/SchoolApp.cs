using System.Net.Http.Json;
using System.Text.Json;

namespace RennoRex.Tests;

/// <summary>
/// RennoRex with one school set up as its users set one up: the first platform admin (bootstrap), a plan
/// with every feature, subject and grading templates, the school created from the console, its admin
/// signed in with the temporary password mailed to them (read from the mail stand-in) and changed, and
/// the four setup steps done (two subjects, grading, the current year and three terms).
/// Each instance has a database of its own, and its own addresses and phone numbers at the stand-ins.
/// </summary>
public class SchoolApp : RennoRexApp
{
    /// <summary>A browser's Turnstile token: the Turnstile stand-in passes any token that is present.</summary>
    public const string TurnstileToken = "browser-turnstile-token";
    public const string OwnerPassword = "Str0ng!Passw0rd";
    public const string AdminPassword = "N3w!Passw0rd";

    /// <summary>A short random tag, so that addresses, slugs and phone numbers don't meet those of another run.</summary>
    public string Tag { get; } = Guid.NewGuid().ToString("N")[..8];

    public string OwnerEmail => $"owner-{Tag}@platform.test";
    public string AdminEmail => $"head-{Tag}@school.test";
    public string AdminPhone { get; } = Outside.NewPhone();

    /// <summary>Signed in to the platform console as the bootstrapped first admin.</summary>
    public HttpClient Platform { get; private set; } = null!;

    /// <summary>Signed in as the school's admin.</summary>
    public HttpClient Admin { get; private set; } = null!;

    public Guid PlanId { get; private set; }
    public Guid SchoolId { get; private set; }
    public Guid AcademicYearId { get; private set; }
    public List<Guid> TermIds { get; } = [];
    public List<Guid> SubjectIds { get; } = [];

    /// <summary>A route under the school, e.g. School("students") → /school/{id}/students.</summary>
    public string School(string path) => $"/school/{SchoolId}/{path}";

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();

        Platform = NewClient();
        (await Platform.PostAsJsonAsync("/platform/auth/bootstrap", new { Name = "Platform Owner", Email = OwnerEmail, Password = OwnerPassword, TurnstileToken })).EnsureSuccessStatusCode();
        (await Platform.PostAsJsonAsync("/platform/auth/login", new { Email = OwnerEmail, Password = OwnerPassword, TurnstileToken })).EnsureSuccessStatusCode();

        PlanId = (await ReadAsync(await Platform.PostAsJsonAsync("/platform/plans", new
        {
            Code = "ALL", Name = "Everything", AmountMajor = 100m, StudentCount = 1000, StaffCount = 100, RecordYears = 5,
            ParentPortalEnabled = true, CustomDomainEnabled = false, SmsCredit = 100, FeeBillingEnabled = true, PayrollEnabled = true,
            ExpenseTrackingEnabled = true, InventoryManagementEnabled = true, AiDraftingEnabled = true, WhatsAppNotificationsEnabled = true,
            AssessEnabled = true,
        }))).GetProperty("id").GetGuid();

        var templates = new List<Guid>();
        foreach (var (name, code) in new[] { ("Mathematics", "MATH"), ("English Language", "ENG") })
            templates.Add((await ReadAsync(await Platform.PostAsJsonAsync("/platform/subject-templates", new { Name = name, Code = code, IsCore = true }))).GetProperty("id").GetGuid());
        var grading = (await ReadAsync(await Platform.PostAsJsonAsync("/platform/grading-system-templates", new
        {
            Name = "Standard", Type = "Percentage", IsDefault = true,
            Scales = new[]
            {
                new { Grade = "A", MinScore = 80m, MaxScore = 100m, Remark = "Excellent", Order = 1 },
                new { Grade = "B", MinScore = 60m, MaxScore = 79.99m, Remark = "Good", Order = 2 },
                new { Grade = "C", MinScore = 40m, MaxScore = 59.99m, Remark = "Credit", Order = 3 },
                new { Grade = "F", MinScore = 0m, MaxScore = 39.99m, Remark = "Fail", Order = 4 },
            },
        }))).GetProperty("id").GetGuid();

        SchoolId = (await ReadAsync(await Platform.PostAsJsonAsync("/platform/schools", new
        {
            Name = "Hillside School " + Tag, Slug = "hillside-" + Tag, Email = $"office-{Tag}@school.test", Phone = Outside.NewPhone(),
            Address = "1 Hill Road, Accra", Motto = "Upward", AdminEmail, AdminPhone, PlanId, SubscriptionStatus = "Trial", Domain = "",
        }))).GetProperty("school").GetProperty("id").GetGuid();

        var welcome = Outside.Text(await Outside.MailAsync(AdminEmail, "is Live"));
        var temporary = welcome[(welcome.IndexOf("Temporary password:") + "Temporary password:".Length)..].Trim().Split(' ')[0];
        Admin = await SignInAsync(AdminEmail, temporary);
        (await Admin.PutAsJsonAsync($"/school/{SchoolId}/auth/password-change",
            new { CurrentPassword = temporary, NewPassword = AdminPassword, ConfirmPassword = AdminPassword })).EnsureSuccessStatusCode();

        var subjects = await ReadAsync(await Admin.PostAsJsonAsync(School("setup/one/subjects"), new { TemplateIds = templates }));
        SubjectIds.AddRange(subjects.EnumerateArray().Select(s => s.GetProperty("id").GetGuid()));
        await ReadAsync(await Admin.PostAsJsonAsync(School("setup/two/grading"), new { GradingSystemTemplateId = grading }));
        AcademicYearId = (await ReadAsync(await Admin.PostAsJsonAsync(School("setup/three/academic-year"),
            new { Name = $"{DateTime.UtcNow.Year}/{DateTime.UtcNow.Year + 1}", StartYear = DateTime.UtcNow.Year, EndYear = DateTime.UtcNow.Year + 1 }))).GetProperty("id").GetGuid();
        var terms = await ReadAsync(await Admin.PostAsJsonAsync(School("setup/four/terms"),
            new { Terms = new[] { new { Name = "Term 1", Order = 1 }, new { Name = "Term 2", Order = 2 }, new { Name = "Term 3", Order = 3 } } }));
        TermIds.AddRange(terms.EnumerateArray().Select(t => t.GetProperty("id").GetGuid()));
    }

    /// <summary>A new client with its own cookies, as a browser is (sign-ins carry <see cref="TurnstileToken"/>).</summary>
    public HttpClient NewClient() => CreateHttpsClient();

    /// <summary>A new client signed in to the school desk with an email and password, as from a browser.</summary>
    public async Task<HttpClient> SignInAsync(string email, string password)
    {
        var client = NewClient();
        await ReadAsync(await client.PostAsJsonAsync("/auth/login", new { Email = email, Password = password, TurnstileToken }));
        return client;
    }

    /// <summary>The JSON body of a successful reply; a failed one throws with its status and body.</summary>
    public static async Task<JsonElement> ReadAsync(HttpResponseMessage response)
    {
        var body = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"{(int)response.StatusCode} {response.RequestMessage?.Method} {response.RequestMessage?.RequestUri?.PathAndQuery}: {body}");
        return body.Length == 0 ? default : JsonDocument.Parse(body).RootElement.Clone();
    }
}

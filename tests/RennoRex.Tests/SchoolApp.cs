using System.Diagnostics;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using ZalraNex.Database;

namespace RennoRex.Tests;

/// <summary>
/// RennoRex with one school set up as its users set one up: the first platform admin (bootstrap), a plan
/// with every feature, subject and grading templates, the school created from the console, its admin
/// signed in with the temporary password mailed to them (read from the mail stand-in) and changed, and
/// the four setup steps done (two subjects, grading, the current year and three terms).
/// Each instance has a database of its own, and its own addresses and phone numbers at the stand-ins.
/// Below the setup are the ways the tests add classes, students, parents, staff and schools, download
/// files, read PDFs and wait for background work.
/// </summary>
public class SchoolApp : RennoRexApp
{
    /// <summary>A browser's Turnstile token: the Turnstile stand-in passes any token that is present.</summary>
    public const string TurnstileToken = "browser-turnstile-token";
    public const string OwnerPassword = "Str0ng!Passw0rd";
    public const string AdminPassword = "N3w!Passw0rd";

    /// <summary>A 1×1 PNG, for photos and logos.</summary>
    public static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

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

        Admin = await SignInSchoolAdminAsync(AdminEmail, SchoolId);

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

    /// <summary>
    /// The admin of a school created from the console, signed in with the temporary password mailed to them
    /// and changed to <see cref="AdminPassword"/>, as the desk asks.
    /// </summary>
    public async Task<HttpClient> SignInSchoolAdminAsync(string adminEmail, Guid schoolId)
    {
        var temporary = Outside.ValueAfter(await Outside.MailAsync(adminEmail, "is Live"), "Temporary password:");
        var admin = await SignInAsync(adminEmail, temporary);
        await ReadAsync(await admin.PutAsJsonAsync($"/school/{schoolId}/auth/password-change",
            new { CurrentPassword = temporary, NewPassword = AdminPassword, ConfirmPassword = AdminPassword }));
        return admin;
    }

    /// <summary>
    /// Creates a school from the console (a Trial on the fixture's plan) and returns its id. Its name is
    /// <paramref name="name"/> and the tag; its slug, office address ({slug}@school.test) and admin address are
    /// made from them; a <paramref name="domain"/> is given with custom domains allowed for the school.
    /// </summary>
    public async Task<Guid> AddSchoolAsync(string name, string? domain = null)
    {
        var slug = SlugOf(name);
        var created = await ReadAsync(await Platform.PostAsJsonAsync("/platform/schools", new
        {
            Name = $"{name} {Tag}", Slug = slug, Email = $"{slug}@school.test", Phone = Outside.NewPhone(),
            Address = "2 Valley Road, Kumasi", Motto = "Onward", AdminEmail = AdminEmailOf(name), AdminPhone = Outside.NewPhone(),
            PlanId, SubscriptionStatus = "Trial", Domain = domain ?? "", CustomDomainEnabledOverride = domain is null ? (bool?)null : true,
        }));
        return created.GetProperty("school").GetProperty("id").GetGuid();
    }

    /// <summary>The slug of a school added by <see cref="AddSchoolAsync"/>.</summary>
    public string SlugOf(string name) => name.ToLowerInvariant().Replace(' ', '-') + "-" + Tag;

    /// <summary>The admin's address of a school added by <see cref="AddSchoolAsync"/>.</summary>
    public string AdminEmailOf(string name) => $"admin-{SlugOf(name)}@school.test";

    /// <summary>
    /// Creates a school from the console and signs its admin in (see <see cref="SignInSchoolAdminAsync"/>); returns the
    /// school, its admin's email and the signed-in client.
    /// </summary>
    public async Task<(Guid Id, string AdminEmail, HttpClient Admin)> AddSchoolWithAdminAsync(string name, string? domain = null)
    {
        var id = await AddSchoolAsync(name, domain);
        return (id, AdminEmailOf(name), await SignInSchoolAdminAsync(AdminEmailOf(name), id));
    }

    /// <summary>Another school's four setup steps as its admin goes through them: every subject template, the first grading template, this year and one term.</summary>
    public static async Task SetUpSchoolAsync(HttpClient admin, Guid schoolId)
    {
        var subjects = (await ReadAsync(await admin.GetAsync("/setup/subjects"))).EnumerateArray().Select(Id);
        await ReadAsync(await admin.PostAsJsonAsync($"/school/{schoolId}/setup/one/subjects", new { TemplateIds = subjects }));
        var grading = Id((await ReadAsync(await admin.GetAsync("/setup/grading")))[0]);
        await ReadAsync(await admin.PostAsJsonAsync($"/school/{schoolId}/setup/two/grading", new { GradingSystemTemplateId = grading }));
        var year = DateTime.UtcNow.Year;
        await ReadAsync(await admin.PostAsJsonAsync($"/school/{schoolId}/setup/three/academic-year", new { Name = $"{year}/{year + 1}", StartYear = year, EndYear = year + 1 }));
        await ReadAsync(await admin.PostAsJsonAsync($"/school/{schoolId}/setup/four/terms", new { Terms = new[] { new { Name = "Term 1", Order = 1 } } }));
    }

    /// <summary>Adds a class with the given subjects (of this school, or of the school <paramref name="at"/>); returns its id.</summary>
    public async Task<Guid> AddClassAsync(string name, Guid[]? subjectIds = null, (HttpClient Admin, Guid SchoolId)? at = null)
    {
        var (admin, schoolId) = at ?? (Admin, SchoolId);
        return Id(await ReadAsync(await admin.PostAsJsonAsync($"/school/{schoolId}/classes", new { ClassName = name, SubjectIds = subjectIds ?? [] })));
    }

    /// <summary>
    /// Adds a student from the desk's form, enrolled in the class for the current year (of this school, or of the school
    /// <paramref name="at"/>); <paramref name="fields"/> adds or replaces form fields, such as Gender or MotherNumber.
    /// The student as RennoRex answers (id, admissionNumber...).
    /// </summary>
    public async Task<JsonElement> AddStudentAsync(Guid classId, string firstName, string lastName = "Mensah", Dictionary<string, string>? fields = null,
        byte[]? photo = null, (HttpClient Admin, Guid SchoolId)? at = null)
    {
        var form = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["FirstName"] = firstName, ["LastName"] = lastName, ["DateOfBirth"] = "2014-03-01", ["Gender"] = "Female", ["Address"] = "Accra",
            ["EmergencyName"] = "Efua " + lastName, ["EmergencyNumber"] = "0241234567", ["EmergencyRelationship"] = "Mother", ["CurrentClassId"] = classId.ToString(),
        };
        foreach (var (name, value) in fields ?? [])
            form[name] = value;
        var (admin, schoolId) = at ?? (Admin, SchoolId);
        return await ReadAsync(await admin.PostAsync($"/school/{schoolId}/students", Form(form, photo)));
    }

    /// <summary>
    /// The school adds a parent of the given students with password sign-in (by default Kwame Mensah, their father, at
    /// parent-{phone}-{tag}@home.test); the parent as RennoRex answers, and the password mailed to them.
    /// </summary>
    public async Task<(JsonElement Parent, string Password)> AddParentAsync(string phone, IEnumerable<Guid> studentIds, string name = "Kwame Mensah",
        string relationship = "Father", string? email = null)
    {
        email ??= $"parent-{phone}-{Tag}@home.test";
        var parent = await ReadAsync(await Admin.PostAsJsonAsync(School("parents"),
            new { Name = name, PhoneNumber = phone, Email = email, Relationship = relationship, StudentIds = studentIds, EnablePasswordLogin = true }));
        return (parent, Outside.ValueAfter(await Outside.MailAsync(email, "parent portal login"), "Password:"));
    }

    /// <summary>A parent signed in with phone and password as from a browser (session cookie).</summary>
    public async Task<HttpClient> ParentSignInAsync(string phone, string password)
    {
        var client = NewClient();
        await ReadAsync(await client.PostAsJsonAsync("/parent/auth/password-login", new { PhoneNumber = phone, Password = password }));
        return client;
    }

    /// <summary>The staff form as the desk sends it (multipart), with a PNG photo and a WhatsApp number when they are given.</summary>
    public static MultipartFormDataContent StaffForm(string firstName, string lastName, string email, string phone, byte[]? photo = null, string? whatsApp = null)
    {
        var fields = new Dictionary<string, string>
        {
            ["FirstName"] = firstName, ["LastName"] = lastName, ["Gender"] = "Female", ["Email"] = email, ["PhoneNumber"] = phone,
            ["Address"] = "4 Palm Street, Accra", ["EmergencyName"] = "Kojo Mensah", ["EmergencyNumber"] = "0201234567", ["IsTeacher"] = "true",
        };
        if (whatsApp is not null)
            fields["WhatsAppNumber"] = whatsApp;
        return Form(fields, photo);
    }

    /// <summary>Adds a teacher from the desk's staff form, at an address of their own; the staff member as RennoRex answers.</summary>
    public async Task<JsonElement> AddStaffAsync(string firstName, string lastName = "Mensah", string? phone = null, string? whatsApp = null) =>
        await ReadAsync(await Admin.PostAsync(School("staff"),
            StaffForm(firstName, lastName, $"{firstName.ToLowerInvariant()}-{Guid.NewGuid():N}@staff.test", phone ?? Outside.NewPhone(), whatsApp: whatsApp)));

    /// <summary>A multipart form as a browser sends it, with a PNG under "Photo" when one is given.</summary>
    public static MultipartFormDataContent Form(Dictionary<string, string> fields, byte[]? photo = null)
    {
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in fields)
            form.Add(new StringContent(value), name);
        if (photo is not null)
        {
            var file = new ByteArrayContent(photo);
            file.Headers.ContentType = new("image/png");
            form.Add(file, "Photo", "photo.png");
        }
        return form;
    }

    /// <summary>The file behind a download link RennoRex gave (a /files/{id} address), fetched as a browser follows it.</summary>
    public async Task<byte[]> DownloadAsync(string link)
    {
        using var response = await NewClient().GetAsync(new Uri(new Uri("https://localhost"), link).PathAndQuery);
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode} for {link}");
        return await response.Content.ReadAsByteArrayAsync();
    }

    /// <summary>The file behind a reply's download link ("downloadUrl").</summary>
    public Task<byte[]> DownloadAsync(JsonElement file) => DownloadAsync(file.GetProperty("downloadUrl").GetString()!);

    /// <summary>
    /// The text of a PDF through pdftotext, each run of white space made one space: in the order it was drawn, or
    /// with <paramref name="layout"/> as it is laid out on the page, which keeps a table's headings and values in rows.
    /// </summary>
    public static async Task<string> PdfTextAsync(byte[] pdf, bool layout = false)
    {
        Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf, 0, Math.Min(4, pdf.Length)));
        using var process = Process.Start(new ProcessStartInfo("pdftotext", (layout ? "-layout" : "-raw") + " - -") { RedirectStandardInput = true, RedirectStandardOutput = true })!;
        await process.StandardInput.BaseStream.WriteAsync(pdf);
        process.StandardInput.Close();
        var text = await process.StandardOutput.ReadToEndAsync();
        await process.WaitForExitAsync();
        Assert.Equal(0, process.ExitCode);
        return Regex.Replace(text, @"\s+", " ");
    }

    /// <summary>
    /// Reads until <paramref name="done"/> accepts what <paramref name="read"/> gives, for work that a background job
    /// does a little later; after half a minute, the last value read, done or not.
    /// </summary>
    public static async Task<T> EventuallyAsync<T>(Func<Task<T>> read, Func<T, bool> done)
    {
        for (var tries = 0; ; tries++)
        {
            var value = await read();
            if (done(value) || tries == 150) return value;
            await Task.Delay(200);
        }
    }

    /// <summary>Waits until <paramref name="done"/> holds; fails the test, naming <paramref name="what"/>, when it never does.</summary>
    public static async Task EventuallyAsync(Func<Task<bool>> done, string what)
    {
        if (!await EventuallyAsync(done, holds => holds))
            Assert.Fail($"Never happened: {what}.");
    }

    /// <summary>Works on the fixture's database directly: to read what the program stored, or to prepare data as time would (dates moved back).</summary>
    public async Task<T> DbAsync<T>(Func<AppDbContext, Task<T>> work)
    {
        await using var scope = Services.CreateAsyncScope();
        return await work(scope.ServiceProvider.GetRequiredService<AppDbContext>());
    }

    public async Task DbAsync(Func<AppDbContext, Task> work)
    {
        await using var scope = Services.CreateAsyncScope();
        await work(scope.ServiceProvider.GetRequiredService<AppDbContext>());
    }

    /// <summary>The id of a row RennoRex answered with.</summary>
    public static Guid Id(JsonElement row) => row.GetProperty("id").GetGuid();

    /// <summary>The JSON body of a successful reply; a failed one throws with its status and body.</summary>
    public static async Task<JsonElement> ReadAsync(HttpResponseMessage response)
    {
        var body = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"{(int)response.StatusCode} {response.RequestMessage?.Method} {response.RequestMessage?.RequestUri?.PathAndQuery}: {body}");
        return body.Length == 0 ? default : JsonDocument.Parse(body).RootElement.Clone();
    }

    /// <summary>The JSON body of a call's successful reply (see <see cref="ReadAsync(HttpResponseMessage)"/>).</summary>
    public static async Task<JsonElement> ReadAsync(Task<HttpResponseMessage> call) => await ReadAsync(await call);
}

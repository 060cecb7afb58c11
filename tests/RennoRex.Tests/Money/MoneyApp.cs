using System.Net.Http.Json;
using System.Text.Json;
using Hangfire;
using Microsoft.Extensions.DependencyInjection;

namespace RennoRex.Tests.Money;

/// <summary>
/// The school of <see cref="SchoolApp"/> made ready for its money jobs as a school makes itself ready:
/// a class with two students (Ama, with her mother Efua signed in to the parent portal, and Kofi),
/// online fee collection turned on, and a Tuition fee of 400.00 for the first term, billed to both.
/// </summary>
public class MoneyApp : SchoolApp
{
    private static readonly HttpClient OutsideHttp = new() { BaseAddress = new Uri("http://127.0.0.1:5999/") };

    public Guid ClassId { get; private set; }
    public Guid AmaId { get; private set; }
    public Guid KofiId { get; private set; }
    public Guid TuitionId { get; private set; }
    public string ParentPhone { get; } = Outside.NewPhone();
    public string ParentEmail => $"efua-{Tag}@home.test";

    /// <summary>Efua Mensah, Ama's mother, signed in to the parent portal with the password mailed to her.</summary>
    public HttpClient Parent { get; private set; } = null!;

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();

        ClassId = (await ReadAsync(await Admin.PostAsJsonAsync(School("classes"), new { ClassName = "Basic 1", ClassCode = "B1", SubjectIds })))
            .GetProperty("id").GetGuid();
        AmaId = await AddStudentAsync("Ama", "Mensah", ClassId);
        KofiId = await AddStudentAsync("Kofi", "Boateng", ClassId, "Male");

        await ReadAsync(await Admin.PostAsJsonAsync(School("parents"), new
        {
            Name = "Efua Mensah", PhoneNumber = ParentPhone, Email = ParentEmail, Relationship = "Mother", StudentIds = new[] { AmaId }, EnablePasswordLogin = true,
        }));
        await ReadAsync(await Admin.PutAsJsonAsync(School("notification-settings"), new { NotificationEmail = AdminEmail, NotificationPhone = AdminPhone }));
        await ReadAsync(await Admin.PutAsJsonAsync(School("fee-settings"), new { CollectFees = true, PassCollectionFeesTaxToParent = true }));

        var tuition = await ReadAsync(await Admin.PostAsJsonAsync(School("fee-categories"), new { Name = "Tuition" }));
        TuitionId = (await ReadAsync(await Admin.PostAsJsonAsync(School("fee-templates"), new
        {
            FeeCategoryId = tuition.GetProperty("id").GetGuid(), AcademicYearId, TermId = TermIds[0], Amount = 400m, ClassRoomIds = new[] { ClassId },
        }))).GetProperty("id").GetGuid();

        var welcome = Outside.Text(await Outside.MailAsync(ParentEmail, "parent portal login"));
        var password = welcome[(welcome.IndexOf("Password:") + "Password:".Length)..].Trim().Split(' ')[0];
        Parent = NewClient();
        await ReadAsync(await Parent.PostAsJsonAsync("/parent/auth/password-login", new { PhoneNumber = ParentPhone, Password = password }));
    }

    /// <summary>
    /// Each client comes from an address of its own (Cloudflare's CF-Connecting-IP, which RennoRex takes as
    /// the client address), so that its sign-ins count against no other run's per-address login limit.
    /// </summary>
    protected override void ConfigureClient(HttpClient client)
    {
        base.ConfigureClient(client);
        client.DefaultRequestHeaders.Add("CF-Connecting-IP", $"10.{Random.Shared.Next(256)}.{Random.Shared.Next(256)}.{Random.Shared.Next(1, 255)}");
    }

    /// <summary>Adds a student to a class as the admission form does (multipart); they are enrolled in the current year.</summary>
    public async Task<Guid> AddStudentAsync(string firstName, string lastName, Guid classId, string gender = "Female")
    {
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in new Dictionary<string, string>
                 {
                     ["FirstName"] = firstName, ["LastName"] = lastName, ["DateOfBirth"] = "2015-03-04", ["Gender"] = gender,
                     ["Address"] = "2 Palm Street, Accra", ["EmergencyName"] = "Yaw " + lastName, ["EmergencyNumber"] = Outside.NewPhone(),
                     ["EmergencyRelationship"] = "Uncle", ["CurrentClassId"] = classId.ToString(),
                 })
            form.Add(new StringContent(value), name);
        return (await ReadAsync(await Admin.PostAsync(School("students"), form))).GetProperty("id").GetGuid();
    }

    /// <summary>The student's bill made from a fee template.</summary>
    public async Task<JsonElement> BillAsync(Guid studentId, string category)
    {
        var bills = await ReadAsync(await Admin.GetAsync(School("bills?pageSize=100")));
        return bills.GetProperty("items").EnumerateArray()
            .Single(b => b.GetProperty("studentId").GetGuid() == studentId && b.GetProperty("feeCategoryName").GetString() == category);
    }

    /// <summary>
    /// Paystack's charge.success for a payment started here, signed as Paystack signs it, with what the
    /// Paystack stand-in was given when the payment started (amount, currency and metadata), which it returns.
    /// </summary>
    public async Task<JsonElement> PaystackPaidAsync(string reference)
    {
        var kept = (await OutsideHttp.GetFromJsonAsync<JsonElement>("transaction/verify/" + reference)).GetProperty("data");
        var response = await WebhookAsync(client => Outside.PaystackWebhookAsync(client, new
        {
            @event = "charge.success",
            data = new
            {
                reference, status = "success", channel = "mobile_money", paid_at = DateTimeOffset.UtcNow.ToString("O"),
                amount = kept.GetProperty("amount").GetInt64(), currency = kept.GetProperty("currency").GetString(), metadata = kept.GetProperty("metadata"),
            },
        }));
        response.EnsureSuccessStatusCode();
        return kept;
    }

    private static readonly SemaphoreSlim Webhooks = new(1, 1);

    /// <summary>
    /// Sends a provider's webhook. The webhook controllers queue their work through Hangfire's static
    /// BackgroundJob, which uses the process-wide JobStorage.Current that the test host started last has set;
    /// it is pointed at this host's storage while the call is made, as it is in a process that runs one host.
    /// </summary>
    public async Task<HttpResponseMessage> WebhookAsync(Func<HttpClient, Task<HttpResponseMessage>> send)
    {
        await Webhooks.WaitAsync();
        try
        {
            JobStorage.Current = Services.GetRequiredService<JobStorage>();
            return await send(NewClient());
        }
        finally
        {
            Webhooks.Release();
        }
    }

    /// <summary>Webhooks are handled by a background job: waits until <paramref name="done"/> holds.</summary>
    public static async Task<T> EventuallyAsync<T>(Func<Task<T>> read, Func<T, bool> done)
    {
        for (var tries = 0; ; tries++)
        {
            var value = await read();
            if (done(value) || tries == 100) return value;
            await Task.Delay(200);
        }
    }
}

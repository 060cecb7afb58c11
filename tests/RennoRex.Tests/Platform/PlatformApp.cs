using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Hangfire;
using Hangfire.Storage;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using OtpNet;
using ZalraNex.Database;

namespace RennoRex.Tests.Platform;

/// <summary>
/// <see cref="SchoolApp"/> with the owner's two-factor sign-in enrolled (the owner-only actions ask for
/// the password and a current code), and the console's ways of running jobs and making schools.
/// Callers without an address of their own (the test server gives none) are seen as one address of
/// this fixture, so the sign-in rate limits count this fixture's sign-ins only.
/// </summary>
public class PlatformApp : SchoolApp
{
    private readonly string _address = $"10.{Random.Shared.Next(1, 255)}.{Random.Shared.Next(1, 255)}.{Random.Shared.Next(1, 255)}";
    private string _totpSecret = "";

    public Guid OwnerId { get; private set; }
    public List<string> OwnerRecoveryCodes { get; } = [];

    /// <summary>The owner's current authenticator code.</summary>
    public string OwnerCode() => Code(_totpSecret);

    public static string Code(string secret) => new Totp(Base32Encoding.ToBytes(secret)).ComputeTotp();

    /// <summary>The body of an owner-only action: the owner's password, a current code and a note.</summary>
    public object OwnerReauth(string note = "Called the head on the number on file to confirm.") =>
        new { Password = OwnerPassword, Code = OwnerCode(), VerificationNote = note };

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        base.ConfigureWebHost(builder);
        builder.ConfigureServices(services => services.AddSingleton<IStartupFilter>(new CallerAddress(IPAddress.Parse(_address))));
    }

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        OwnerId = (await ReadAsync(await Platform.GetAsync("/platform/auth/me"))).GetProperty("id").GetGuid();
        var begin = await ReadAsync(await Platform.PostAsync("/platform/auth/2fa/begin", null));
        _totpSecret = begin.GetProperty("secret").GetString()!;
        var confirmed = await ReadAsync(await Platform.PostAsJsonAsync("/platform/auth/2fa/confirm",
            new { PendingToken = begin.GetProperty("pendingToken").GetString(), Code = OwnerCode() }));
        OwnerRecoveryCodes.AddRange(confirmed.GetProperty("recoveryCodes").EnumerateArray().Select(c => c.GetString()!));
    }

    /// <summary>A new browser client that comes from an address of its own.</summary>
    public HttpClient NewCaller()
    {
        var client = NewClient();
        client.DefaultRequestHeaders.Add("CF-Connecting-IP", $"10.{Random.Shared.Next(1, 255)}.{Random.Shared.Next(1, 255)}.{Random.Shared.Next(1, 255)}");
        return client;
    }

    /// <summary>Signs a platform admin in to the console, answering the second factor when it is asked for.</summary>
    public async Task<HttpClient> ConsoleSignInAsync(string email, string password, Func<string>? code = null)
    {
        var client = NewCaller();
        var login = await ReadAsync(await client.PostAsJsonAsync("/platform/auth/login", new { Email = email, Password = password, TurnstileToken }));
        if (login.GetProperty("requiresTwoFactor").GetBoolean())
            await ReadAsync(await client.PostAsJsonAsync("/platform/auth/2fa/verify",
                new { ChallengeToken = login.GetProperty("challengeToken").GetString(), Code = code!() }));
        return client;
    }

    /// <summary>
    /// Runs recurring jobs as the console does (POST /platform/jobs/run as the owner), or, for those the
    /// console does not list, as the Hangfire dashboard's trigger does, and waits until each has run.
    /// </summary>
    public async Task RunJobsAsync(params string[] ids)
    {
        var storage = Services.GetRequiredService<JobStorage>();
        var before = LastJobIds(storage, ids);
        var listed = ids.Where(RalleTo.Application.PlatformJobs.PlatformJobsCatalog.IsKnownId).ToList();
        if (listed.Count > 0)
        {
            var run = await ReadAsync(await Platform.PostAsJsonAsync("/platform/jobs/run", new { JobIds = listed }));
            Assert.Equal(listed, run.GetProperty("started").EnumerateArray().Select(s => s.GetString()).ToList());
        }
        foreach (var id in ids.Except(listed))
            Services.GetRequiredService<IRecurringJobManager>().Trigger(id);

        foreach (var id in ids)
            await WaitForJobAsync(storage, () => LastJobIds(storage, [id])[id] is { } job && job != before[id] ? job : null, id);
    }

    /// <summary>Waits until a job started by a request has done its work, as the caller would see it.</summary>
    public static async Task EventuallyAsync(Func<Task<bool>> done, string what)
    {
        for (var tries = 0; !await done(); tries++)
        {
            if (tries == 150) Assert.Fail($"Never happened: {what}.");
            await Task.Delay(200);
        }
    }

    private static async Task WaitForJobAsync(JobStorage storage, Func<string?> find, string name)
    {
        for (var tries = 0; ; tries++)
        {
            if (find() is { } jobId)
            {
                using var connection = storage.GetConnection();
                var state = connection.GetJobData(jobId)?.State;
                if (state == "Succeeded") return;
                if (state is "Failed" or "Scheduled" or "Deleted")
                    Assert.Fail($"Job {name} ended {state}: {string.Join("; ", connection.GetStateData(jobId)?.Data.Select(d => d.Key + "=" + d.Value) ?? [])}");
            }
            if (tries == 300) Assert.Fail($"Job {name} did not finish.");
            await Task.Delay(200);
        }
    }

    private static Dictionary<string, string?> LastJobIds(JobStorage storage, IEnumerable<string> ids)
    {
        using var connection = storage.GetConnection();
        var jobs = connection.GetRecurringJobs(ids.ToList());
        return ids.ToDictionary(id => id, id => jobs.FirstOrDefault(j => j.Id == id)?.LastJobId);
    }

    /// <summary>
    /// The webhook controllers enqueue through Hangfire's static JobStorage.Current, which the host
    /// started last in this test process has set; a webhook test points it back at this host's
    /// storage just before it posts, so that the job runs here, on this fixture's database.
    /// </summary>
    public void UseThisHostsJobStorage() => JobStorage.Current = Services.GetRequiredService<JobStorage>();

    /// <summary>Works on the fixture's database directly, to prepare data the way time would (dates moved back).</summary>
    public async Task DbAsync(Func<AppDbContext, Task> work)
    {
        using var scope = Services.CreateScope();
        await work(scope.ServiceProvider.GetRequiredService<AppDbContext>());
    }

    public async Task<T> DbAsync<T>(Func<AppDbContext, Task<T>> work)
    {
        using var scope = Services.CreateScope();
        return await work(scope.ServiceProvider.GetRequiredService<AppDbContext>());
    }

    /// <summary>Creates a school from the console (Trial, on the fixture's plan) and returns its id.</summary>
    public async Task<Guid> NewSchoolAsync(string name, string? email = null, object? subscriptionStatus = null)
    {
        var slug = name.ToLowerInvariant().Replace(' ', '-') + "-" + Tag;
        var created = await ReadAsync(await Platform.PostAsJsonAsync("/platform/schools", new
        {
            Name = $"{name} {Tag}", Slug = slug, Email = email ?? $"{slug}@school.test", Phone = Outside.NewPhone(),
            Address = "2 Valley Road, Kumasi", Motto = "Onward", AdminEmail = $"admin-{slug}@school.test", AdminPhone = Outside.NewPhone(),
            PlanId, SubscriptionStatus = subscriptionStatus ?? "Trial", Domain = "",
        }));
        return created.GetProperty("school").GetProperty("id").GetGuid();
    }

    /// <summary>
    /// Creates a school from the console and signs its admin in with the mailed temporary password,
    /// changed as the desk asks; returns the school, its admin's email and the signed-in client.
    /// </summary>
    public async Task<(Guid Id, string AdminEmail, HttpClient Admin)> NewSchoolWithAdminAsync(string name)
    {
        var id = await NewSchoolAsync(name);
        var email = $"admin-{name.ToLowerInvariant().Replace(' ', '-')}-{Tag}@school.test";
        var welcome = Outside.Text(await Outside.MailAsync(email, "is Live"));
        var temporary = welcome[(welcome.IndexOf("Temporary password:") + "Temporary password:".Length)..].Trim().Split(' ')[0];
        var admin = NewCaller();
        await ReadAsync(await admin.PostAsJsonAsync("/auth/login", new { Email = email, Password = temporary, TurnstileToken }));
        await ReadAsync(await admin.PutAsJsonAsync($"/school/{id}/auth/password-change", new { CurrentPassword = temporary, NewPassword = AdminPassword, ConfirmPassword = AdminPassword }));
        return (id, email, admin);
    }

    /// <summary>The newest platform notifications the owner sees.</summary>
    public async Task<List<JsonElement>> NotificationsAsync(string kind) =>
        (await ReadAsync(await Platform.GetAsync($"/platform/notifications?pageSize=100&kinds={kind}")))
            .GetProperty("items").EnumerateArray().ToList();

    private sealed class CallerAddress(IPAddress address) : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((context, nextMiddleware) =>
            {
                context.Connection.RemoteIpAddress ??= address;
                return nextMiddleware(context);
            });
            next(app);
        };
    }
}

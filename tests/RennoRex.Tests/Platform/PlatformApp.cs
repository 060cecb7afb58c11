using System.Net.Http.Json;
using System.Text.Json;
using Hangfire;
using Hangfire.Storage;
using Microsoft.Extensions.DependencyInjection;
using OtpNet;

namespace RennoRex.Tests.Platform;

/// <summary>
/// <see cref="SchoolApp"/> with the owner's two-factor sign-in enrolled (the owner-only actions ask for
/// the password and a current code), and the console's ways of signing in and running jobs.
/// </summary>
public class PlatformApp : SchoolApp
{
    private string _totpSecret = "";

    public Guid OwnerId { get; private set; }
    public List<string> OwnerRecoveryCodes { get; } = [];

    /// <summary>The owner's current authenticator code.</summary>
    public string OwnerCode() => Code(_totpSecret);

    public static string Code(string secret) => new Totp(Base32Encoding.ToBytes(secret)).ComputeTotp();

    /// <summary>The body of an owner-only action: the owner's password, a current code and a note.</summary>
    public object OwnerReauth(string note = "Called the head on the number on file to confirm.") =>
        new { Password = OwnerPassword, Code = OwnerCode(), VerificationNote = note };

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

    /// <summary>Signs a platform admin in to the console, answering the second factor when it is asked for.</summary>
    public async Task<HttpClient> ConsoleSignInAsync(string email, string password, Func<string>? code = null)
    {
        var client = NewClient();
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

    /// <summary>The newest platform notifications the owner sees.</summary>
    public async Task<List<JsonElement>> NotificationsAsync(string kind) =>
        (await ReadAsync(await Platform.GetAsync($"/platform/notifications?pageSize=100&kinds={kind}")))
            .GetProperty("items").EnumerateArray().ToList();
}

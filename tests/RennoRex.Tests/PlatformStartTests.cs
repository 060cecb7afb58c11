/*
 * Checks the RennoRex application as it starts: the health endpoint, bootstrapping the first
 * platform admin with password sign-in, and registration of the recurring jobs. The bypass header
 * on the client stands in for the bot-check token in these requests.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Hangfire;
using Hangfire.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace RennoRex.Tests;

/// <summary>
/// RennoRex as it starts: health, the first platform admin, console sign-in and the recurring jobs.
/// </summary>
public class PlatformStartTests(RennoRexApp app) : IClassFixture<RennoRexApp>
{
    // The Turnstile bypass secret from appsettings.json, as a first-party client sends it.
    private const string TurnstileBypass = "local-turnstile-bypass";

    [Fact]
    public async Task Health_answers_healthy()
    {
        var response = await app.CreateHttpsClient().GetAsync("/health");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("Healthy", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task First_admin_is_bootstrapped_once_after_a_self_registered_member_signs_in_and_is_refused_a_wrong_password()
    {
        var client = app.CreateHttpsClient();
        // The header is set once on the client, so the login calls below send no token in their
        // bodies.
        client.DefaultRequestHeaders.Add("X-Turnstile-Bypass", TurnstileBypass);
        var admin = new { Name = "First Admin", Email = "owner@renvovex.test", Password = "Str0ng!Passw0rd" };
        // A self-registered member (inactive until an admin activates it) does not close the first-admin setup.
        (await client.PostAsJsonAsync("/platform/auth/register", admin with { Name = "Early Member", Email = "member@renvovex.test" })).EnsureSuccessStatusCode();

        var created = await client.PostAsJsonAsync("/platform/auth/bootstrap", admin);
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        Assert.True((await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("isOwner").GetBoolean());
        // Bootstrap is refused even with a different email, so it can succeed only once.
        var again = await client.PostAsJsonAsync("/platform/auth/bootstrap", admin with { Email = "second@renvovex.test" });
        Assert.Equal(HttpStatusCode.Conflict, again.StatusCode);

        var wrong = await client.PostAsJsonAsync("/platform/auth/login", new { admin.Email, Password = "not-the-password" });
        Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
        // The failed login leaves the client without a session.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/platform/auth/me")).StatusCode);

        var login = await client.PostAsJsonAsync("/platform/auth/login", new { admin.Email, admin.Password });
        Assert.Equal(HttpStatusCode.OK, login.StatusCode);
        var me = await client.GetFromJsonAsync<JsonElement>("/platform/auth/me");
        Assert.Equal(admin.Email, me.GetProperty("email").GetString());
        Assert.Equal(admin.Name, me.GetProperty("name").GetString());
    }

    [Fact]
    public void Recurring_jobs_register_at_start()
    {
        // Registration failures are written to the log rather than thrown, so the log is searched.
        Assert.DoesNotContain("Failed to register recurring", app.Log);

        using var connection = app.Services.GetRequiredService<JobStorage>().GetConnection();
        var ids = connection.GetRecurringJobs().Select(j => j.Id).ToList();
        Assert.Contains("platform-health-check", ids);
        Assert.Contains("school-deletion-reminders", ids);
        // The exact count means that adding or removing a recurring job requires updating this
        // number.
        Assert.Equal(32, ids.Count);
    }
}

/*
 * Checks the licence endpoint and the write gate on a machine with no licence key, where the store
 * runs a thirty-day trial. The first-run time and the high-water mark are moved in the store
 * through the fixture. They are then put back in finally blocks, so other tests on the shared
 * store can still write. The fake licence server's call log shows whether activation or check-in
 * reached it.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace ZenbeZo.Host.Tests;

/// <summary>
/// The licence as this machine has it: no licence key and no signing key, so the store runs on its
/// trial. The lite clock (first run, high-water mark) is moved in the store, where the host reads it.
/// </summary>
[Collection("lite school")]
public class LiteLicenceTests(LiteSchool school)
{
    private HttpClient Owner => school.Owner;

    private Task<JsonElement> LicenceAsync() => Owner.GetFromJsonAsync<JsonElement>("/lite/licence");

    /// <summary>
    /// Creating a fee category is the write these tests use to see whether the licence allows
    /// writes.
    /// </summary>
    private Task<HttpResponseMessage> WriteAsync(string name) =>
        Owner.PostAsJsonAsync(school.School("fee-categories"), new { name });

    [Fact]
    public async Task Licence_status_is_a_thirty_day_trial_for_this_installation()
    {
        var licence = await LicenceAsync();

        Assert.Equal("Trial", licence.Str("state"));
        Assert.Equal(30, licence.GetProperty("daysLeft").GetInt32());
        Assert.Equal("Free trial: 30 days left.", licence.Str("message"));
        var stored = JsonDocument.Parse(File.ReadAllText(Path.Combine(school.App.StoreFolder, "zenbezo.licence"))).RootElement;
        // The installation id reported matches the one in the licence file in the store folder.
        Assert.Equal(stored.Str("InstallationId"), licence.Str("installationId"));
    }

    /// <summary>
    /// A malformed key is refused before any server call, while a well-formed but unknown one is
    /// sent to the server once and then refused.
    /// </summary>
    [Theory]
    [InlineData("abc", 0)]
    [InlineData("ZBZ-7Q4M-K2PX-99RT", 1)]
    public async Task Activation_with_a_malformed_or_unknown_key_is_refused(string key, int serverCalls)
    {
        // Only calls made after this count are compared, since the server's log is shared across
        // the collection.
        var calls = school.App.LicenceServer.Calls.Count;

        var activate = await Owner.PostAsJsonAsync("/lite/licence/activate", new { licenceKey = key }).RefusedAsync(HttpStatusCode.BadRequest);

        Assert.Equal("invalid_key", JsonDocument.Parse(activate).RootElement.Str("code"));
        Assert.Equal(Enumerable.Repeat("/public/renvovex-lite/activate", serverCalls), school.App.LicenceServer.Calls.Skip(calls));
        Assert.Equal("Trial", (await LicenceAsync()).Str("state"));
    }

    [Fact]
    public async Task Check_in_without_a_licence_asks_nothing_of_the_server()
    {
        var calls = school.App.LicenceServer.Calls.Count;

        var checkIn = await Owner.PostAsync("/lite/licence/check-in", null).RefusedAsync(HttpStatusCode.BadRequest);

        Assert.Equal("no_licence", JsonDocument.Parse(checkIn).RootElement.Str("code"));
        // No new call was logged.
        Assert.Equal(calls, school.App.LicenceServer.Calls.Count);
    }

    [Fact]
    public async Task Writes_go_through_during_the_trial()
    {
        var made = await WriteAsync("Trial write").OkAsync();

        var read = await Owner.GetFromJsonAsync<JsonElement>(school.School($"fee-categories/{made.Str("id")}"));
        Assert.Equal("Trial write", read.Str("name"));
        Assert.True((await LicenceAsync()).GetProperty("canWrite").GetBoolean());
    }

    [Fact]
    public async Task After_the_trial_writes_get_402_while_sign_in_and_reads_go_on()
    {
        // The first-run time is read first so the finally block can put it back.
        var firstRun = school.Store(db => db.LiteInstallations.Single().FirstRunAt);
        // Moving the first run 31 days back puts the store one day past its 30-day trial.
        school.Store(db => db.LiteInstallations.Single().FirstRunAt = firstRun.AddDays(-31));
        try
        {
            var refused = await WriteAsync("After the trial").RefusedAsync(HttpStatusCode.PaymentRequired);

            Assert.Contains("licence_read_only", refused);
            Assert.Contains("Your free trial has ended.", refused);
            // Sign-in and reads still work while writes answer 402.
            await school.SignInOwnerAsync();
            await Owner.GetAsync(school.School("fee-categories")).OkAsync();
            var licence = await LicenceAsync();
            Assert.Equal("ReadOnly", licence.Str("state"));
            Assert.False(licence.GetProperty("canWrite").GetBoolean());
        }
        finally
        {
            school.Store(db => db.LiteInstallations.Single().FirstRunAt = firstRun);
        }
        // With the first run restored, writes go through again.
        await WriteAsync("Trial again").OkAsync();
    }

    [Fact]
    public async Task A_clock_set_back_before_the_last_use_stops_writes_even_in_the_trial()
    {
        var mark = school.Store(db => db.LiteInstallations.Single().HighWaterMark);
        // A high-water mark three days ahead of now makes the current clock look set back.
        school.Store(db => db.LiteInstallations.Single().HighWaterMark = DateTimeOffset.UtcNow.AddDays(3));
        try
        {
            var refused = await WriteAsync("Clock set back").RefusedAsync(HttpStatusCode.PaymentRequired);

            Assert.Contains("The computer's date and time are earlier than the last time ZenbeZo was used.", refused);
            Assert.Equal("ReadOnly", (await LicenceAsync()).Str("state"));
        }
        finally
        {
            school.Store(db => db.LiteInstallations.Single().HighWaterMark = mark);
        }
    }
}

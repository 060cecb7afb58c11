using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace ZenbeZo.Host.Tests;

public class HostTests
{
    private const string Password = "owner-pass-1";

    // Science, from the subject templates the store is set up with.
    private static readonly Guid Science = Guid.Parse("c0000000-0000-0000-0000-000000000003");

    private static async Task<JsonElement> SetUpAsync(HttpClient desktop)
    {
        var setup = await desktop.PostAsJsonAsync("/lite/setup", new
        {
            schoolName = "Akwaaba Basic School", schoolAddress = "Box 1, Kumasi",
            ownerName = "Ama Owusu", ownerUsername = "Ama", ownerPassword = Password,
        });
        Assert.Equal(HttpStatusCode.OK, setup.StatusCode);
        return await setup.Content.ReadFromJsonAsync<JsonElement>();
    }

    private static Task<HttpResponseMessage> SignInAsync(HttpClient desktop, string password) =>
        desktop.PostAsJsonAsync("/lite/auth/login", new { username = "ama", password });

    private static async Task<string> StatusAsync(HttpClient client) =>
        (await client.GetFromJsonAsync<JsonElement>("/lite/status")).GetProperty("status").GetString()!;

    [Fact]
    public async Task A_new_store_answers_health_and_status_and_refuses_writes_without_the_client_header()
    {
        await using var app = new LiteApp();
        var plain = app.CreateClient();

        var health = await plain.GetFromJsonAsync<JsonElement>("/health");
        Assert.Equal("ok", health.GetProperty("status").GetString());
        Assert.Equal("NotSetUp", await StatusAsync(plain));

        var write = await plain.PostAsJsonAsync("/lite/setup", new { schoolName = "X" });
        Assert.Equal(HttpStatusCode.BadRequest, write.StatusCode);
        Assert.Contains("missing_client_header", await write.Content.ReadAsStringAsync());
        Assert.Equal("NotSetUp", await StatusAsync(plain));
        LiteApp.DeleteFolder(app.StoreFolder);
    }

    [Fact]
    public async Task Setup_makes_the_school_and_its_Owner_who_signs_in_with_the_password()
    {
        await using var app = new LiteApp();
        var desktop = app.Desktop();

        var setup = await SetUpAsync(desktop);
        Assert.Equal("Ready", await StatusAsync(desktop));
        var me = await desktop.GetFromJsonAsync<JsonElement>("/lite/auth/me");
        Assert.Equal(setup.GetProperty("ownerUserId").GetGuid(), me.GetProperty("id").GetGuid());
        Assert.Equal(setup.GetProperty("schoolId").GetGuid(), me.GetProperty("schoolId").GetGuid());
        Assert.Equal("Ama Owusu", me.GetProperty("name").GetString());
        Assert.True(me.GetProperty("isOwner").GetBoolean());
        var audit = await desktop.GetStringAsync("/lite/audit");
        Assert.Contains("Akwaaba Basic School", audit);
        Assert.Equal(HttpStatusCode.Conflict, (await desktop.PostAsJsonAsync("/lite/setup", new { schoolName = "Again" })).StatusCode);

        await desktop.PostAsync("/lite/auth/logout", null);
        Assert.Equal(HttpStatusCode.Unauthorized, (await desktop.GetAsync("/lite/auth/me")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await SignInAsync(desktop, "wrong-password")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await SignInAsync(desktop, Password)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await desktop.GetAsync("/lite/auth/me")).StatusCode);
        LiteApp.DeleteFolder(app.StoreFolder);
    }

    [Fact]
    public async Task School_writes_work_in_the_trial_and_get_402_after_it_while_reads_go_on()
    {
        await using var app = new LiteApp();
        var desktop = app.Desktop();
        var school = (await SetUpAsync(desktop)).GetProperty("schoolId").GetGuid();
        var subjects = $"/school/{school}/setup/one/subjects";

        var inTrial = await desktop.PostAsJsonAsync(subjects, new { templateIds = new[] { Science } });
        Assert.Equal(HttpStatusCode.OK, inTrial.StatusCode);

        app.Clock.Now = app.Clock.Now.AddDays(31);
        Assert.Equal(HttpStatusCode.OK, (await SignInAsync(desktop, Password)).StatusCode);
        var afterTrial = await desktop.PostAsJsonAsync(subjects, new { templateIds = new[] { Science } });
        Assert.Equal(HttpStatusCode.PaymentRequired, afterTrial.StatusCode);
        Assert.Contains("licence_read_only", await afterTrial.Content.ReadAsStringAsync());

        Assert.Equal(HttpStatusCode.OK, (await desktop.GetAsync(subjects)).StatusCode);
        var licence = await desktop.GetFromJsonAsync<JsonElement>("/lite/licence");
        Assert.Equal("ReadOnly", licence.GetProperty("state").GetString());
        LiteApp.DeleteFolder(app.StoreFolder);
    }

    [Fact]
    public async Task A_locked_store_opens_with_its_recovery_key_and_not_with_a_wrong_one()
    {
        string folder, recoveryKey;
        await using (var first = new LiteApp())
        {
            folder = first.StoreFolder;
            recoveryKey = (await SetUpAsync(first.Desktop())).GetProperty("recoveryKey").GetString()!;
        }

        // Restarted where the machine secret no longer opens the key file, as on another computer.
        File.Delete(Path.Combine(folder, "zenbezo.machine-secret"));
        await using var app = new LiteApp(folder);
        var desktop = app.Desktop();
        Assert.Equal("Locked", await StatusAsync(desktop));
        Assert.Equal(HttpStatusCode.ServiceUnavailable, (await SignInAsync(desktop, Password)).StatusCode);

        var wrong = await desktop.PostAsJsonAsync("/lite/unlock", new { recoveryKey = "AAAAA-BBBBB-CCCCC-DDDDD-EEEEE" });
        Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
        Assert.Equal("Locked", await StatusAsync(desktop));

        var right = await desktop.PostAsJsonAsync("/lite/unlock", new { recoveryKey = recoveryKey.ToLowerInvariant() });
        Assert.Equal(HttpStatusCode.OK, right.StatusCode);
        Assert.Equal("Ready", await StatusAsync(desktop));
        Assert.Equal(HttpStatusCode.OK, (await SignInAsync(desktop, Password)).StatusCode);
        LiteApp.DeleteFolder(folder);
    }

    [Theory]
    [InlineData("abc", 0)]
    [InlineData("ZBZ-7Q4M-K2PX-99RT", 1)]
    public async Task Activation_with_a_malformed_or_unknown_key_is_refused(string key, int serverCalls)
    {
        await using var app = new LiteApp();
        var desktop = app.Desktop();
        await SetUpAsync(desktop);

        var activate = await desktop.PostAsJsonAsync("/lite/licence/activate", new { licenceKey = key });

        Assert.Equal(HttpStatusCode.BadRequest, activate.StatusCode);
        Assert.Equal("invalid_key", (await activate.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("code").GetString());
        Assert.Equal(serverCalls, app.LicenceServer.Calls.Count);
        Assert.All(app.LicenceServer.Calls, path => Assert.Equal("/public/renvovex-lite/activate", path));
        Assert.Equal("Trial", (await desktop.GetFromJsonAsync<JsonElement>("/lite/licence")).GetProperty("state").GetString());
        LiteApp.DeleteFolder(app.StoreFolder);
    }
}

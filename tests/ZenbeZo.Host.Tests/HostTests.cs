/*
 * Drives the real host over HTTP before setup and around it. NewStore is a class fixture holding
 * one host that several tests read, so those tests must leave it not set up. Tests that set up a
 * school make their own LiteApp and delete its folder themselves. The calls cover health, status,
 * the client-header guard on writes, not_ready before setup, unlocking with the recovery key after
 * the machine secret is lost, and the four setup steps that a school route reports with 410 Gone.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace ZenbeZo.Host.Tests;

/// <summary>A host on a store that is not set up, shared by the tests that look at it before the first run.</summary>
public sealed class NewStore : IDisposable
{
    public LiteApp App { get; } = new();

    public void Dispose()
    {
        App.Dispose();
        // The app is disposed first, so the folder is deleted only after the host has been shut
        // down.
        LiteApp.DeleteFolder(App.StoreFolder);
    }
}

public class HostTests(NewStore store) : IClassFixture<NewStore>
{
    /// <summary>
    /// Reads the status string that /lite/status returns.
    /// </summary>
    private static async Task<string> StatusAsync(HttpClient client) =>
        (await client.GetFromJsonAsync<JsonElement>("/lite/status")).GetProperty("status").GetString()!;

    [Fact]
    public async Task Health_answers_ok_with_the_product_and_process()
    {
        var health = await store.App.CreateClient().GetFromJsonAsync<JsonElement>("/health");

        Assert.Equal("ok", health.Str("status"));
        Assert.Equal("ZenbeZo", health.Str("product"));
        Assert.Equal(Environment.ProcessId, health.GetProperty("processId").GetInt32());
    }

    [Fact]
    public async Task Status_of_a_new_store_is_NotSetUp()
    {
        Assert.Equal("NotSetUp", await StatusAsync(store.App.CreateClient()));
    }

    [Fact]
    public async Task A_write_without_the_client_header_is_refused_and_changes_nothing()
    {
        var plain = store.App.CreateClient();

        // The plain client sends no X-Lite-Client header, so setup is refused with 400 and the
        // store stays NotSetUp.
        var write = await plain.PostAsJsonAsync("/lite/setup", new { schoolName = "X" }).RefusedAsync(HttpStatusCode.BadRequest);

        Assert.Contains("missing_client_header", write);
        Assert.Equal("NotSetUp", await StatusAsync(plain));
    }

    [Fact]
    public async Task Before_setup_the_school_routes_answer_not_ready()
    {
        // Even with the client header, a school route answers 503 before setup, naming not_ready
        // and the current status.
        var users = await store.App.Desktop().GetAsync("/lite/users").RefusedAsync(HttpStatusCode.ServiceUnavailable);

        Assert.Contains("not_ready", users);
        Assert.Contains("NotSetUp", users);
    }

    [Fact]
    public async Task A_locked_store_opens_with_its_recovery_key_and_not_with_a_wrong_one()
    {
        string folder, recoveryKey;
        // The first host is disposed at the end of this block, before a second host opens the same
        // folder.
        await using (var first = new LiteApp())
        {
            folder = first.StoreFolder;
            var setup = await first.Desktop().PostAsJsonAsync("/lite/setup", new
            {
                schoolName = "Akwaaba Basic School", ownerName = "Ama Owusu", ownerUsername = "Ama", ownerPassword = LiteSchool.Password,
            }).OkAsync();
            recoveryKey = setup.Str("recoveryKey");
        }

        // Restarted where the machine secret no longer opens the key file, as on another computer.
        File.Delete(Path.Combine(folder, "zenbezo.machine-secret"));
        await using var app = new LiteApp(folder);
        var desktop = app.Desktop();
        Assert.Equal("Locked", await StatusAsync(desktop));
        // While the store is locked, sign-in answers 503.
        await desktop.PostAsJsonAsync("/lite/auth/login", new { username = "ama", password = LiteSchool.Password })
            .RefusedAsync(HttpStatusCode.ServiceUnavailable);

        // A recovery key that is well formed but wrong gets 400 and leaves the store Locked.
        await desktop.PostAsJsonAsync("/lite/unlock", new { recoveryKey = "AAAAA-BBBBB-CCCCC-DDDDD-EEEEE" }).RefusedAsync(HttpStatusCode.BadRequest);
        Assert.Equal("Locked", await StatusAsync(desktop));

        // The right recovery key is accepted in lower case and moves the store to Ready, after
        // which sign-in works.
        await desktop.PostAsJsonAsync("/lite/unlock", new { recoveryKey = recoveryKey.ToLowerInvariant() }).OkAsync();
        Assert.Equal("Ready", await StatusAsync(desktop));
        await desktop.PostAsJsonAsync("/lite/auth/login", new { username = "ama", password = LiteSchool.Password }).OkAsync();
        LiteApp.DeleteFolder(folder);
    }

    [Fact]
    public async Task Before_the_four_setup_steps_a_school_route_answers_410_with_the_step_to_do()
    {
        await using var app = new LiteApp();
        var owner = app.Desktop();
        var school = (await owner.PostAsJsonAsync("/lite/setup", new
        {
            schoolName = "Akwaaba Basic School", ownerName = "Ama Owusu", ownerUsername = "Ama", ownerPassword = LiteSchool.Password,
        }).OkAsync()).Str("schoolId");
        // Until setup is finished, a school route answers 410 Gone with the next step number in
        // its body.
        async Task<int> StepAsync() =>
            JsonDocument.Parse(await owner.GetAsync($"/school/{school}/classes").RefusedAsync(HttpStatusCode.Gone)).RootElement.GetProperty("step").GetInt32();

        // Subjects, grading, academic year and terms are done in that order, and each accepted
        // POST moves the step on by one. After the terms, the classes route answers OK.
        Assert.Equal(1, await StepAsync());
        await owner.PostAsJsonAsync($"/school/{school}/setup/one/subjects", new { templateIds = new[] { LiteSchool.EnglishTemplate } }).OkAsync();
        Assert.Equal(2, await StepAsync());
        await owner.PostAsJsonAsync($"/school/{school}/setup/two/grading", new { gradingSystemTemplateId = LiteSchool.BeceTemplate }).OkAsync();
        Assert.Equal(3, await StepAsync());
        var year = DateTime.UtcNow.Year;
        // The academic year is named after the current year, with endYear one more than startYear.
        await owner.PostAsJsonAsync($"/school/{school}/setup/three/academic-year", new { name = $"{year}/{year + 1}", startYear = year, endYear = year + 1 }).OkAsync();
        Assert.Equal(4, await StepAsync());
        await owner.PostAsJsonAsync($"/school/{school}/setup/four/terms", new { terms = new[] { new { name = "First Term", order = 1 } } }).OkAsync();
        await owner.GetAsync($"/school/{school}/classes").OkAsync();
        LiteApp.DeleteFolder(app.StoreFolder);
    }
}

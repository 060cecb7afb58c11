using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Hangfire;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing.Handlers;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;

namespace RennoRex.Tests.Public;

/// <summary>
/// The school of <see cref="SchoolApp"/> run as scripts/start-rennorex.sh runs it (the Production
/// environment, so codes are texted to the phone they are for), with a class and the helpers the
/// public and parent tests share. Every client comes from an address of its own (CF-Connecting-IP,
/// which RennoRex takes as the caller's address), as separate phones and browsers do.
/// </summary>
public class PortalApp : SchoolApp
{
    public const string MobileBypass = "local-turnstile-bypass";

    public Guid ClassId { get; private set; }

    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseEnvironment("Production");

    protected override void ConfigureClient(HttpClient client)
    {
        base.ConfigureClient(client);
        client.DefaultRequestHeaders.Add("CF-Connecting-IP", $"10.{Random.Shared.Next(256)}.{Random.Shared.Next(256)}.{Random.Shared.Next(1, 255)}");
    }

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        ClassId = await AddClassAsync("Basic 6");
        await ReadAsync(await Admin.PutAsJsonAsync(School("notification-settings"), new { NotificationEmail = $"alerts-{Tag}@school.test", NotificationPhone = Outside.NewPhone() }));
    }

    public async Task<Guid> AddClassAsync(string name) =>
        (await ReadAsync(await Admin.PostAsJsonAsync(School("classes"), new { ClassName = $"{name} {Tag}", SubjectIds }))).GetProperty("id").GetGuid();

    /// <summary>Adds a student from the desk form (of this school, or of the school <paramref name="at"/>); returns the id and admission number.</summary>
    public async Task<(Guid Id, string AdmissionNumber)> AddStudentAsync(string firstName, string? motherPhone = null, Guid? classId = null, (HttpClient Admin, Guid SchoolId)? at = null)
    {
        var fields = new Dictionary<string, string>
        {
            ["FirstName"] = firstName, ["LastName"] = "Mensah", ["DateOfBirth"] = "2014-03-02", ["Gender"] = "Female",
            ["Address"] = "2 School Lane, Accra", ["EmergencyName"] = "Ama Boateng", ["EmergencyNumber"] = Outside.NewPhone(),
            ["EmergencyRelationship"] = "Aunt", ["CurrentClassId"] = (classId ?? ClassId).ToString(),
        };
        if (motherPhone is not null)
            (fields["MotherName"], fields["MotherNumber"]) = ("Akosua Mensah", motherPhone);
        var form = new MultipartFormDataContent();
        foreach (var (key, value) in fields)
            form.Add(new StringContent(value), key);
        var (admin, schoolId) = at ?? (Admin, SchoolId);
        var student = await ReadAsync(await admin.PostAsync($"/school/{schoolId}/students", form));
        return (student.GetProperty("id").GetGuid(), student.GetProperty("admissionNumber").GetString()!);
    }

    /// <summary>The school adds a parent with password sign-in; the password is read from the mail sent.</summary>
    public async Task<(Guid Id, string Password)> AddParentAsync(string phone, params Guid[] studentIds)
    {
        var email = $"parent-{phone}-{Tag}@home.test";
        var parent = await ReadAsync(await Admin.PostAsJsonAsync(School("parents"),
            new { Name = "Kwame Mensah", PhoneNumber = phone, Email = email, Relationship = "Father", StudentIds = studentIds, EnablePasswordLogin = true }));
        var mail = Outside.Text(await Outside.MailAsync(email, "parent portal login"));
        return (parent.GetProperty("id").GetGuid(), Regex.Match(mail, @"Password:\s*(\S+)").Groups[1].Value);
    }

    /// <summary>A parent signed in with phone and password as from a browser (session cookie).</summary>
    public async Task<HttpClient> ParentSignInAsync(string phone, string password)
    {
        var client = NewClient();
        await ReadAsync(await client.PostAsJsonAsync("/parent/auth/password-login", new { PhoneNumber = phone, Password = password }));
        return client;
    }

    /// <summary>A parent signed in as the mobile app: the tokens come in the body and go back as a bearer token.</summary>
    public async Task<(HttpClient Client, JsonElement Tokens)> ParentMobileSignInAsync(string phone, string password)
    {
        var client = NewClient();
        client.DefaultRequestHeaders.Add("X-Turnstile-Bypass", MobileBypass);
        var me = await ReadAsync(await client.PostAsJsonAsync("/parent/auth/password-login", new { PhoneNumber = phone, Password = password }));
        var tokens = me.GetProperty("tokens");
        client.DefaultRequestHeaders.Authorization = new("Bearer", tokens.GetProperty("accessToken").GetString());
        return (client, tokens);
    }

    /// <summary>
    /// The texts kept for a phone once at least <paramref name="count"/> have arrived. RennoRex passes numbers to
    /// Arkesel as it holds them (mostly local 0XXXXXXXXX), and the stand-in keeps them as sent, so both forms are read.
    /// </summary>
    public static async Task<List<JsonElement>> TextsToAsync(string phone, int count = 1) =>
        await WaitForAsync(async () => (await Outside.ReadAsync("arkesel/messages?to=" + phone))
            .Concat(await Outside.ReadAsync("arkesel/messages?to=" + Outside.International(phone))).ToList(), texts => texts.Count >= count);

    /// <summary>The six-digit code in the newest text to a phone, once <paramref name="count"/> texts have arrived.</summary>
    public static async Task<string> CodeTextedToAsync(string phone, int count = 1)
    {
        var texts = await TextsToAsync(phone, count);
        Assert.True(texts.Count >= count, $"No text to {phone}.");
        return Regex.Match(texts.OrderBy(t => t.GetProperty("at").GetDateTimeOffset()).Last().GetProperty("message").GetString()!, @"\b\d{6}\b").Value;
    }

    /// <summary>
    /// A client for a provider's webhook. The webhook controllers queue their work through Hangfire's static
    /// BackgroundJob, which uses the process-wide JobStorage.Current, set by whichever test host started last;
    /// it is pointed at this host's storage first, as it is in a process that runs one host.
    /// </summary>
    public HttpClient WebhookClient()
    {
        JobStorage.Current = Services.GetRequiredService<JobStorage>();
        return NewClient();
    }

    /// <summary>A file behind a download link (/files/{id}), fetched as a browser follows it.</summary>
    public async Task<byte[]> DownloadAsync(string url) =>
        await NewClient().GetByteArrayAsync(new Uri(new Uri("https://localhost"), url).PathAndQuery);

    public static async Task<string> PdfTextAsync(byte[] pdf)
    {
        using var process = Process.Start(new ProcessStartInfo("pdftotext", "- -") { RedirectStandardInput = true, RedirectStandardOutput = true })!;
        await process.StandardInput.BaseStream.WriteAsync(pdf);
        process.StandardInput.Close();
        var text = await process.StandardOutput.ReadToEndAsync();
        await process.WaitForExitAsync();
        return Regex.Replace(text, @"\s+", " ");
    }

    /// <summary>Polls until <paramref name="read"/> gives a value that <paramref name="done"/> accepts (webhooks are handled by a background job).</summary>
    public static async Task<T> WaitForAsync<T>(Func<Task<T>> read, Func<T, bool> done)
    {
        for (var tries = 0; ; tries++)
        {
            var value = await read();
            if (done(value) || tries == 100) return value;
            await Task.Delay(200);
        }
    }

    /// <summary>A client keeping its cookies in <paramref name="cookies"/>, so that a hub connection can carry them too.</summary>
    public HttpClient CookieClient(CookieContainer cookies) => CreateDefaultClient(new Uri("https://localhost"), new CookieContainerHandler(cookies));

    /// <summary>A SignalR client on the test server, long polling, with the caller's cookies or bearer token.</summary>
    public HubConnection Hub(string path, CookieContainer? cookies = null, string? accessToken = null) =>
        new HubConnectionBuilder()
            .WithUrl(new Uri(new Uri("https://localhost"), path), HttpTransportType.LongPolling, options =>
            {
                options.HttpMessageHandlerFactory = _ => cookies is null
                    ? Server.CreateHandler()
                    : new CookieContainerHandler(cookies) { InnerHandler = Server.CreateHandler() };
                if (accessToken is not null)
                    options.AccessTokenProvider = () => Task.FromResult<string?>(accessToken);
            })
            .Build();
}

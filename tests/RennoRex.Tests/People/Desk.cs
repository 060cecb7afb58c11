using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace RennoRex.Tests.People;

/// <summary>
/// The school fixture whose browsers each come from an address of their own (sent as Cloudflare's
/// CF-Connecting-IP, which RennoRex takes as the client address), so that their sign-ins, the
/// fixture's own included, count against no other run's per-address login limit.
/// </summary>
public class DeskApp : SchoolApp
{
    protected override void ConfigureClient(HttpClient client)
    {
        base.ConfigureClient(client);
        client.DefaultRequestHeaders.Add("CF-Connecting-IP", $"10.{Random.Shared.Next(256)}.{Random.Shared.Next(256)}.{Random.Shared.Next(1, 255)}");
    }
}

/// <summary>
/// What the people and administration tests do as a desk user does: sign in from a browser of
/// their own, read codes and passwords from mail, and open the files the desk links to.
/// </summary>
public static class Desk
{
    public static async Task<(HttpClient Client, JsonElement Me)> SignInAsync(SchoolApp app, string email, string password)
    {
        var client = app.NewClient();
        var me = await SchoolApp.ReadAsync(await client.PostAsJsonAsync("/auth/login", new { Email = email, Password = password, SchoolApp.TurnstileToken }));
        return (client, me);
    }

    /// <summary>The staff form as the desk sends it (multipart), with a PNG photo when one is given.</summary>
    public static MultipartFormDataContent StaffForm(string first, string last, string email, string phone, byte[]? photo = null, string? whatsApp = null)
    {
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in new[]
        {
            ("FirstName", first), ("LastName", last), ("Gender", "Female"), ("Email", email), ("PhoneNumber", phone),
            ("Address", "4 Palm Street, Accra"), ("EmergencyName", "Kojo Mensah"), ("EmergencyNumber", "0201234567"), ("IsTeacher", "true"),
        })
            form.Add(new StringContent(value), name);
        if (whatsApp is not null)
            form.Add(new StringContent(whatsApp), "WhatsAppNumber");
        if (photo is not null)
        {
            var file = new ByteArrayContent(photo);
            file.Headers.ContentType = new("image/png");
            form.Add(file, "Photo", "photo.png");
        }
        return form;
    }

    public static async Task<JsonElement> AddStaffAsync(SchoolApp app, string first, string last = "Mensah", string? phone = null, string? whatsApp = null) =>
        await SchoolApp.ReadAsync(await app.Admin.PostAsync(app.School("staff"),
            StaffForm(first, last, $"{first.ToLowerInvariant()}-{Guid.NewGuid():N}@staff.test", phone ?? Outside.NewPhone(), whatsApp: whatsApp)));

    /// <summary>
    /// The SMS messages sent to a number as the school desk stores it (0XXXXXXXXX): the desk texts
    /// staff and admins at their stored number, which the stand-in keeps as sent.
    /// </summary>
    public static async Task<List<JsonElement>> SmsAsync(string phone, int count = 1)
    {
        for (var tries = 0; ; tries++)
        {
            var kept = await Outside.ReadAsync("arkesel/messages?to=" + phone);
            if (kept.Count >= count) return kept;
            if (tries == 100) throw new TimeoutException($"Only {kept.Count} of {count} SMS to {phone}.");
            await Task.Delay(200);
        }
    }

    /// <summary>The six-digit code in a mail.</summary>
    public static string Code(JsonElement mail) => Regex.Match(Outside.Text(mail), @"\b\d{6}\b").Value;

    /// <summary>The value printed after a label such as "Temporary password:" in a mail.</summary>
    public static string After(JsonElement mail, string label)
    {
        var text = Outside.Text(mail);
        return text[(text.IndexOf(label, StringComparison.Ordinal) + label.Length)..].Trim().Split(' ', '\n')[0].Trim();
    }

    /// <summary>The bytes behind a download link the desk was given (files are served by RennoRex itself).</summary>
    public static Task<byte[]> DownloadAsync(HttpClient client, JsonElement link) => DownloadAsync(client, link.GetProperty("downloadUrl").GetString()!);

    public static async Task<byte[]> DownloadAsync(HttpClient client, string url)
    {
        var response = await client.GetAsync(new Uri(new Uri("https://localhost"), url).PathAndQuery);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsByteArrayAsync();
    }

    /// <summary>The text of a PDF, through pdftotext.</summary>
    public static async Task<string> PdfTextAsync(byte[] pdf)
    {
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
        using var process = Process.Start(new ProcessStartInfo("pdftotext", "- -")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
        })!;
        await process.StandardInput.BaseStream.WriteAsync(pdf);
        process.StandardInput.Close();
        var text = await process.StandardOutput.ReadToEndAsync();
        await process.WaitForExitAsync();
        return text;
    }
}

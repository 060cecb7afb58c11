using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace RennoRex.Tests;

/// <summary>
/// What the outside-servers stand-in (stubs/OutsideServices, started by scripts/services.sh) has kept:
/// mail, SMS and WhatsApp messages, read back by recipient; and the signed webhooks a provider sends.
/// Messages may be sent from background jobs, so the readers wait for them a while.
/// </summary>
public static class Outside
{
    private static readonly HttpClient Http = new() { BaseAddress = new Uri("http://127.0.0.1:5999/") };

    /// <summary>The Paystack secret in 006_RennoRex/appsettings.json, which the webhook signature is keyed with.</summary>
    public const string PaystackSecret = "sk_local";

    /// <summary>The mail to <paramref name="to"/>, oldest first, once at least <paramref name="count"/> have arrived.</summary>
    public static Task<List<JsonElement>> MailAsync(string to, int count = 1) => WaitAsync("mail?to=" + Uri.EscapeDataString(to), count);

    /// <summary>The newest mail to <paramref name="to"/> whose subject holds <paramref name="subject"/>.</summary>
    public static async Task<JsonElement> MailAsync(string to, string subject)
    {
        for (var tries = 0; ; tries++)
        {
            var mail = (await ReadAsync("mail?to=" + Uri.EscapeDataString(to)))
                .LastOrDefault(m => m.GetProperty("subject").GetString()!.Contains(subject, StringComparison.OrdinalIgnoreCase));
            if (mail.ValueKind != JsonValueKind.Undefined) return mail;
            if (tries == 100) throw new TimeoutException($"No mail to {to} about \"{subject}\".");
            await Task.Delay(200);
        }
    }

    /// <summary>The text of a mail with its markup taken out, for reading codes and passwords.</summary>
    public static string Text(JsonElement mail) =>
        System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(
            mail.GetProperty("html").GetString() ?? mail.GetProperty("text").GetString() ?? string.Empty, "<[^>]+>", " "));

    /// <summary>The SMS messages sent to a phone number (local 0XXXXXXXXX or international 233XXXXXXXXX).</summary>
    public static Task<List<JsonElement>> SmsAsync(string phone, int count = 1) => WaitAsync("arkesel/messages?to=" + International(phone), count);

    public static Task<List<JsonElement>> WhatsAppAsync(string phone, int count = 1) => WaitAsync("whatsapp/messages?to=" + International(phone), count);

    /// <summary>What the stand-in has kept so far for a recipient, without waiting.</summary>
    public static Task<List<JsonElement>> ReadAsync(string path) => Http.GetFromJsonAsync<List<JsonElement>>(path)!;

    public static async Task<int> SmsBalanceAsync() =>
        (await Http.GetFromJsonAsync<JsonElement>("arkesel/clients/balance-details")).GetProperty("data").GetProperty("sms_balance").GetInt32();

    /// <summary>Leaves the AI's reply for the next prompt that holds <paramref name="when"/>.</summary>
    public static async Task LeaveAiReplyAsync(string when, string text) =>
        (await Http.PostAsJsonAsync("anthropic/replies", new { when, text })).EnsureSuccessStatusCode();

    /// <summary>Posts a Paystack event to RennoRex's webhook, signed as Paystack signs it.</summary>
    public static Task<HttpResponseMessage> PaystackWebhookAsync(HttpClient client, object payload)
    {
        var body = JsonSerializer.Serialize(payload);
        var signature = Convert.ToHexStringLower(HMACSHA512.HashData(Encoding.UTF8.GetBytes(PaystackSecret), Encoding.UTF8.GetBytes(body)));
        var request = new HttpRequestMessage(HttpMethod.Post, "/webhooks/paystack") { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        request.Headers.Add("x-paystack-signature", signature);
        return client.SendAsync(request);
    }

    /// <summary>A random Ghanaian mobile number in local form, so that each test reads only its own messages.</summary>
    public static string NewPhone() => "024" + Random.Shared.Next(1_000_000, 9_999_999);

    public static string International(string phone) => phone.StartsWith('0') ? "233" + phone[1..] : phone.TrimStart('+');

    private static async Task<List<JsonElement>> WaitAsync(string path, int count)
    {
        for (var tries = 0; ; tries++)
        {
            var kept = await ReadAsync(path);
            if (kept.Count >= count) return kept;
            if (tries == 100) throw new TimeoutException($"Only {kept.Count} of {count} messages at {path}.");
            await Task.Delay(200);
        }
    }
}

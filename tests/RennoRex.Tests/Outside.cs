using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace RennoRex.Tests;

/// <summary>
/// What the outside-servers stand-in (stubs/OutsideServices, started by scripts/services.sh) has kept:
/// mail, SMS and WhatsApp messages, read back by recipient, with the codes and passwords in them; and the
/// signed webhooks a provider sends. Messages may be sent from background jobs, so the readers wait for them a while.
/// </summary>
public static class Outside
{
    private static readonly HttpClient Http = new() { BaseAddress = new Uri("http://127.0.0.1:5999/") };

    /// <summary>The Paystack secret in RennoRex/appsettings.json, which the webhook signature is keyed with.</summary>
    public const string PaystackSecret = "sk_local";

    /// <summary>The mail to <paramref name="to"/>, oldest first, once at least <paramref name="count"/> have arrived.</summary>
    public static Task<List<JsonElement>> MailAsync(string to, int count = 1) =>
        WaitAsync(() => ReadAsync("mail?to=" + Uri.EscapeDataString(to)), count, "mail to " + to);

    /// <summary>The newest mail to <paramref name="to"/> whose subject holds <paramref name="subject"/>.</summary>
    public static async Task<JsonElement> MailAsync(string to, string subject)
    {
        bool About(JsonElement mail) => mail.GetProperty("subject").GetString()!.Contains(subject, StringComparison.OrdinalIgnoreCase);
        var kept = await SchoolApp.EventuallyAsync(() => ReadAsync("mail?to=" + Uri.EscapeDataString(to)), mails => mails.Any(About));
        return kept.Any(About) ? kept.Last(About) : throw new TimeoutException($"No mail to {to} about \"{subject}\".");
    }

    /// <summary>The text of a mail with its markup taken out, for reading codes and passwords.</summary>
    public static string Text(JsonElement mail) =>
        System.Net.WebUtility.HtmlDecode(Regex.Replace(
            mail.GetProperty("html").GetString() ?? mail.GetProperty("text").GetString() ?? string.Empty, "<[^>]+>", " "));

    /// <summary>The value printed after a label in a mail, such as the password after "Temporary password:".</summary>
    public static string ValueAfter(JsonElement mail, string label) => Regex.Match(Text(mail), Regex.Escape(label) + @"\s*(\S+)").Groups[1].Value;

    /// <summary>The first six-digit code in a text.</summary>
    public static string SixDigitCode(string text) => Regex.Match(text, @"\b\d{6}\b").Value;

    /// <summary>The six-digit code in a mail.</summary>
    public static string SixDigitCode(JsonElement mail) => SixDigitCode(Text(mail));

    /// <summary>
    /// The SMS messages sent to a phone number, oldest first, once at least <paramref name="count"/> have arrived.
    /// RennoRex passes numbers to Arkesel as it holds them (mostly local, 0XXXXXXXXX) and the stand-in keeps them
    /// as sent, so both the local and the international (233XXXXXXXXX) form are read, whichever is given.
    /// </summary>
    public static Task<List<JsonElement>> SmsAsync(string phone, int count = 1) => WaitAsync(() => ReadBothFormsAsync("arkesel/messages", phone), count, "SMS to " + phone);

    /// <summary>The WhatsApp messages sent to a phone number, read as <see cref="SmsAsync"/> reads texts.</summary>
    public static Task<List<JsonElement>> WhatsAppAsync(string phone, int count = 1) => WaitAsync(() => ReadBothFormsAsync("whatsapp/messages", phone), count, "WhatsApp messages to " + phone);

    /// <summary>The six-digit code in the newest text to a phone that holds <paramref name="about"/>, once one has arrived.</summary>
    public static async Task<string> CodeTextedToAsync(string phone, string about = "")
    {
        bool About(JsonElement text) => text.GetProperty("message").GetString()!.Contains(about);
        var texts = await SchoolApp.EventuallyAsync(() => ReadBothFormsAsync("arkesel/messages", phone), kept => kept.Any(About));
        return texts.Any(About) ? SixDigitCode(texts.Last(About).GetProperty("message").GetString()!) : throw new TimeoutException($"No text to {phone} holding \"{about}\".");
    }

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

    /// <summary>
    /// Paystack's signed charge.success for a payment started here, with what the Paystack stand-in was given when
    /// the payment started (amount, currency and metadata), which it returns.
    /// </summary>
    public static async Task<JsonElement> PaystackChargeSuccessAsync(HttpClient client, string reference)
    {
        var started = (await Http.GetFromJsonAsync<JsonElement>("transaction/verify/" + reference)).GetProperty("data");
        (await PaystackWebhookAsync(client, new
        {
            @event = "charge.success",
            data = new
            {
                reference, status = "success", channel = "mobile_money", paid_at = DateTimeOffset.UtcNow.ToString("O"),
                amount = started.GetProperty("amount").GetInt64(), currency = started.GetProperty("currency").GetString(), metadata = started.GetProperty("metadata"),
            },
        })).EnsureSuccessStatusCode();
        return started;
    }

    /// <summary>A random Ghanaian mobile number in local form, so that each test reads only its own messages.</summary>
    public static string NewPhone() => "024" + Random.Shared.Next(1_000_000, 9_999_999);

    public static string International(string phone) => phone.StartsWith('0') ? "233" + phone[1..] : phone.TrimStart('+');

    /// <summary>A Ghanaian number in local form (0XXXXXXXXX); another country's number as it is.</summary>
    private static string Local(string phone)
    {
        var international = International(phone);
        return international.StartsWith("233") ? "0" + international[3..] : phone;
    }

    /// <summary>What the stand-in has kept for a phone under its local and its international form, oldest first.</summary>
    private static async Task<List<JsonElement>> ReadBothFormsAsync(string path, string phone) =>
        [.. (await ReadAsync($"{path}?to={Uri.EscapeDataString(Local(phone))}")).Concat(await ReadAsync($"{path}?to={Uri.EscapeDataString(International(phone))}"))
            .OrderBy(message => message.GetProperty("at").GetDateTimeOffset())];

    private static async Task<List<JsonElement>> WaitAsync(Func<Task<List<JsonElement>>> read, int count, string what)
    {
        var kept = await SchoolApp.EventuallyAsync(read, messages => messages.Count >= count);
        return kept.Count >= count ? kept : throw new TimeoutException($"Only {kept.Count} of {count} {what}.");
    }
}

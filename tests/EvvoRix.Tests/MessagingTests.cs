/*
 * Tests the SMS, WhatsApp, Turnstile and push services through their registrations, each resolved
 * from a fresh provider whose HttpClients send to the class's FakeApi. A test queues replies with
 * Answer before calling the service, because FakeApi hands them out in order and answers 404 with
 * "{}" once the queue is empty. Each test then checks both the value returned and what FakeApi
 * recorded: URL, headers and JSON body. Phone number normalisation and webhook signature checks
 * make no HTTP call at all.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using EvvoRix.PhoneNumbers;
using EvvoRix.Push;
using EvvoRix.Sms;
using EvvoRix.Turnstile;
using EvvoRix.WhatsApp;
using Microsoft.Extensions.DependencyInjection;

namespace EvvoRix.Tests;

/// <summary>
/// SMS, WhatsApp, Turnstile and push as their AddRenvovex* registrations wire them, with the
/// providers' addresses in settings pointing at a fake API on this machine.
/// </summary>
public class MessagingTests
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so every test starts with an empty
    /// answer queue and request list.
    /// </summary>
    private readonly FakeApi _api = new();

    /// <summary>
    /// Each call builds a new provider from the given settings and the register callback, while
    /// sharing the one FakeApi.
    /// </summary>
    private T Get<T>(Action<IServiceCollection, Microsoft.Extensions.Configuration.IConfiguration> register, params (string, string)[] settings)
        where T : notnull
    {
        var (services, configuration) = _api.Services(settings);
        register(services, configuration);
        return services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<T>();
    }

    /// <summary>
    /// Each base URL ends with a slash, so relative paths are appended to it, giving addresses such
    /// as .../api/v2/sms/send; without the slash, the last segment would be replaced.
    /// </summary>
    private ISmsService Sms() => Get<ISmsService>((s, c) => s.AddRenvovexSms(c),
        ("ArkeselSettings:BaseUrl", "http://arkesel.test/api/v2/"), ("ArkeselSettings:ApiKey", "ark-key"), ("ArkeselSettings:Sender", "HillSchool"));

    private IWhatsAppService WhatsApp() => Get<IWhatsAppService>((s, c) => s.AddRenvovexWhatsApp(c),
        ("WhatsAppSettings:BaseUrl", "http://graph.test/v21.0/"), ("WhatsAppSettings:AccessToken", "wa-token"),
        ("WhatsAppSettings:PhoneNumberId", "1055"), ("WhatsAppSettings:AppSecret", "app-secret"));

    /// <summary>
    /// Passing null configures an empty bypass secret, which the bypass theory uses for the case
    /// with no secret.
    /// </summary>
    private ITurnstileVerificationService Turnstile(string? bypass = "let-me-in") => Get<ITurnstileVerificationService>((s, c) => s.AddRenvovexTurnstile(c),
        ("TurnstileSettings:BaseUrl", "http://turnstile.test/turnstile/v0/"), ("TurnstileSettings:SecretKey", "ts-secret"),
        ("TurnstileSettings:BypassSecret", bypass ?? ""));

    /// <summary>
    /// Cases: the +233 form and the bare 233 form both map to the local 0 form; "24 123" is not
    /// recognised as a Ghana number and keeps its digits; a +44 number keeps its digits in both
    /// forms; text with no digits gives an empty string.
    /// </summary>
    [Theory]
    [InlineData("+233 24 123 4567", "0241234567", "233241234567")]
    [InlineData("024-123-4567", "0241234567", "233241234567")]
    [InlineData("233241234567", "0241234567", "233241234567")]
    [InlineData("24 123", "24123", "24123")]
    [InlineData("+44 20 7946 0958", "442079460958", "442079460958")]
    [InlineData("no digits", "", "")]
    public void Ghana_numbers_normalise_between_local_and_international(string raw, string local, string international)
    {
        Assert.Equal(local, GhanaPhoneNumber.ToLocal(raw));
        Assert.Equal(international, GhanaPhoneNumber.ToInternational(raw));
    }

    [Fact]
    public async Task Sms_posts_one_message_to_every_recipient()
    {
        _api.Answer("""{"status":"success"}""");

        // Both recipients go in one request, as the recipients array of length 2 in the first
        // recorded body shows.
        var sent = await Sms().SendSMSAsync(["0241234567", "0201234567"], "School closes at noon");

        Assert.True(sent);
        var request = _api.Requests[0];
        Assert.Equal("http://arkesel.test/api/v2/sms/send", request.Uri.ToString());
        Assert.Equal("ark-key", request.Request.Headers.GetValues("api-key").Single());
        var body = JsonDocument.Parse(request.Body).RootElement;
        Assert.Equal("HillSchool", body.GetProperty("sender").GetString());
        Assert.Equal(2, body.GetProperty("recipients").GetArrayLength());
    }

    /// <summary>
    /// The balance must be a JSON number: a string value, a missing field, a 401 reply and a body
    /// that is not JSON all give null.
    /// </summary>
    [Theory]
    [InlineData("""{"data":{"sms_balance":4210}}""", HttpStatusCode.OK, 4210)]
    [InlineData("""{"data":{"sms_balance":"lots"}}""", HttpStatusCode.OK, null)]
    [InlineData("""{"data":{}}""", HttpStatusCode.OK, null)]
    [InlineData("""{"message":"Invalid API key"}""", HttpStatusCode.Unauthorized, null)]
    [InlineData("not json", HttpStatusCode.OK, null)]
    public async Task Sms_balance_is_null_whenever_it_is_unknown(string answer, HttpStatusCode status, int? expected)
    {
        _api.Answer(answer, status);

        Assert.Equal(expected, await Sms().GetBalanceAsync());
        // The balance URL is checked in every case, including the failing ones.
        Assert.Equal("http://arkesel.test/api/v2/clients/balance-details", _api.Requests[0].Uri.ToString());
    }

    [Fact]
    public async Task Rejected_sms_reports_false()
    {
        // A 402 reply makes the send report false.
        _api.Answer("""{"message":"Insufficient balance"}""", HttpStatusCode.PaymentRequired);

        Assert.False(await Sms().SendSMSAsync(["0241234567"], "Hello"));
    }

    [Fact]
    public async Task WhatsApp_template_goes_to_the_phone_numbers_messages_endpoint()
    {
        // Two replies are queued in call order: the template send gets the success, and the text
        // send then gets the 400.
        _api.Answer("""{"messages":[{"id":"wamid.1"}]}""").Answer("""{"error":{"message":"Template not approved"}}""", HttpStatusCode.BadRequest);
        var whatsApp = WhatsApp();

        var sent = await whatsApp.SendTemplateAsync("233241234567", "announcement", "en", ["Hill School", "Closes at noon"]);
        var refused = await whatsApp.SendTextAsync("233241234567", "Hi");

        Assert.True(sent);
        Assert.False(refused);
        var request = _api.Requests[0];
        Assert.Equal("http://graph.test/v21.0/1055/messages", request.Uri.ToString());
        Assert.Equal("Bearer wa-token", request.Request.Headers.Authorization!.ToString());
        var template = JsonDocument.Parse(request.Body).RootElement.GetProperty("template");
        Assert.Equal("en", template.GetProperty("language").GetProperty("code").GetString());
        // components[0].parameters[1] is the second value passed, so the parameter order is kept.
        Assert.Equal("Closes at noon", template.GetProperty("components")[0].GetProperty("parameters")[1].GetProperty("text").GetString());
    }

    [Fact]
    public void WhatsApp_webhook_signature_is_hmac_sha256_with_the_app_secret()
    {
        const string body = """{"entry":[{"id":"1"}]}""";
        // The expected signature is an HMAC-SHA256 of the UTF-8 body, keyed with the app secret
        // and written as lowercase hex.
        var hex = Convert.ToHexStringLower(HMACSHA256.HashData(Encoding.UTF8.GetBytes("app-secret"), Encoding.UTF8.GetBytes(body)));
        var whatsApp = WhatsApp();

        // The sha256= prefix is optional; a changed body, a value that is not hex, and an empty
        // header are all rejected.
        Assert.True(whatsApp.VerifyWebhookSignature(body, "sha256=" + hex));
        Assert.True(whatsApp.VerifyWebhookSignature(body, hex));
        Assert.False(whatsApp.VerifyWebhookSignature(body + " ", "sha256=" + hex));
        Assert.False(whatsApp.VerifyWebhookSignature(body, "sha256=xyz"));
        Assert.False(whatsApp.VerifyWebhookSignature(body, ""));
    }

    /// <summary>
    /// A token passes only on a 200 reply with success true: a false flag, a missing flag, or a 400
    /// status with success true all fail.
    /// </summary>
    [Theory]
    [InlineData("""{"success":true}""", HttpStatusCode.OK, true)]
    [InlineData("""{"success":false,"error-codes":["invalid-input-response"]}""", HttpStatusCode.OK, false)]
    [InlineData("""{}""", HttpStatusCode.OK, false)]
    [InlineData("""{"success":true}""", HttpStatusCode.BadRequest, false)]
    public async Task Turnstile_token_passes_only_on_an_explicit_success(string answer, HttpStatusCode status, bool expected)
    {
        _api.Answer(answer, status);

        // The null third argument means no bypass header; the client IP passed here is sent as
        // remoteip.
        Assert.Equal(expected, await Turnstile().VerifyAsync("token-1", "10.1.2.3", null));
        var request = _api.Requests.Single();
        Assert.Equal("http://turnstile.test/turnstile/v0/siteverify", request.Uri.ToString());
        var body = JsonDocument.Parse(request.Body).RootElement;
        Assert.Equal(("ts-secret", "token-1", "10.1.2.3"),
            (body.GetProperty("secret").GetString(), body.GetProperty("response").GetString(), body.GetProperty("remoteip").GetString()));
    }

    /// <summary>
    /// Cases: a header equal to the configured secret passes; a different header fails; a blank
    /// token fails; and with no secret configured, an empty header does not match it. In every case
    /// no request is sent.
    /// </summary>
    [Theory]
    [InlineData("let-me-in", "let-me-in", null, true)]
    [InlineData("let-me-in", "let-me-out", null, false)]
    [InlineData("let-me-in", null, " ", false)]
    [InlineData(null, "", "", false)]
    public async Task Turnstile_bypass_or_blank_token_never_calls_out(string? bypassSecret, string? header, string? token, bool expected)
    {
        var turnstile = Turnstile(bypassSecret);

        // token! only silences the nullable warning; the null token from the first two cases is
        // passed as is.
        Assert.Equal(expected, await turnstile.VerifyAsync(token!, null, header));
        Assert.Empty(_api.Requests);
    }

    [Fact]
    public async Task Push_reports_the_tokens_firebase_refuses_as_dead()
    {
        // A freshly generated 2048-bit key gives the service account JSON a private key that
        // parses as PEM.
        using var rsa = RSA.Create(2048);
        var account = JsonSerializer.Serialize(new Dictionary<string, string>
        {
            ["type"] = "service_account", ["project_id"] = "hill-school", ["private_key_id"] = "k1",
            ["private_key"] = rsa.ExportPkcs8PrivateKeyPem(), ["client_email"] = "push@hill-school.iam.example",
            ["client_id"] = "1", ["token_uri"] = "http://127.0.0.1/token",
        });
        var push = Get<IPushSender>((s, c) => s.AddRenvovexPushNotifications(c),
            ("PushNotificationSettings:ProjectId", "hill-school"),
            ("PushNotificationSettings:CredentialsBase64", Convert.ToBase64String(Encoding.UTF8.GetBytes(account))));

        // An empty token list comes back as an empty dead-token list.
        var none = await push.SendAsync([], "announcement", new Dictionary<string, string>());
        var dead = await push.SendAsync(["device-token-1", " ", "device-token-2"], "announcement",
            new Dictionary<string, string> { ["title"] = "Sports day" });

        Assert.Empty(none);
        // Of the three tokens, only the blank entry is reported as dead.
        Assert.Equal([" "], dead);
    }
}

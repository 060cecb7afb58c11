// Stand-in for the outside servers that RennoRex calls and that can't be reached from here. Nothing
// leaves this machine. RennoRex's appsettings.json points each service at it:
// - mail: SMTP on 127.0.0.1:1025 (the SmtpServer package); each message is kept as an .eml file in
//   {DataPath}/mail, and GET /mail?to= reads them back (subject, text and html bodies);
// - Arkesel SMS (/arkesel/...) and WhatsApp Cloud (/whatsapp/...) do the real work: every message is
//   kept per recipient in {DataPath}/sms.jsonl and whatsapp.jsonl (GET /arkesel/messages?to=,
//   /whatsapp/messages?to=), and the SMS balance goes down by one unit per recipient;
// - Anthropic, Turnstile, Paystack and Hubtel are plain stand-ins (AI, sign-in and billing services
//   are not rebuilt). The AI answers text made from the prompt ("Title: <its first words>" and
//   "Body: <the whole note>"), unless a test has left a reply for a prompt that holds a given text
//   (POST /anthropic/replies {when, text}). Turnstile passes any token that is
//   present. Paystack (at the root, where PaystackSettings:BaseUrl points) and Hubtel (under
//   /hubtel/{first label of the Hubtel host}/...) answer unpaid: payments start, and every
//   verification or status check says they are not paid. Only the signed webhooks that the code
//   verifies, sent by a test, make a payment paid.
// Settings: OutsideServices:DataPath (default: a folder in the temp folder), :HttpUrl, :SmtpPort,
// :SmsBalance, :PaystackBalance (minor units) and :HubtelBalance.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using OutsideServices;

var builder = WebApplication.CreateBuilder(args);
var settings = builder.Configuration.GetSection("OutsideServices");
var dataPath = settings["DataPath"] ?? Path.Combine(Path.GetTempPath(), "program-outside-services");
Directory.CreateDirectory(Path.Combine(dataPath, "mail"));
builder.WebHost.UseUrls(settings["HttpUrl"] ?? "http://127.0.0.1:5999");
builder.Services.AddHostedService(_ => new MailServer(Path.Combine(dataPath, "mail"), settings.GetValue("SmtpPort", 1025)));
var app = builder.Build();

var sms = new MessageLog(Path.Combine(dataPath, "sms.jsonl"));
var whatsApp = new MessageLog(Path.Combine(dataPath, "whatsapp.jsonl"));
var smsBalance = settings.GetValue("SmsBalance", 100_000) - sms.Count;
var aiReplies = new ConcurrentDictionary<string, string>();
var payments = new ConcurrentDictionary<string, JsonObject>();
var subaccounts = new ConcurrentDictionary<string, JsonObject>();
var local = settings["HttpUrl"] ?? "http://127.0.0.1:5999";
(string Name, string Slug, string Code)[] localBanks =
[
    ("Local Bank One", "local-bank-one", "300301"),
    ("Local Bank Two", "local-bank-two", "300302"),
    ("Local Mobile Money", "local-mobile-money", "MTN"),
];

app.MapGet("/health", () => "Healthy");
app.MapGet("/mail", (string? to) => MailServer.Read(Path.Combine(dataPath, "mail"), to));

// ── Arkesel SMS ──────────────────────────────────────────────────────────────────────────────
app.MapPost("/arkesel/sms/send", (JsonObject body) =>
{
    var recipients = body["recipients"]?.AsArray().Select(r => r?.ToString()).OfType<string>().ToList() ?? [];
    if (recipients.Count == 0 || string.IsNullOrWhiteSpace(body["message"]?.ToString()))
        return Results.Json(new { status = "error", message = "Recipients and message are required." }, statusCode: 422);
    if (Interlocked.Add(ref smsBalance, -recipients.Count) < 0)
    {
        Interlocked.Add(ref smsBalance, recipients.Count);
        return Results.Json(new { status = "error", message = "Insufficient balance." }, statusCode: 402);
    }
    var sent = recipients.Select(to => sms.Add(to, new JsonObject { ["sender"] = body["sender"]?.ToString(), ["message"] = body["message"]?.ToString() })).ToList();
    return Results.Json(new { status = "success", data = sent.Select(m => new { recipient = m["to"]?.ToString(), id = m["id"]?.ToString() }) });
});
app.MapGet("/arkesel/clients/balance-details", () =>
    Results.Json(new { status = "success", data = new { sms_balance = Volatile.Read(ref smsBalance), main_balance = "0.00" } }));
app.MapGet("/arkesel/messages", (string? to) => sms.Read(to));

// ── WhatsApp Cloud ───────────────────────────────────────────────────────────────────────────
app.MapPost("/whatsapp/{phoneNumberId}/messages", (string phoneNumberId, JsonObject body) =>
{
    if (body["status"]?.ToString() == "read")
        return Results.Json(new { success = true });
    var to = body["to"]?.ToString();
    if (string.IsNullOrWhiteSpace(to))
        return Results.Json(new { error = new { message = "Recipient is required.", code = 100 } }, statusCode: 400);
    var kept = whatsApp.Add(to, new JsonObject { ["from"] = phoneNumberId, ["type"] = body["type"]?.ToString(), ["text"] = body["text"]?.DeepClone(), ["template"] = body["template"]?.DeepClone() });
    return Results.Json(new { messaging_product = "whatsapp", contacts = new[] { new { input = to, wa_id = to } }, messages = new[] { new { id = kept["id"]?.ToString() } } });
});
app.MapGet("/whatsapp/messages", (string? to) => whatsApp.Read(to));

// ── Anthropic Messages (plain and streamed) ──────────────────────────────────────────────────
app.MapPost("/anthropic/replies", (JsonObject body) =>
{
    aiReplies[body["when"]?.ToString() ?? string.Empty] = body["text"]?.ToString() ?? string.Empty;
    return Results.NoContent();
});
app.MapPost("/anthropic/v1/messages", async (HttpContext http, JsonObject body) =>
{
    var prompt = body["system"]?.ToJsonString() + "\n" + string.Join("\n", body["messages"]?.AsArray().Select(m => m?["content"]?.ToString()) ?? []);
    var lastUser = body["messages"]?.AsArray().LastOrDefault(m => m?["role"]?.ToString() == "user")?["content"]?.ToString() ?? string.Empty;
    var note = string.Join(' ', lastUser.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
    var text = aiReplies.FirstOrDefault(r => r.Key.Length > 0 && prompt.Contains(r.Key)).Value
               ?? $"Title: {string.Join(' ', note.Split(' ').Take(5))}\nBody: {note}";
    var id = "msg_" + Guid.NewGuid().ToString("N");
    var model = body["model"]?.ToString() ?? "local";
    // The Anthropic API counts tokens with its own tokenizer, but here each count is the character
    // length divided by four, plus one, so a 400-character prompt reports 101 input tokens.
    var usage = new { input_tokens = prompt.Length / 4 + 1, output_tokens = text.Length / 4 + 1 };
    // Settings such as max_tokens and stop_sequences are ignored, so stop_reason is always
    // end_turn, whereas the real API can stop early with max_tokens.
    if (body["stream"]?.GetValue<bool>() != true)
    {
        await http.Response.WriteAsJsonAsync(new { id, type = "message", role = "assistant", model, content = new[] { new { type = "text", text } }, stop_reason = "end_turn", stop_sequence = (string?)null, usage });
        return;
    }
    http.Response.ContentType = "text/event-stream";
    async Task Event(string name, object data)
    {
        await http.Response.WriteAsync($"event: {name}\ndata: {JsonSerializer.Serialize(data)}\n\n");
        await http.Response.Body.FlushAsync();
    }
    // The Anthropic stream also sends ping events, but none are sent here, and the text arrives in
    // 40-character deltas, so 95 characters come as 40, 40 and 15.
    await Event("message_start", new { type = "message_start", message = new { id, type = "message", role = "assistant", model, content = Array.Empty<object>(), stop_reason = (string?)null, stop_sequence = (string?)null, usage = new { usage.input_tokens, output_tokens = 0 } } });
    await Event("content_block_start", new { type = "content_block_start", index = 0, content_block = new { type = "text", text = "" } });
    foreach (var piece in text.Chunk(40))
        await Event("content_block_delta", new { type = "content_block_delta", index = 0, delta = new { type = "text_delta", text = new string(piece) } });
    await Event("content_block_stop", new { type = "content_block_stop", index = 0 });
    await Event("message_delta", new { type = "message_delta", delta = new { stop_reason = "end_turn", stop_sequence = (string?)null }, usage = new { usage.output_tokens } });
    await Event("message_stop", new { type = "message_stop" });
});

// ── Turnstile ────────────────────────────────────────────────────────────────────────────────
app.MapPost("/turnstile/siteverify", (JsonObject body) =>
{
    // Unlike Cloudflare's siteverify, neither the secret nor the remote IP is checked. The body
    // must also be JSON because it binds to JsonObject, whereas the real endpoint also accepts
    // form-encoded posts.
    var passed = !string.IsNullOrWhiteSpace(body["response"]?.ToString());
    return Results.Json(new Dictionary<string, object> { ["success"] = passed, ["error-codes"] = passed ? Array.Empty<string>() : ["missing-input-response"] });
});

// ── Paystack ─────────────────────────────────────────────────────────────────────────────────
IResult Paystack(object? data, string message = "Done") => Results.Json(new { status = true, message, data });
IResult PaystackRefused(string message, int status = 400) => Results.Json(new { status = false, message }, statusCode: status);

app.MapPost("/transaction/initialize", (JsonObject body) =>
{
    if (string.IsNullOrWhiteSpace(body["email"]?.ToString()) || (body["amount"]?.GetValue<long>() ?? 0) <= 0)
        return PaystackRefused("Email and a positive amount are required.");
    var reference = body["reference"]?.ToString() is { Length: > 0 } given ? given : "ref_" + Guid.NewGuid().ToString("N")[..16];
    body["reference"] = reference;
    // Paystack refuses a reference that was already used, but here a repeated reference replaces
    // the stored payment.
    payments[reference] = body;
    return Paystack(new { authorization_url = $"{local}/paystack/checkout/{reference}", access_code = "ac_" + reference, reference }, "Authorization URL created");
});
app.MapGet("/transaction/verify/{reference}", (string reference) =>
    payments.TryGetValue(reference, out var payment)
        ? Paystack(new { reference, status = "abandoned", amount = payment["amount"]?.GetValue<long>(), currency = payment["currency"]?.ToString() ?? "GHS", metadata = payment["metadata"]?.DeepClone(), gateway_response = "The transaction was not completed" }, "Verification successful")
        : PaystackRefused("Transaction reference not found"));
app.MapGet("/paystack/{page}/{reference}", (string reference) =>
    Results.Text($"Local Paystack stand-in: payment {reference} is waiting; nothing is charged here."));
app.MapPost("/customer", (JsonObject body) =>
{
    if (string.IsNullOrWhiteSpace(body["email"]?.ToString()))
        return PaystackRefused("Invalid Email Address Passed");
    var id = Random.Shared.Next(100_000, 999_999);
    return Paystack(new { id, customer_code = "CUS_" + Guid.NewGuid().ToString("N")[..14], email = body["email"]?.ToString(), first_name = body["first_name"]?.ToString(), phone = body["phone"]?.ToString() }, "Customer created");
});
app.MapPost("/paymentrequest", (JsonObject body) =>
{
    if (string.IsNullOrWhiteSpace(body["customer"]?.ToString()) || (body["amount"]?.GetValue<long>() ?? 0) <= 0)
        return PaystackRefused("Customer and a positive amount are required.");
    var code = "PRQ_" + Guid.NewGuid().ToString("N")[..14];
    return Paystack(new { id = Random.Shared.Next(100_000, 999_999), request_code = code, invoice_number = Random.Shared.Next(1, 99_999), status = "pending", paid = false, amount = body["amount"]?.GetValue<long>(), currency = body["currency"]?.ToString(), offline_reference = code }, "Payment request created");
});
app.MapGet("/bank", (string? type) => Paystack(localBanks.Select(b => new { name = b.Name, slug = b.Slug, code = b.Code, currency = "GHS", active = true, type = type ?? "ghipss", country = "Ghana" })));
// Paystack returns the holder's real name, but here any non-blank number at one of the three local
// bank codes resolves to a made-up name, so 0551234567 at 300301 gives Account Holder 4567, and
// any other code gets 422.
app.MapGet("/bank/resolve", (string? account_number, string? bank_code) =>
    string.IsNullOrWhiteSpace(account_number) || localBanks.All(b => b.Code != bank_code)
        ? PaystackRefused("Could not resolve account name. Check parameters or try again.", 422)
        : Paystack(new { account_number, account_name = "Account Holder " + account_number[^Math.Min(4, account_number.Length)..] }, "Account number resolved"));
app.MapPost("/subaccount", (JsonObject body) => SaveSubaccount("ACCT_" + Guid.NewGuid().ToString("N")[..12], body));
// Paystack accepts either a subaccount id or a code here, but this route only finds codes that
// were saved on this server.
app.MapPut("/subaccount/{code}", (string code, JsonObject body) =>
    subaccounts.ContainsKey(code) ? SaveSubaccount(code, body) : PaystackRefused("Subaccount not found", 404));
app.MapGet("/subaccount", () => Paystack(subaccounts.Values.ToList()));
app.MapGet("/subaccount/{code}", (string code) =>
    subaccounts.TryGetValue(code, out var subaccount) ? Paystack(subaccount) : PaystackRefused("Subaccount not found", 404));
app.MapPost("/transferrecipient", (JsonObject body) =>
    string.IsNullOrWhiteSpace(body["name"]?.ToString())
        ? PaystackRefused("Name is required")
        : Paystack(new { recipient_code = "RCP_" + Guid.NewGuid().ToString("N")[..12], name = body["name"]?.ToString(), type = body["type"]?.ToString() }, "Transfer recipient created successfully"));
// Unlike Paystack, no balance, recipient or currency check is made, and every item comes back
// pending with a new transfer code.
app.MapPost("/transfer/bulk", (JsonObject body) =>
    Paystack(body["transfers"]?.AsArray().Select(t => new { reference = t?["reference"]?.ToString(), recipient = t?["recipient"]?.ToString(), amount = t?["amount"]?.GetValue<long>(), transfer_code = "TRF_" + Guid.NewGuid().ToString("N")[..12], status = "pending" }).ToList(), "Bulk transfer is being processed"));
// Any reference, even one never sent, reports pending, whereas Paystack answers that it is not
// found.
app.MapGet("/transfer/verify/{reference}", (string reference) => Paystack(new { reference, status = "pending" }));
// The balance is always the configured figure, and transfers never lower it.
app.MapGet("/balance", () => Paystack(new[] { new { currency = "GHS", balance = settings.GetValue("PaystackBalance", 0L) } }, "Balances retrieved"));

IResult SaveSubaccount(string code, JsonObject body)
{
    body["subaccount_code"] = code;
    body["active"] = true;
    body["is_verified"] = false;
    body["account_name"] ??= "Account Holder " + body["account_number"];
    subaccounts[code] = body;
    return Paystack(body, "Subaccount saved");
}

// ── Hubtel ───────────────────────────────────────────────────────────────────────────────────
IResult Hubtel(string code, object? data, string message = "Success") => Results.Json(new { responseCode = code, message, data });

app.MapPost("/hubtel/items/initiate", (JsonObject body) =>
{
    var reference = body["clientReference"]?.ToString();
    if (string.IsNullOrWhiteSpace(reference))
        return Results.Json(new { responseCode = "2001", message = "clientReference is required" }, statusCode: 400);
    return Hubtel("0000", new { checkoutUrl = $"{local}/hubtel/checkout/{reference}", checkoutId = Guid.NewGuid().ToString("N"), clientReference = reference, checkoutDirectUrl = $"{local}/hubtel/checkout/{reference}" });
});
app.MapGet("/hubtel/checkout/{reference}", (string reference) =>
    Results.Text($"Local Hubtel stand-in: payment {reference} is waiting; nothing is charged here."));
app.MapGet("/hubtel/api-txnstatus/transactions/{account}/status", (string? clientReference) =>
    Hubtel("0000", new { status = "Unpaid", clientReference, isFulfilled = false }, "Successful"));
app.MapGet("/hubtel/rnv/v2/merchantaccount/merchants/{account}/bank/verify/{bankCode}/{accountNumber}", (string accountNumber) =>
    Hubtel("0000", new { name = "Account Holder " + accountNumber[^Math.Min(4, accountNumber.Length)..] }));
// Any non-blank number is reported as a registered, active wallet.
app.MapGet("/hubtel/rnv/v2/merchantaccount/merchants/{account}/mobilemoney/verify", (string? customerMsisdn) =>
    string.IsNullOrWhiteSpace(customerMsisdn)
        ? Hubtel("2001", null, "customerMsisdn is required")
        : Hubtel("0000", new { isRegistered = true, name = "Wallet Holder " + customerMsisdn[^Math.Min(4, customerMsisdn.Length)..], status = "active", profile = "individual" }));
app.MapPost("/hubtel/smp/api/merchants/{account}/send/mobilemoney", (JsonObject body) => HubtelPending(body));
app.MapPost("/hubtel/smp/api/merchants/{account}/send/bank/gh/{bankCode}", (JsonObject body) => HubtelPending(body));
app.MapGet("/hubtel/smrsc/api/merchants/{account}/transactions/status", (string? clientReference) =>
    Hubtel("0000", new { clientReference, transactionStatus = "Pending" }));
app.MapGet("/hubtel/trnf/api/inter-transfers/{account}", () => Hubtel("0000", new { amount = settings.GetValue("HubtelBalance", 0m) }));
app.MapGet("/hubtel/trnf/api/inter-transfers/prepaid/{account}", () => Hubtel("0000", new { amount = settings.GetValue("HubtelBalance", 0m) }));
app.MapPost("/hubtel/trnf/api/inter-transfers/{account}", (JsonObject body) => HubtelPending(body));
app.MapGet("/hubtel/trnf/api/inter-transfers/status/{account}", (string? clientReference) =>
    Hubtel("0000", new { clientReference, status = "Pending" }));
app.MapPost("/hubtel/invoicing/api/v2.0/invoice/{account}/{kind}", (JsonObject body) =>
{
    var invoiceId = Guid.NewGuid().ToString("N");
    return Results.Json(new { code = 200, message = "Success", data = new { invoiceId, paymentUrl = $"{local}/hubtel/checkout/{invoiceId}", invoiceNumber = body["invoiceNumber"]?.ToString() } });
});
app.MapGet("/hubtel/invoicing/api/v2.0/invoice/{account}/{invoiceId}/status-check", (string invoiceId) =>
    Results.Json(new { code = 200, message = "Success", data = new { invoiceId, status = "Unpaid" } }));

IResult HubtelPending(JsonObject body) =>
    Hubtel("0001", new { clientReference = body["ClientReference"]?.ToString() ?? body["clientReference"]?.ToString(), transactionId = Guid.NewGuid().ToString("N"), description = "Transaction pending", amount = body["Amount"]?.GetValue<decimal>() ?? body["amount"]?.GetValue<decimal>() });

app.Run();

/*
 * Parses a WhatsApp webhook JSON payload and forwards each incoming message to
 * IWhatsAppInboundService. The code walks entry[].changes[].value and skips any level that is
 * missing or has the wrong JSON kind. Any exception, whether from bad JSON, a non-string field or
 * the service itself, is logged and swallowed, so the method returns normally. Messages already
 * handed over before a failure stay handled, and the rest of that payload is dropped.
 */
using System.Text.Json;

using Hangfire;

using Microsoft.Extensions.Logging;

using RalleTo.Application.WhatsApp;

namespace RennoRex.Jobs;

public class WhatsAppInboundMessageJob
{
    private readonly IWhatsAppInboundService _inbound;
    private readonly ILogger<WhatsAppInboundMessageJob> _logger;

    public WhatsAppInboundMessageJob(IWhatsAppInboundService inbound, ILogger<WhatsAppInboundMessageJob> logger)
    {
        _inbound = inbound;
        _logger = logger;
    }

    public async Task HandleAsync(string payload, CancellationToken cancellationToken = default)
    {
        try
        {
            // JsonElements are valid only while the document lives, so every element is consumed
            // inside this using scope.
            using var doc = JsonDocument.Parse(payload);
            if (!doc.RootElement.TryGetProperty("entry", out var entries) || entries.ValueKind != JsonValueKind.Array) return;

            foreach (var entry in entries.EnumerateArray())
            {
                if (!entry.TryGetProperty("changes", out var changes) || changes.ValueKind != JsonValueKind.Array) continue;

                foreach (var change in changes.EnumerateArray())
                {
                    if (!change.TryGetProperty("value", out var value)) continue;
                    await HandleValueAsync(value, cancellationToken);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed processing WhatsApp webhook payload");
        }
    }

    private async Task HandleValueAsync(JsonElement value, CancellationToken cancellationToken)
    {
        if (!value.TryGetProperty("messages", out var messages) || messages.ValueKind != JsonValueKind.Array) return;

        // The name comes only from the first contact and is applied to every message in this
        // value.
        string? contactName = null;
        if (value.TryGetProperty("contacts", out var contacts) && contacts.ValueKind == JsonValueKind.Array && contacts.GetArrayLength() > 0)
        {
            var first = contacts[0];
            if (first.TryGetProperty("profile", out var profile) && profile.TryGetProperty("name", out var name))
                contactName = name.GetString();
        }

        foreach (var message in messages.EnumerateArray())
        {
            var from = message.TryGetProperty("from", out var f) ? f.GetString() : null;
            var id = message.TryGetProperty("id", out var i) ? i.GetString() : null;
            // A message without a sender or an id is skipped, because both are needed to identify
            // it.
            if (string.IsNullOrWhiteSpace(from) || string.IsNullOrWhiteSpace(id)) continue;

            // For interactive replies the reply id is used rather than its title; for example, a
            // button_reply of {"id":"yes","title":"Yes"} gives Text "yes". Other message types
            // still reach the service, with Text null.
            string? text = null;
            var type = message.TryGetProperty("type", out var t) ? t.GetString() : null;
            if (type == "text" && message.TryGetProperty("text", out var textObj) && textObj.TryGetProperty("body", out var body))
                text = body.GetString();
            else if (type == "interactive" && message.TryGetProperty("interactive", out var interactive))
            {
                if (interactive.TryGetProperty("button_reply", out var buttonReply) && buttonReply.TryGetProperty("id", out var bid))
                    text = bid.GetString();
                else if (interactive.TryGetProperty("list_reply", out var listReply) && listReply.TryGetProperty("id", out var lid))
                    text = lid.GetString();
            }

            await _inbound.HandleMessageAsync(new WhatsAppInboundMessage
            {
                WaId = from,
                MessageId = id,
                Text = text,
                ContactName = contactName
            }, cancellationToken);
        }
    }
}

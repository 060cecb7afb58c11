/*
 * Turns a Hubtel send-money callback into one FinalizeSendAsync call, keyed by the callback's
 * client reference.
 */
using System.Text.Json;
using RalleTo.Application.Payments;
using EvvoRix.Payments;

namespace RennoRex.Jobs;

/// <summary>
/// Hangfire entry point for Hubtel's "Send Money" callback.
/// </summary>
public class HubtelSendMoneyWebhookJob
{
    private readonly IHubtelFinanceService _finance;
    private readonly ILogger<HubtelSendMoneyWebhookJob> _logger;

    public HubtelSendMoneyWebhookJob(IHubtelFinanceService finance, ILogger<HubtelSendMoneyWebhookJob> logger)
    {
        _finance = finance;
        _logger = logger;
    }

    public async Task HandleAsync(string payload, CancellationToken cancellationToken = default)
    {
        HubtelSendMoneyEnvelope? envelope;
        try
        {
            // Only JsonException is caught; a literal null payload deserializes to null and is
            // then stopped by the next check.
            envelope = JsonSerializer.Deserialize<HubtelSendMoneyEnvelope>(payload, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Hubtel send-money webhook payload was not valid JSON: {Payload}", payload);
            return;
        }

        if (envelope?.Data is null || string.IsNullOrWhiteSpace(envelope.Data.ClientReference))
        {
            _logger.LogWarning("Hubtel send-money webhook missing Data/ClientReference: {Payload}", payload);
            return;
        }

        // Any response code other than 0000 counts as failure, and only then is the callback's
        // Description passed on as the reason.
        var success = envelope.ResponseCode == "0000";
        await _finance.FinalizeSendAsync(
            envelope.Data.ClientReference,
            success,
            envelope.Data.TransactionId,
            success ? null : envelope.Data.Description,
            cancellationToken);
    }
}

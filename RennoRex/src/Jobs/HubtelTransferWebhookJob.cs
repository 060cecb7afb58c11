/*
 * Turns a raw balance-transfer callback body into a call to FinalizeTransferAsync on the finance
 * service, keyed by the payload's client reference. A body that fails to parse, or that parses but
 * lacks Data or a non-blank client reference, is logged with the full payload and dropped without
 * throwing.
 */
using RalleTo.Application.Payments;
using EvvoRix.Payments;
using System.Text.Json;

namespace RennoRex.Jobs;

public class HubtelTransferWebhookJob
{
    private readonly IHubtelFinanceService _finance;
    private readonly ILogger<HubtelTransferWebhookJob> _logger;

    public HubtelTransferWebhookJob(
        IHubtelFinanceService finance,
        ILogger<HubtelTransferWebhookJob> logger)
    {
        _finance = finance;
        _logger = logger;
    }

    public async Task HandleAsync(string payload, CancellationToken cancellationToken = default)
    {
        HubtelBalanceTransferEnvelope? envelope;
        try
        {
            envelope = JsonSerializer.Deserialize<HubtelBalanceTransferEnvelope>(
                payload,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Hubtel transfer webhook payload was not valid JSON: {Payload}", payload);
            return;
        }

        if (envelope?.Data is null || string.IsNullOrWhiteSpace(envelope.Data.ClientReference))
        {
            _logger.LogWarning("Hubtel transfer webhook missing Data/ClientReference: {Payload}", payload);
            return;
        }

        // Only the response codes "0000" and "200" count as success. Any other code, or a null
        // one, finalizes the transfer as failed, with Message as the reason, or Data.Description
        // when Message is null.
        var success = envelope.ResponseCode is "0000" or "200";
        await _finance.FinalizeTransferAsync(
            envelope.Data.ClientReference,
            success,
            failureReason: success ? null : envelope.Message ?? envelope.Data.Description,
            cancellationToken);
    }
}

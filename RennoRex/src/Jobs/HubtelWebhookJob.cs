/*
 * Parses a payment callback body and passes its client reference, a success flag and the payment
 * channel to the callback processor. Malformed JSON, a JSON null body, a missing Data or a blank
 * client reference is logged with the raw payload and ignored without throwing.
 */
using RalleTo.Application.Payments;
using EvvoRix.Payments;
using System.Text.Json;

namespace RennoRex.Jobs;

public class HubtelWebhookJob
{
    private readonly IHubtelCallbackProcessor _processor;
    private readonly ILogger<HubtelWebhookJob> _logger;

    public HubtelWebhookJob(
        IHubtelCallbackProcessor processor,
        ILogger<HubtelWebhookJob> logger)
    {
        _processor = processor;
        _logger = logger;
    }

    public async Task HandleAsync(string payload, CancellationToken cancellationToken = default)
    {
        HubtelCallbackPayload? callback;
        try
        {
            callback = JsonSerializer.Deserialize<HubtelCallbackPayload>(
                payload,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Hubtel webhook payload was not valid JSON: {Payload}", payload);
            return;
        }

        if (callback?.Data is null || string.IsNullOrWhiteSpace(callback.Data.ClientReference))
        {
            _logger.LogWarning("Hubtel webhook missing Data/ClientReference: {Payload}", payload);
            return;
        }

        // Status must equal "Success" ignoring case, so "SUCCESS" also passes, while any other
        // value or null is a failure. Channel is null when PaymentDetails is absent.
        var success = string.Equals(callback.Data.Status, "Success", StringComparison.OrdinalIgnoreCase);
        await _processor.ProcessAsync(
            callback.Data.ClientReference,
            success,
            callback.Data.PaymentDetails?.Channel,
            cancellationToken);
    }
}

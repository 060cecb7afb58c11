/*
 * Turns a balance-transfer callback body into a BalanceTransferCallback, from a string or from a
 * size-limited stream, and reports malformed or null JSON as FormatException.
 */
using System.Text.Json;
using Calsario.Hubtel.Internal;
using Calsario.Hubtel.Webhooks.Models;

namespace Calsario.Hubtel.Webhooks;

internal sealed class BalanceTransferCallbackParser : IBalanceTransferCallbackParser
{
    public BalanceTransferCallback Parse(string payload)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(payload);
        try
        {
            // A JSON literal null deserializes to null and raises the "empty" FormatException. The
            // catch below does not intercept it, because it wraps only JsonException.
            return JsonSerializer.Deserialize<BalanceTransferCallback>(payload, HubtelJson.Options)
                ?? throw new FormatException("The Hubtel balance transfer callback body is empty.");
        }
        catch (JsonException exception)
        {
            throw new FormatException("The Hubtel balance transfer callback body is not valid JSON.", exception);
        }
    }

    public async Task<BalanceTransferCallback> ParseAsync(Stream payload, int maximumBodySize = 1024 * 1024, CancellationToken cancellationToken = default)
    {
        var body = await CallbackBodyReader.ReadAsync(payload, maximumBodySize, cancellationToken).ConfigureAwait(false);
        return Parse(body);
    }
}

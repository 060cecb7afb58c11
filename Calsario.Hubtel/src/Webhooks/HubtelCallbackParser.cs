/*
 * Parses a Hubtel payment callback body into a HubtelCallback, from a string or from a stream read
 * up to maximumBodySize (1 MiB, 1,048,576, by default).
 */
using System.Text.Json;
using Calsario.Hubtel.Internal;
using Calsario.Hubtel.Webhooks.Models;

namespace Calsario.Hubtel.Webhooks;

internal sealed class HubtelCallbackParser : IHubtelCallbackParser
{
    public HubtelCallback Parse(string payload)
    {
        // Null, empty or whitespace input throws ArgumentException before any parsing, so callers
        // that catch only FormatException will not see it.
        ArgumentException.ThrowIfNullOrWhiteSpace(payload);
        try
        {
            return JsonSerializer.Deserialize<HubtelCallback>(payload, HubtelJson.Options)
                ?? throw new FormatException("The Hubtel callback body is empty.");
        }
        catch (JsonException exception)
        {
            throw new FormatException("The Hubtel callback body is not valid JSON.", exception);
        }
    }

    public async Task<HubtelCallback> ParseAsync(Stream payload, int maximumBodySize = 1024 * 1024, CancellationToken cancellationToken = default)
    {
        var body = await CallbackBodyReader.ReadAsync(payload, maximumBodySize, cancellationToken).ConfigureAwait(false);
        return Parse(body);
    }
}

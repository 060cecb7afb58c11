/*
 * Parses a transfer-account callback body into a TransferCallback, either from a string or from a
 * stream that CallbackBodyReader first reads in full under the given size limit.
 */
using System.Text.Json;
using Calsario.Hubtel.Internal;
using Calsario.Hubtel.Webhooks.Models;

namespace Calsario.Hubtel.Webhooks;

internal sealed class TransferCallbackParser : ITransferCallbackParser
{
    public TransferCallback Parse(string payload)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(payload);
        try
        {
            return JsonSerializer.Deserialize<TransferCallback>(payload, HubtelJson.Options)
                ?? throw new FormatException("The Hubtel transfer callback body is empty.");
        }
        catch (JsonException exception)
        {
            // Syntax errors and type mismatches, such as text in a decimal field, surface as
            // FormatException, with the JsonException kept as the inner exception.
            throw new FormatException("The Hubtel transfer callback body is not valid JSON.", exception);
        }
    }

    public async Task<TransferCallback> ParseAsync(Stream payload, int maximumBodySize = 1024 * 1024, CancellationToken cancellationToken = default)
    {
        var body = await CallbackBodyReader.ReadAsync(payload, maximumBodySize, cancellationToken).ConfigureAwait(false);
        return Parse(body);
    }
}

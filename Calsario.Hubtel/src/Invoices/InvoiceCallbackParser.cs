/*
 * Turns a Hubtel invoice callback body into an InvoiceCallback, from either a string or a stream.
 * The stream overload reads the body as text and then defers to the string overload, so both share
 * the same validation and error mapping.
 */
using Calsario.Hubtel.Internal;
using Calsario.Hubtel.Invoices.Models;

namespace Calsario.Hubtel.Invoices;

internal sealed class InvoiceCallbackParser : IInvoiceCallbackParser
{
    public InvoiceCallback Parse(string payload)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(payload);

        try
        {
            // A JSON literal null deserializes to null, which is reported as an empty body.
            return System.Text.Json.JsonSerializer.Deserialize<InvoiceCallback>(
                payload,
                HubtelJson.Options) ??
                throw new FormatException("The Hubtel invoice callback body is empty.");
        }
        catch (System.Text.Json.JsonException exception)
        {
            throw new FormatException("The Hubtel invoice callback body is not valid JSON.", exception);
        }
    }

    public async Task<InvoiceCallback> ParseAsync(
        Stream payload,
        int maximumBodySize = 1024 * 1024,
        CancellationToken cancellationToken = default)
    {
        var body = await CallbackBodyReader
            .ReadAsync(payload, maximumBodySize, cancellationToken)
            .ConfigureAwait(false);

        return Parse(body);
    }
}

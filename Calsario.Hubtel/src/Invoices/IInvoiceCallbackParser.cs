using Calsario.Hubtel.Invoices.Models;

namespace Calsario.Hubtel.Invoices;

/// <summary>Parses the body Hubtel posts to an invoice callback URL.</summary>
public interface IInvoiceCallbackParser
{
    InvoiceCallback Parse(string payload);

    Task<InvoiceCallback> ParseAsync(
        Stream payload,
        int maximumBodySize = 1024 * 1024,
        CancellationToken cancellationToken = default);
}

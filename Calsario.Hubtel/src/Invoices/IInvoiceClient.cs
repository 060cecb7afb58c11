using Calsario.Hubtel.Invoices.Models;

namespace Calsario.Hubtel.Invoices;

/// <summary>Creates Hubtel invoices and checks their payment status.</summary>
public interface IInvoiceClient
{
    Task<InvoiceResponse<IssuedInvoice>> CreateAsync(
        CreateInvoiceRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Issues an invoice from a RepeatInvoiceRequest and returns the same IssuedInvoice shape as
    /// CreateAsync.
    /// </summary>
    Task<InvoiceResponse<IssuedInvoice>> CreateRepeatAsync(
        RepeatInvoiceRequest request,
        CancellationToken cancellationToken = default);

    Task<InvoiceResponse<InvoiceTransactionStatus>> GetStatusAsync(
        string invoiceId,
        CancellationToken cancellationToken = default);
}
